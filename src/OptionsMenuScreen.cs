/*
 * Builds an options menu on top of MenuScreen. Its entries push further screens (how-to, audio,
 * display and credits), and Back is routed to OnCancel. The integer constructor builds a shorter
 * list of just Audio, Display and Back. LoadContent loads the game_menu texture into slate through
 * the game's shared content manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        /// <summary>
        /// Entries kept as fields so that the handlers wired up in the constructors can refer to
        /// them.
        /// </summary>
        MenuEntry howtoMenuEntry;
        MenuEntry controlsMenuEntry;
        MenuEntry audioMenuEntry;
        MenuEntry displayMenuEntry;
        MenuEntry storageMenuEntry;
        MenuEntry creditsMenuEntry;
     
        Texture2D slate;

        

        public OptionsMenuScreen()
            : base("Options")
        {
            howtoMenuEntry = new MenuEntry("How To Be Death");
            audioMenuEntry = new MenuEntry("Audio");
            displayMenuEntry = new MenuEntry("Display");
            creditsMenuEntry = new MenuEntry("Credits");

            // Back is a local because nothing refers to it after it is wired to OnCancel.
            MenuEntry backMenuEntry = new MenuEntry("Back");

            howtoMenuEntry.Selected += HowToMenuEntrySelected;
            audioMenuEntry.Selected += AudioMenuEntrySelected;
            displayMenuEntry.Selected += DisplayMenuEntrySelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            // Back is attached to MenuScreen's cancel handling, so choosing it acts like a cancel
            // press.
            backMenuEntry.Selected += OnCancel;

            // Entries appear on screen in the order of these Add calls.
            MenuEntries.Add(howtoMenuEntry);
            MenuEntries.Add(audioMenuEntry);
            MenuEntries.Add(displayMenuEntry);
            MenuEntries.Add(creditsMenuEntry);
            MenuEntries.Add(backMenuEntry);
        }

        /// <summary>
        /// A reduced menu without how-to and credits; the popup argument only selects this
        /// overload.
        /// </summary>
        public OptionsMenuScreen(int popup)
            : base("Options")
        {
            audioMenuEntry = new MenuEntry("Audio");
            displayMenuEntry = new MenuEntry("Display");
            MenuEntry backMenuEntry = new MenuEntry("Back");

            audioMenuEntry.Selected += AudioMenuEntrySelected;
            displayMenuEntry.Selected += DisplayMenuEntrySelected;
            backMenuEntry.Selected += OnCancel;

            MenuEntries.Add(audioMenuEntry);
            MenuEntries.Add(displayMenuEntry);
            MenuEntries.Add(backMenuEntry);

        }
        /// <summary>
        /// Loads the menu background texture.
        /// </summary>
        public override void LoadContent()
        {

#region generate textures

            // Uses the game-wide ContentManager, so the texture is shared with the rest of the
            // game's content and cached there.
            ContentManager content = ScreenManager.Game.Content;
            slate = content.Load<Texture2D>("game_menu");
#endregion
        }

        void HowToMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Opens the how-to screen for the Death character, using this screen's
            // ControllingPlayer rather than the player who made the selection.
            ScreenManager.AddScreen(new HowToScreen(Characters.Death), ControllingPlayer);
        }
        void ControlsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
        }
        void AudioMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The audio options screen is added on top of this one, with the selecting player as
            // its controller.
            ScreenManager.AddScreen(new OptionsMenuScreenAudio(), e.ExtendedPlayerIndex);
            
        }

        void DisplayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreenDisplay(), e.ExtendedPlayerIndex);
        }

        void StorageMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
        }

        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Credits open the same way, on top of this menu, for the player who chose the entry.
            ScreenManager.AddScreen(new CreditsMenuScreen(), e.ExtendedPlayerIndex);
        }
    }
}
