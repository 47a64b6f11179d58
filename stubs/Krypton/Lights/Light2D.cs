// Stand-in for the outside library Krypton, a 2D lighting renderer no package registry serves;
// written from the game's calls to it.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Krypton.Lights
{
    #region Light2D
    /// <summary>
    /// A light in world pixels. The stand-in keeps its settings and draws nothing with them.
    /// </summary>
    public class Light2D
    {
        #region Properties
        public Texture2D Texture { get; set; }
        public float Range { get; set; }
        public Color Color { get; set; }
        public float Intensity { get; set; }
        public float Angle { get; set; }
        public float Fov { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public bool IsOn { get; set; } = true;

        public Vector2 Position
        {
            get { return new Vector2(X, Y); }
            set { X = value.X; Y = value.Y; }
        }

        /// <summary>
        /// The square the light's range covers around its position.
        /// </summary>
        public Rectangle Bounds
        {
            get { return new Rectangle((int)(X - Range), (int)(Y - Range), (int)(2 * Range), (int)(2 * Range)); }
        }
        #endregion
    }
    #endregion
}
