// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
namespace FarseerPhysics.Common
{
    #region FixedArray2
    /// <summary>
    /// Two values held by value. The game only receives the contact points in one and reads
    /// none of them, so it holds nothing.
    /// </summary>
    public struct FixedArray2<T>
    {
    }
    #endregion
}
