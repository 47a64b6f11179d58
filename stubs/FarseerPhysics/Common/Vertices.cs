// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AVertices = nkast.Aether.Physics2D.Common.Vertices;

namespace FarseerPhysics.Common
{
    #region Vertices
    /// <summary>
    /// A list of points making a polygon or a chain.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        #region Initialization
        public Vertices()
        {
        }

        /// <summary>
        /// Copies the points of Aether's vertices.
        /// </summary>
        internal Vertices(IEnumerable<Vector2> vertices)
            : base(vertices)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// The centre of the polygon's area.
        /// </summary>
        public Vector2 GetCentroid()
        {
            return new AVertices(this).GetCentroid();
        }

        /// <summary>
        /// The points, each in parentheses, one after another.
        /// </summary>
        public override string ToString()
        {
            return new AVertices(this).ToString();
        }
        #endregion
    }
    #endregion
}
