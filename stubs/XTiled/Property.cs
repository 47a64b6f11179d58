// Stand-in for FuncWorks.XNA.XTiled, an outside library no package registry serves; written
// from the game's calls.
using System.Globalization;

namespace FuncWorks.XNA.XTiled
{
    /// <summary>
    /// A Tiled custom property. Tiled stores every value as a string; the As* readers parse it in
    /// the invariant culture and give null when the value is missing or does not parse, so a
    /// default Property (a failed TryGetValue) reads null throughout.
    /// </summary>
    public struct Property
    {
        #region Members

        /// <summary>
        /// The raw string value, null when the property is absent.
        /// </summary>
        public string Value;

        /// <summary>
        /// Value as a float, or null.
        /// </summary>
        public float? AsSingle
        {
            get
            {
                float result;
                if (float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    return result;
                return null;
            }
        }

        /// <summary>
        /// Value as an int, or null.
        /// </summary>
        public int? AsInt32
        {
            get
            {
                int result;
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    return result;
                return null;
            }
        }

        /// <summary>
        /// Value as a bool ("true" or "false", any case), or null.
        /// </summary>
        public bool? AsBoolean
        {
            get
            {
                bool result;
                if (bool.TryParse(Value, out result))
                    return result;
                return null;
            }
        }

        #endregion
    }
}
