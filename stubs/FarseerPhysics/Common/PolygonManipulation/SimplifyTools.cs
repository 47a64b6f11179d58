// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using AVertices = nkast.Aether.Physics2D.Common.Vertices;
using ASimplifyTools = nkast.Aether.Physics2D.Common.PolygonManipulation.SimplifyTools;

namespace FarseerPhysics.Common.PolygonManipulation
{
    #region SimplifyTools
    /// <summary>
    /// Polygon simplification, handed on to Aether.
    /// </summary>
    public static class SimplifyTools
    {
        #region Methods
        /// <summary>
        /// Drops every point lying on the straight line between its neighbours.
        /// </summary>
        public static Vertices CollinearSimplify(Vertices vertices)
        {
            return new Vertices(ASimplifyTools.CollinearSimplify(new AVertices(vertices)));
        }
        #endregion
    }
    #endregion
}
