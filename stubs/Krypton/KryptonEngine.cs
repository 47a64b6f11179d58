// Stand-in for the outside library Krypton, a 2D lighting renderer no package registry serves;
// written from the game's calls to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Krypton.Lights;

namespace Krypton
{
    #region KryptonEngine
    /// <summary>
    /// Keeps the lights and shadow hulls of the scene and the settings the game gives. No light
    /// map is rendered: LightMapPrepare only hands the view to the debug effect, and Draw draws
    /// nothing.
    /// </summary>
    public class KryptonEngine
    {
        #region Fields
        Game game;
        #endregion

        #region Initialization
        /// <summary>
        /// Creates the engine. The effect asset is not loaded: the stand-in needs no effect file.
        /// </summary>
        public KryptonEngine(Game game, string effectAssetName)
        {
            this.game = game;
            Lights = new List<Light2D>();
            Hulls = new List<ShadowHull>();
        }

        /// <summary>
        /// Creates the render helper on the game's graphics device.
        /// </summary>
        public void Initialize()
        {
            RenderHelper = new KryptonRenderHelper(game.GraphicsDevice);
        }
        #endregion

        #region Properties
        public bool SpriteBatchCompatablityEnabled { get; set; }
        public CullMode CullMode { get; set; }
        public float Bluriness { get; set; }
        public Color AmbientColor { get; set; }

        /// <summary>
        /// The view matrix of the scene, in pixels.
        /// </summary>
        public Matrix Matrix { get; set; }

        public List<Light2D> Lights { get; private set; }
        public List<ShadowHull> Hulls { get; private set; }
        public KryptonRenderHelper RenderHelper { get; private set; }
        #endregion

        #region Drawing
        /// <summary>
        /// Gives the debug effect this frame's view and a projection of the viewport in pixels.
        /// </summary>
        public void LightMapPrepare()
        {
            Viewport viewport = game.GraphicsDevice.Viewport;
            RenderHelper.BasicEffect.View = Matrix;
            RenderHelper.BasicEffect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
        }

        /// <summary>
        /// Draws nothing: the stand-in renders no light map.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
        }
        #endregion
    }
    #endregion
}
