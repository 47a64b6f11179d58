// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
namespace FarseerPhysics.Dynamics.Joints
{
    #region FixedAngleJoint
    /// <summary>
    /// A joint holding a body's angle. The game only declares a field of this type and never
    /// makes one.
    /// </summary>
    public class FixedAngleJoint : Joint
    {
        #region Initialization
        private FixedAngleJoint()
            : base(null)
        {
        }
        #endregion
    }
    #endregion
}
