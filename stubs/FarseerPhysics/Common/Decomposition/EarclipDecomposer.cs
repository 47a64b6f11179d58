// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using System.Collections.Generic;
using AVertices = nkast.Aether.Physics2D.Common.Vertices;
using ATriangulate = nkast.Aether.Physics2D.Common.Decomposition.Triangulate;
using ATriangulationAlgorithm = nkast.Aether.Physics2D.Common.Decomposition.TriangulationAlgorithm;

namespace FarseerPhysics.Common.Decomposition
{
    #region EarclipDecomposer
    /// <summary>
    /// Splits a simple polygon into triangles by ear clipping, handed on to Aether.
    /// </summary>
    public static class EarclipDecomposer
    {
        #region Methods
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            List<Vertices> pieces = new List<Vertices>();
            foreach (AVertices piece in ATriangulate.ConvexPartition(new AVertices(vertices), ATriangulationAlgorithm.Earclip))
                pieces.Add(new Vertices(piece));
            return pieces;
        }
        #endregion
    }
    #endregion
}
