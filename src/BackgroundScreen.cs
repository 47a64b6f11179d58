/*
 * Draws one full-screen texture behind menu screens, fading in and out over half a second each
 * way. LoadContent loads the texture through the screen's own ContentManager and UnloadContent
 * releases it, and the update keeps the screen's transition from reacting to screens stacked above
 * it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Afterdeath
{
    /// <summary>
    /// Background screen to add a background to any menu
    /// </summary>
    class BackgroundScreen : GameScreen
    {
        ContentManager content;
        Texture2D backgroundTexture;
        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5); 
        }
        public override void LoadContent()
        {
            // The existing manager is reused if LoadContent runs again. A private manager lets
            // UnloadContent free only this screen's assets.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            backgroundTexture = content.Load<Texture2D>("MenuScreen");
        }
        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passing false for coveredByOtherScreen means menus drawn on top never make the base
            // update treat this screen as covered.
            base.Update(gameTime, otherScreenHasFocus, false);

        }

        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            spriteBatch.Begin();
            // All three colour channels are scaled by TransitionAlpha, so the image darkens toward
            // black during a fade instead of turning transparent.
            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
            spriteBatch.End();
        }
    }
}
