// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    #region EdgeShape
    /// <summary>
    /// A line segment. The game only gathers these to trace outlines from, and never attaches
    /// one to a body.
    /// </summary>
    public class EdgeShape
    {
        #region Initialization
        public EdgeShape(Vector2 start, Vector2 end)
        {
            Vertex1 = start;
            Vertex2 = end;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The start of the segment.
        /// </summary>
        public Vector2 Vertex1 { get; private set; }

        /// <summary>
        /// The end of the segment.
        /// </summary>
        public Vector2 Vertex2 { get; private set; }
        #endregion
    }
    #endregion
}
