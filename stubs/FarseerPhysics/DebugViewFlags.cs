// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using System;

namespace FarseerPhysics
{
    #region DebugViewFlags
    /// <summary>
    /// What the debug view draws. The values are those of Aether's DebugViewFlags, so a cast
    /// hands them on.
    /// </summary>
    [Flags]
    public enum DebugViewFlags
    {
        Shape = 1,
        Joint = 2,
        AABB = 4,
        CenterOfMass = 16,
        DebugPanel = 32,
        ContactPoints = 64,
    }
    #endregion
}
