// Stand-in for the outside library RoundLineCode, which no package registry serves; written
// from the game's calls to it.

namespace RoundLineCode
{
    #region RoundLine
    /// <summary>
    /// A line between two points.
    /// </summary>
    public class RoundLine
    {
        #region Fields
        public float X0, Y0, X1, Y1;
        #endregion

        #region Initialization
        public RoundLine(float x0, float y0, float x1, float y1)
        {
            X0 = x0;
            Y0 = y0;
            X1 = x1;
            Y1 = y1;
        }
        #endregion
    }
    #endregion
}
