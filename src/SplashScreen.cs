/*
 * Shows a logo for two seconds, then replaces itself with the background and controller detection
 * screens. Update accumulates time and makes the switch once, guarded by transition. Selecting the
 * single blank menu entry makes the same switch early. Cancelling opens an exit confirmation that
 * quits the game when accepted.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Afterdeath
{
    class SplashScreen : MenuScreen
    {
        ContentManager content;
        float splashTime = 0.0f;
        Song titleMusic;
        Texture2D logoTexture;

        bool transition = false;

        private Nuclex.Input.ExtendedPlayerIndex controllingPlayer;


        #region Initialization

        /// <summary>
        /// The single entry has no text; a select press on it skips the splash.
        /// </summary>
        public SplashScreen()
            : base("")
        {
            // Create our menu entries.
            MenuEntry startGameMenuEntry = new MenuEntry("");

            // Hook up menu event handlers.
            startGameMenuEntry.Selected += PlayGameMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(startGameMenuEntry);
        }


        /// <summary>
        /// Load graphics content for the game intro.
        /// </summary>
        public override void LoadContent()
        {
            // Creates its own content manager only once, so UnloadContent releases only this
            // screen's assets.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services,
                                                        "Content");

            logoTexture = content.Load<Texture2D>("splash");

            IsPopup = true;
        }


        public override void UnloadContent()
        {
            content.Unload();
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                        bool coveredByOtherScreen)
        {
            splashTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (!transition)
            {
                // Once more than 2.0 s have accumulated, the screens are swapped; transition
                // prevents a second swap on later frames.
                if (splashTime > 2.0f)
                {
                    transition = true;
                    ScreenManager.RemoveScreen(this);
                    ScreenManager.AddScreen(new BackgroundScreen(), null);
                    ScreenManager.AddScreen(new ControllerDetectScreen(), null);
                }
            }
        }


        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The alpha comes from TransitionAlpha, so the logo fades with the screen's
            // transition.
            Color titleColor = new Color(255, 255, 255, TransitionAlpha);


            spriteBatch.Begin();


            spriteBatch.Draw(logoTexture, Vector2.Zero, titleColor);

            spriteBatch.End();
        }
        private void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            transition = true;
            ScreenManager.RemoveScreen(this);
            ScreenManager.AddScreen(new BackgroundScreen(), null);
            // Makes the same swap as the timed path but passes controllingPlayer to the controller
            // detection screen.
            ScreenManager.AddScreen(new ControllerDetectScreen(), this.controllingPlayer);
        }

        /// <summary>
        /// Cancel asks for confirmation instead of exiting directly.
        /// </summary>
        protected override void OnCancel(Nuclex.Input.ExtendedPlayerIndex playerIndex)
        {
            const string message = "Are you sure you want to exit?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        private void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }
        #endregion
    }
}
