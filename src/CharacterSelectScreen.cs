/*
 * Shows a popup where the player picks one of their unlocked characters, with at most three names
 * visible at a time in a sliding window. The constructor fills the window from the start of the
 * unlocked list. HandleInput moves a selection index through that list and shifts the window when
 * the selection steps past either visible end. Draw lays the window out in three columns and shows
 * the label matching the selected character in white. Choosing a character passes its index to the
 * gameplay screen and closes both the pause menu and this screen; cancelling closes only this
 * screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nuclex.Input;

namespace Afterdeath
{
    
    class CharacterSelectScreen : GameScreen
    {
        /// <summary>
        /// Each value is an index into characterText, and selection indexes this list. The
        /// highlight is found by comparing label text, so the list should hold no duplicate
        /// characters.
        /// </summary>
        List<int> unlockedCharacterList;
        protected readonly List<string> characterText = new List<string>(new string[] { "Death", "All-Seeing\n    Eye", "Undead\nIcarus", " Sinister\nSquirrel", "Saccharine\nSaviors", "   The\nTraveler", "Captain\nBuzzkill" });
        /// <summary>
        /// The visible window: up to three labels, copied from characterText in the order of
        /// unlockedCharacterList.
        /// </summary>
        List<string> message = new List<string>();
        #region Fields
        // The gameplay screen that receives the chosen character.
        GameplayScreen gameScreen;
        // The pause menu, removed once a character is chosen.
        MenuScreen pauseMenu;

        // This int shows what is selected.
        int selection;






        // These render what this screen is supposed to look like
        Texture2D gradientTexture;
        Texture2D slate;
        /// <summary>
        /// Label sizes and positions, recomputed on every Draw from the current window.
        /// </summary>
        Vector2 textSize1, textSize2, textSize3, textPosition1, textPosition2, textPosition3;

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;
        #endregion

        #region Initialization
        /// <summary>
        /// This is the constructor for the menu when a user chooses to become a new character.
        /// </summary>
        public CharacterSelectScreen(GameplayScreen gameScreen, List<int> unlockedCharacterList, MenuScreen pauseMenu)
            : this(gameScreen, unlockedCharacterList, pauseMenu, true)
        {
        }

        /// <summary>
        /// This overload does more.
        /// </summary>
        public CharacterSelectScreen(GameplayScreen gameScreen, List<int> unlockedCharacterList, MenuScreen pauseMenu, bool includeUsageText)
        {

            // Loads up everything in.
            this.gameScreen = gameScreen;
            this.pauseMenu = pauseMenu;
            this.unlockedCharacterList = unlockedCharacterList;

            // Sets everything up
            selection = 0;
            IsPopup = true;

            // Set our three options.
            for (int a = 0; a < Math.Min(3, unlockedCharacterList.Count); a++)
            {
                // With fewer than three unlocked characters the window holds only that many
                // labels. For example, a list of {0, 4} yields the Death and Saccharine Saviors
                // labels.
                message.Add(characterText[unlockedCharacterList[a]]);
            }

            // Fade time
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }
        #endregion
        #region Menu Loading

        public override void LoadContent()
        {
            var content = ScreenManager.Game.Content;
            
            slate = content.Load<Texture2D>("game_menu");
            gradientTexture = content.Load<Texture2D>("gradient");
        }
        #endregion
        #region Check Pause and Those Kind of Things
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            


            // Move the selection, scrolling the visible options when needed.
            if (input.IsMenuLeft(ControllingPlayer))
            {
                // This branch runs when the selection is already the leftmost visible label. It
                // steps back, wrapping from 0 to the last entry, and with four or more characters
                // it shifts the window right so the new selection enters at slot 0. For example,
                // with four unlocked and the window showing entries 0 to 2, pressing left at 0
                // selects entry 3 and the window becomes 3, 0, 1.
                if (characterText[unlockedCharacterList[selection]] == message[0])
                {
                    if (selection == 0)
                    {
                        selection = unlockedCharacterList.Count - 1;
                    }
                    else
                    {
                        selection--;
                    }

                    // The shifts run from slot 2 down to slot 0 so each label is copied before it
                    // is overwritten.
                    if (unlockedCharacterList.Count >= 4)
                    {
                        message[2] = message[1];
                    }
                    if (unlockedCharacterList.Count >= 4)
                    {
                        message[1] = message[0];
                    }
                    if (unlockedCharacterList.Count >= 4)
                    {
                        message[0] = characterText[unlockedCharacterList[selection]];
                    }
                }
                else
                {
                    // The selection is inside the window, so only the index moves. With three or
                    // fewer characters the window never scrolls, because every label is always
                    // visible.
                    if (selection == 0)
                    {
                        selection = unlockedCharacterList.Count - 1;
                    }
                    else
                    {
                        selection--;
                    }
                }
            }
            else if (input.IsMenuRight(ControllingPlayer))
            {
                // The rightmost visible slot is 2, or the last label when fewer than three exist.
                // Stepping right from it wraps from the last entry to 0 and, with four or more
                // characters, shifts the window left so the new selection enters at slot 2. For
                // example, window 1, 2, 3 of five entries with selection 3 becomes 2, 3, 4 with
                // selection 4.
                if (characterText[unlockedCharacterList[selection]] == message[Math.Min(2, unlockedCharacterList.Count - 1)] )
                {
                    if (selection == unlockedCharacterList.Count - 1)
                    {
                        selection = 0;
                    }
                    else
                    {
                        selection++;
                    }

                    // Copies run from slot 0 upward so no label is lost before it moves.
                    if (unlockedCharacterList.Count >= 4)
                    {
                        message[0] = message[1];
                    }
                    if (unlockedCharacterList.Count >= 4)
                    {
                        message[1] = message[2];
                    }
                    if (unlockedCharacterList.Count >= 4)
                    {
                        message[2] = characterText[unlockedCharacterList[selection]];
                    }
                }
                else
                {
                    if (selection == unlockedCharacterList.Count - 1)
                    {
                        selection = 0;
                    }
                    else
                    {
                        selection++;
                    }
                }
            }

            // Select... or cancel.
            ExtendedPlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // The character index stored in the list is passed on, not the list position.
                gameScreen.selectCharacter(unlockedCharacterList[selection]);
                if (Accepted != null)
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                // The pause menu is removed only on a confirmed choice; cancelling leaves it open
                // beneath.
                ScreenManager.RemoveScreen(pauseMenu);
                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                if (Cancelled != null)
                    Cancelled(this, new PlayerIndexEventArgs(playerIndex));

                ExitScreen();
            }
        }
        #endregion
        #region Draw Menu
        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = ScreenManager.SpriteBatch;
            var font = ScreenManager.Font;
            // Darkens the screens underneath, reaching at most two thirds black as the screen
            // fades in.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2.0f / 3.0f);

            // Centers the screen.
            var viewport = ScreenManager.GraphicsDevice.Viewport;
            var viewportSize = new Vector2(viewport.Width, viewport.Height);
            // The panel is two thirds of the viewport wide, centred horizontally, and 300 pixels
            // tall around the vertical centre. At 1280 by 720 it spans x 213 to 1066 and y 210 to
            // 510.
            var bounds = new Rectangle((int)viewportSize.X / 6,
                                                (int)viewportSize.Y / 2 - 150,
                                                (int)viewportSize.X * 2 / 3,
                                                300);

            textSize1 = font.MeasureString(message[0]);
            // Columns are centred at 5/18, 9/18 and 13/18 of the viewport width, 95 pixels below
            // the vertical centre. At 1280 wide the centres are about 356, 640 and 924 pixels.
            textPosition1 = Vector2.UnitX * (viewportSize.X * 5 / 18 - textSize1.X / 2) + Vector2.UnitY * (viewportSize.Y / 2 + 95 - textSize1.Y / 2);
            // Slots beyond the window's size are neither measured nor drawn, so message is never
            // indexed past its end.
            if (unlockedCharacterList.Count >= 2)
            {
                textSize2 = font.MeasureString(message[1]);
                textPosition2 = Vector2.UnitX * (viewportSize.X * 9 / 18 - textSize2.X / 2) + Vector2.UnitY * (viewportSize.Y / 2 + 95 - textSize2.Y / 2);
            }
            if (unlockedCharacterList.Count >= 3)
            {
                textSize3 = font.MeasureString(message[2]);
                textPosition3 = Vector2.UnitX * (viewportSize.X * 13 / 18 - textSize3.X / 2) + Vector2.UnitY * (viewportSize.Y / 2 + 95 - textSize3.Y / 2);
            }


            // Make the enabled and disabled colors to put up the selected option
            Color enabledColor = Color.White * TransitionAlpha;
            Color disabledColor = Color.Gray * TransitionAlpha;

            spriteBatch.Begin();
            spriteBatch.Draw(slate, bounds, disabledColor);
            

            // Highlighting is by text match with the selected character's label, not by slot
            // position.
            if (characterText[unlockedCharacterList[selection]] == message[0])
            {
                spriteBatch.DrawString(font, message[0], textPosition1, enabledColor);
            }
            else
            {
                spriteBatch.DrawString(font, message[0], textPosition1, disabledColor);
            }

            if (unlockedCharacterList.Count >= 2)
            {
                if (characterText[unlockedCharacterList[selection]] == message[1])
                {
                    spriteBatch.DrawString(font, message[1], textPosition2, enabledColor);
                }
                else
                {
                    spriteBatch.DrawString(font, message[1], textPosition2, disabledColor);
                }
            }

            if (unlockedCharacterList.Count >= 3)
            {
                if (characterText[unlockedCharacterList[selection]] == message[2])
                {
                    spriteBatch.DrawString(font, message[2], textPosition3, enabledColor);
                }
                else
                {
                    spriteBatch.DrawString(font, message[2], textPosition3, disabledColor);
                }
            }

            spriteBatch.End();
        }
        #endregion






        // Tiny utility.
        public T NumToEnum<T>(int number)
        {
            // Enum.ToObject accepts any integer, so a number with no named member still yields a
            // value of T.
            return (T)Enum.ToObject(typeof(T), number);
        }
    }
}
