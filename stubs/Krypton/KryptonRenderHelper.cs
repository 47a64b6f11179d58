// Stand-in for the outside library Krypton, a 2D lighting renderer no package registry serves;
// written from the game's calls to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Krypton
{
    #region KryptonRenderHelper
    /// <summary>
    /// Buffers outlines of hulls and light bounds and draws them as lines through Effect.
    /// </summary>
    public class KryptonRenderHelper
    {
        #region Fields
        GraphicsDevice device;
        #endregion

        #region Initialization
        public KryptonRenderHelper(GraphicsDevice device)
        {
            this.device = device;
            BasicEffect = new BasicEffect(device) { VertexColorEnabled = true };
            Effect = new KryptonEffect(BasicEffect);
            ShadowHullVertices = new List<VertexPositionColor>();
            ShadowHullIndicies = new List<int>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The effect drawing the buffers: vertex colours, with the view and projection the
        /// engine gives it.
        /// </summary>
        internal BasicEffect BasicEffect { get; private set; }

        /// <summary>
        /// The effect as the game sees it, with its "DebugDraw" technique.
        /// </summary>
        public KryptonEffect Effect { get; private set; }

        public List<VertexPositionColor> ShadowHullVertices { get; private set; }

        /// <summary>
        /// Pairs of indices into ShadowHullVertices, one line each.
        /// </summary>
        public List<int> ShadowHullIndicies { get; private set; }
        #endregion

        #region Buffering
        /// <summary>
        /// Adds the outline of a visible hull, turned and moved to where it stands.
        /// </summary>
        public void BufferAddShadowHull(ShadowHull hull)
        {
            if (!hull.Visible)
                return;

            Matrix transform = Matrix.CreateRotationZ(hull.Angle) * Matrix.CreateTranslation(hull.Position.X, hull.Position.Y, 0);
            int first = ShadowHullVertices.Count;
            for (int i = 0; i < hull.Points.Length; i++)
            {
                ShadowHullVertices.Add(new VertexPositionColor(new Vector3(Vector2.Transform(hull.Points[i], transform), 0), Color.White));
                ShadowHullIndicies.Add(first + i);
                ShadowHullIndicies.Add(first + (i + 1) % hull.Points.Length);
            }
        }

        /// <summary>
        /// Adds the outline of a rectangle.
        /// </summary>
        public void BufferAddBoundOutline(Rectangle bounds)
        {
            int first = ShadowHullVertices.Count;
            ShadowHullVertices.Add(new VertexPositionColor(new Vector3(bounds.Left, bounds.Top, 0), Color.White));
            ShadowHullVertices.Add(new VertexPositionColor(new Vector3(bounds.Right, bounds.Top, 0), Color.White));
            ShadowHullVertices.Add(new VertexPositionColor(new Vector3(bounds.Right, bounds.Bottom, 0), Color.White));
            ShadowHullVertices.Add(new VertexPositionColor(new Vector3(bounds.Left, bounds.Bottom, 0), Color.White));
            for (int i = 0; i < 4; i++)
            {
                ShadowHullIndicies.Add(first + i);
                ShadowHullIndicies.Add(first + (i + 1) % 4);
            }
        }

        /// <summary>
        /// Draws the buffered lines with the effect pass applied last.
        /// </summary>
        public void BufferDraw()
        {
            if (ShadowHullIndicies.Count == 0)
                return;

            device.DrawUserIndexedPrimitives(PrimitiveType.LineList, ShadowHullVertices.ToArray(), 0, ShadowHullVertices.Count,
                ShadowHullIndicies.ToArray(), 0, ShadowHullIndicies.Count / 2);
        }
        #endregion
    }
    #endregion
}
