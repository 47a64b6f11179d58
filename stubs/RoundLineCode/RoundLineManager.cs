// Stand-in for the outside library RoundLineCode, which no package registry serves; written
// from the game's calls to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RoundLineCode
{
    #region RoundLineManager
    /// <summary>
    /// Draws lists of lines as solid quads, as wide as twice the radius, through a BasicEffect.
    /// No effect file is loaded, so every technique name draws the same way.
    /// </summary>
    public class RoundLineManager
    {
        #region Fields
        GraphicsDevice device;
        BasicEffect effect;
        #endregion

        #region Properties
        /// <summary>
        /// The lines drawn since the caller last reset it.
        /// </summary>
        public int NumLinesDrawn { get; set; }

        /// <summary>
        /// Kept for the caller; the solid quads have no blurred edge.
        /// </summary>
        public float BlurThreshold { get; set; }

        public string[] TechniqueNames { get; private set; }
        #endregion

        #region Initialization
        public RoundLineManager()
        {
            TechniqueNames = new string[] { "Standard", "AlphaBlend", "NoBlur", "Animated", "Modern", "Tubular", "Glow" };
        }

        /// <summary>
        /// Creates the effect on the device. The content manager is not used.
        /// </summary>
        public void Init(GraphicsDevice device, ContentManager content)
        {
            this.device = device;
            effect = new BasicEffect(device) { VertexColorEnabled = true };
        }
        #endregion

        #region Drawing
        /// <summary>
        /// The share of a line's radius left sharp when its outermost pixel is blurred, for a line
        /// of the given radius drawn with the given transform on a viewport of the given width.
        /// </summary>
        public float ComputeBlurThreshold(float lineRadius, Matrix viewProjMatrix, float viewportWidth)
        {
            float pixelRadius = lineRadius * viewProjMatrix.M11 * viewportWidth / 2;
            return 1 - 1 / pixelRadius;
        }

        /// <summary>
        /// Draws each line as a quad from its first point to its second, radius wide on either
        /// side, in the given colour, transformed by viewProjMatrix.
        /// </summary>
        public void Draw(List<RoundLine> roundLines, float radius, Color lineColor, Matrix viewProjMatrix, float time, string techniqueName)
        {
            if (roundLines.Count == 0)
                return;

            VertexPositionColor[] vertices = new VertexPositionColor[roundLines.Count * 6];
            for (int i = 0; i < roundLines.Count; i++)
            {
                Vector2 start = new Vector2(roundLines[i].X0, roundLines[i].Y0);
                Vector2 end = new Vector2(roundLines[i].X1, roundLines[i].Y1);
                Vector2 direction = end - start;
                if (direction != Vector2.Zero)
                    direction.Normalize();
                Vector2 side = new Vector2(-direction.Y, direction.X) * radius;

                vertices[i * 6] = new VertexPositionColor(new Vector3(start + side, 0), lineColor);
                vertices[i * 6 + 1] = new VertexPositionColor(new Vector3(start - side, 0), lineColor);
                vertices[i * 6 + 2] = new VertexPositionColor(new Vector3(end + side, 0), lineColor);
                vertices[i * 6 + 3] = new VertexPositionColor(new Vector3(end + side, 0), lineColor);
                vertices[i * 6 + 4] = new VertexPositionColor(new Vector3(start - side, 0), lineColor);
                vertices[i * 6 + 5] = new VertexPositionColor(new Vector3(end - side, 0), lineColor);
            }

            effect.Projection = viewProjMatrix;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, roundLines.Count * 2);
            }
            NumLinesDrawn += roundLines.Count;
        }
        #endregion
    }
    #endregion
}
