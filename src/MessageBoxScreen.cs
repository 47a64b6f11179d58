/*
 * Shows a question on a slate over the screens beneath, which are darkened but stay drawn because
 * the box is a popup. Select raises Accepted and then exits, while cancel only exits. Both
 * transitions take 0.2 seconds, so ExitScreen starts a fade rather than removing the box at once.
 * Draw places the box, message and key hints relative to the viewport centre.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// A popup that asks a yes or no question over the screen beneath it. Select raises Accepted
    /// and closes the box; cancel just closes it.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        #region Fields

        string message;
        /// <summary>
        /// Drawn at 60 percent scale beneath the message.
        /// </summary>
        const string usageText = "A, Space, Enter = yes     B, Esc = no";

        // The slate the question is drawn on.
        Texture2D slate;

        /// <summary>
        /// Raised before the box starts to exit, carrying the player who pressed select.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        #endregion

        #region Initialization

        public MessageBoxScreen(string message)
        {
            this.message = message;

            // Screens beneath keep drawing and stay transitioned on, but lose input while the box
            // is up.
            IsPopup = true;

            // Fade time
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            var content = ScreenManager.Game.Content;

            // The slate texture is stretched to the box bounds at draw time.
            slate = content.Load<Texture2D>("game_menu");
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            ExtendedPlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Without subscribers, select behaves just like cancel.
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = ScreenManager.SpriteBatch;
            var font = ScreenManager.Font;

            // Darken the screens beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2.0f / 3.0f);

            // Centers the box.
            var viewport = ScreenManager.GraphicsDevice.Viewport;
            var viewportSize = new Vector2(viewport.Width, viewport.Height);
            // The box is two thirds of the viewport wide and 300 pixels tall, centred on the
            // viewport. A 1280 by 720 viewport gives x 213, y 210, width 853 and height 300.
            var bounds = new Rectangle((int)viewportSize.X / 6,
                                       (int)viewportSize.Y / 2 - 150,
                                       (int)viewportSize.X * 2 / 3,
                                       300);

            Vector2 textSize = font.MeasureString(message);
            // The message is centred on the viewport, then raised 30 pixels.
            Vector2 textPosition = (viewportSize - textSize) / 2 - Vector2.UnitY * 30;
            Vector2 usageSize = font.MeasureString(usageText) * 0.6f;
            // Centred using the scaled width, 70 pixels below the middle, so it sits inside the
            // box's lower part.
            Vector2 usagePosition = new Vector2((viewportSize.X - usageSize.X) / 2, viewportSize.Y / 2 + 70);

            Color color = Color.White * TransitionAlpha;

            spriteBatch.Begin();
            // The slate is tinted grey and fades with the transition.
            spriteBatch.Draw(slate, bounds, Color.Gray * TransitionAlpha);
            spriteBatch.DrawString(font, message, textPosition, color);
            spriteBatch.DrawString(font, usageText, usagePosition, Color.Gray * TransitionAlpha, 0,
                                   Vector2.Zero, 0.6f, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        #endregion
    }
}
