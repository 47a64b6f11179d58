/*
 * Scales lengths, points and vectors between display and simulation space by multiplying by one of
 * two ratios that are kept reciprocal. With the default of 32, 64 display units become 2
 * simulation units, and 1.5 simulation units become 48 display units.
 */
using Microsoft.Xna.Framework;

namespace Afterdeath
{
    /// <summary>
    /// Converts between display units (pixels) and simulation units (metres) at the ratio
    /// GameplayScreen sets.
    /// </summary>
    public static class ConvertUnits
    {
        #region Fields
        private static float displayUnitsToSimUnitsRatio = 32f;
        /// <summary>
        /// Stored as the reciprocal so that conversions to simulation units multiply rather than
        /// divide; SetDisplayUnitToSimUnitRatio changes both fields together.
        /// </summary>
        private static float simUnitsToDisplayUnitsRatio = 1 / displayUnitsToSimUnitsRatio;
        #endregion

        #region Methods
        /// <summary>
        /// Sets how many display units make one simulation unit.
        /// </summary>
        public static void SetDisplayUnitToSimUnitRatio(float displayUnitsPerSimUnit)
        {
            displayUnitsToSimUnitsRatio = displayUnitsPerSimUnit;
            // A ratio of zero makes this float infinity, so later ToSimUnits results become
            // infinite or NaN.
            simUnitsToDisplayUnitsRatio = 1 / displayUnitsPerSimUnit;
        }

        public static float ToDisplayUnits(float simUnits)
        {
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToDisplayUnits(Vector2 simUnits)
        {
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        public static float ToSimUnits(float displayUnits)
        {
            return displayUnits * simUnitsToDisplayUnitsRatio;
        }

        public static Vector2 ToSimUnits(Vector2 displayUnits)
        {
            return displayUnits * simUnitsToDisplayUnitsRatio;
        }

        public static Vector3 ToSimUnits(Vector3 displayUnits)
        {
            return displayUnits * simUnitsToDisplayUnitsRatio;
        }
        #endregion
    }
}
