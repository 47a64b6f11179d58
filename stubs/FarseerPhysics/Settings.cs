// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
namespace FarseerPhysics
{
    #region Settings
    /// <summary>
    /// The global physics settings the game sets.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Asks for the step timing figures the debug panel shows. Aether always keeps them, so
        /// nothing reads this.
        /// </summary>
        public static bool EnableDiagnostics;
    }
    #endregion
}
