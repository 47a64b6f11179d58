// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using System;

namespace FarseerPhysics.Dynamics
{
    #region Category
    /// <summary>
    /// Collision categories. The values are those of Aether's Category, so a cast hands them on.
    /// </summary>
    [Flags]
    public enum Category
    {
        Cat1 = 1,
        Cat2 = 2,
        Cat3 = 4,
    }
    #endregion
}
