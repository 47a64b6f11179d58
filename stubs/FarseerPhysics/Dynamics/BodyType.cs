// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
namespace FarseerPhysics.Dynamics
{
    #region BodyType
    /// <summary>
    /// How a body moves. The values are those of Aether's BodyType, so a cast hands them on.
    /// </summary>
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }
    #endregion
}
