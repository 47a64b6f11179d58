/*
 * Builds the in-game pause menu with five entries and routes each one to a handler that pushes
 * another screen onto the ScreenManager for the controlling player. The constructor stores the
 * game screen, the unlocked character list, the active character and the selected world and level,
 * because the handlers need them later. Character selection gets the game screen and this menu,
 * the how-to screen gets the active character, and quitting rebuilds the level-select screen at
 * the same world and level. Quitting takes two steps: the entry only opens a confirmation box, and
 * the transition runs when that box is accepted.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace Afterdeath
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    internal class PauseMenuScreen : MenuScreen
    {
        #region Fields

    
        List<int> unlockedCharacterList;
        int selectedLevel;
        int selectedWorld;
        GameplayScreen gameScreen;
        Characters activeCharacter;
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen(GameplayScreen gameScreen, List<int> unlockedCharacterList, Characters activeCharacter, int selectedWorld, int selectedLevel)
            : base("Paused")
        {
            this.gameScreen = gameScreen;
            this.unlockedCharacterList = unlockedCharacterList;
            this.selectedLevel = selectedLevel;
            this.selectedWorld = selectedWorld;
            this.activeCharacter = activeCharacter;

            MenuEntry resumeGameMenuEntry;
            MenuEntry characterSelectMenuEntry;
            MenuEntry howToMenuEntry;
            MenuEntry optionsGameMenuEntry;
            MenuEntry quitGameMenuEntry;

            switch (activeCharacter)
            {
                case Characters.Death:
                    break;
                case Characters.AllSeeingEye:
                    break;
            }


                resumeGameMenuEntry = new MenuEntry("Resume Game");
                characterSelectMenuEntry = new MenuEntry("Choose Unlikely Protagonist");

                // The how-to label follows the active character. Any value not listed falls back
                // to the Death label, but the screen that opens still receives the real character.
                switch (activeCharacter)
                {
                    case Characters.Death:
                        howToMenuEntry = new MenuEntry("How To Be Death");
                        break;

                    case Characters.AllSeeingEye:
                        howToMenuEntry = new MenuEntry("How To Be All-Seeing Eye");
                        break;

                    case Characters.UndeadIcarus:
                        howToMenuEntry = new MenuEntry("How To Be Undead Icarus");
                        break;
                    case Characters.SinisterSquirrel:
                        howToMenuEntry = new MenuEntry("How To Be Sinister Squirrel");
                        break;
                    case Characters.SaccharineSaviors:
                        howToMenuEntry = new MenuEntry("How To Be Saccharine Saviors");
                        break;
                    case Characters.TheTraveler:
                        howToMenuEntry = new MenuEntry("How To Be The Traveler");
                        break;
                    default:
                        howToMenuEntry = new MenuEntry("How To Be Death");
                        break;
                }

                optionsGameMenuEntry = new MenuEntry("Options");
                quitGameMenuEntry = new MenuEntry("Return to Map");
            
            // Resume is wired straight to OnCancel instead of to a dedicated handler.
            resumeGameMenuEntry.Selected += OnCancel;
            characterSelectMenuEntry.Selected += CharacterSelectEntrySelected;
            howToMenuEntry.Selected += HowToEntrySelected;
            optionsGameMenuEntry.Selected += OptionEntrySelected;

            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
            // The entries are added in this order, which sets the order in which they appear.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(characterSelectMenuEntry);
            MenuEntries.Add(howToMenuEntry);
            MenuEntries.Add(optionsGameMenuEntry);

            MenuEntries.Add(quitGameMenuEntry);
        }


        void CharacterSelectEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The character screen receives the running game screen and this pause menu as well as
            // the unlocked list.
            ScreenManager.AddScreen(new CharacterSelectScreen(gameScreen, unlockedCharacterList, this), ControllingPlayer);
        }

        void HowToEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The screen is built from the character stored when the menu was created, not from
            // any later change.
            ScreenManager.AddScreen(new HowToScreen(activeCharacter), ControllingPlayer);
        }

        void OptionEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(0), ControllingPlayer);
        }


        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            const string message = "Giving up already?";

            // A handler is attached only to Accepted, so declining the box does not lead to the
            // transition.
            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen(message);

            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to quit" message box. This uses the loading screen to
        /// transition from the game back to the level select screen.
        /// </summary>
        void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
          
            // LoadingScreen receives a new stack of background, controller-detect, main menu and
            // level select, listed in that order. The level select is built with the stored world
            // and level, so it opens where the player left off.
            LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new GameScreen[]{ new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen(), new LevelSelectMenuScreen(selectedWorld,selectedLevel)});
        }


   
        #endregion
    }
}
