/*
 * Sets up the game window at 1280 by 720, with fullscreen taken from Global.fullscreen, and
 * registers a ScreenManager component whose first screen is a SplashScreen. The base Game loop
 * then drives that manager's updates and draws. LoadContent warms the content cache with the
 * listed assets, Draw clears to black before the components draw, and Dispose releases the music
 * player before the base game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Afterdeath
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class AfterdeathGame : Microsoft.Xna.Framework.Game
    {
        public GraphicsDeviceManager graphics;
        ScreenManager screenManager;


        /// <summary>
        /// Assets loaded once at startup, so later Content.Load calls with the same names return
        /// the copy the ContentManager has already cached.
        /// </summary>
        static readonly string[] preloadAssets =
        {
            "gradient",
        };

        public AfterdeathGame()
        {
            Content.RootDirectory = "Content";
            // The preferred back buffer size and fullscreen flag are set in the constructor so
            // they apply when the graphics device is first created.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.IsFullScreen = Global.fullscreen;
            screenManager = new ScreenManager(this);

            // Adding the manager to Components makes the base Game call its Update and Draw every
            // frame; the splash screen is added with no controlling player.
            Components.Add(screenManager);


            screenManager.AddScreen(new SplashScreen(),null);
        }

        protected override void LoadContent()
        {
            foreach (string asset in preloadAssets)
            {
                // Loaded as object because only the caching matters; the returned asset is
                // discarded.
                Content.Load<object>(asset);
            }
        }

        protected override void Dispose(bool disposing)
        {
            Global.musicPlayer.Dispose(disposing);
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clearing first means anything the screens leave undrawn shows as black; base.Draw
            // then draws the components, including the screen manager.
            graphics.GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }

        public void ToggleFullscreen()
        {
            graphics.ToggleFullScreen();
        }
        
    }
}
