#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Nuclex.Input;
#endregion

namespace Afterdeath
{
    /// <summary>
    /// A screen with a title and a list of entries: up and down move the selection, select
    /// chooses the selected entry and cancel calls OnCancel.
    /// </summary>
    abstract class MenuScreen : GameScreen
    {
        #region Fields

        List<MenuEntry> menuEntries = new List<MenuEntry>();
        string menuTitle;

        /// <summary>
        /// Index of the selected entry in MenuEntries.
        /// </summary>
        protected int selectedEntry = 0;

        #endregion

        #region Properties

        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        #endregion

        #region Initialization

        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Moves the selection, chooses the selected entry or cancels the menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (menuEntries.Count > 0)
            {
                if (input.IsMenuUp(ControllingPlayer))
                {
                    selectedEntry--;

                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;
                }

                if (input.IsMenuDown(ControllingPlayer))
                {
                    selectedEntry++;

                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;
                }
            }

            ExtendedPlayerIndex playerIndex;

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (selectedEntry < menuEntries.Count)
                {
                    MenuEntry menuEntry = menuEntries[selectedEntry];

                    if (menuEntry.HasEntryBool)
                    {
                        menuEntry.EntryBool = !menuEntry.EntryBool;
                        updateEntryValue(menuEntry.Text, menuEntry.EntryBool);
                    }
                    else
                    {
                        menuEntry.OnSelectEntry(playerIndex);
                    }
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Called after an on/off entry has flipped, with its text and new value.
        /// </summary>
        protected virtual void updateEntryValue(string entryText, bool entryValue)
        {
        }

        /// <summary>
        /// Called when the user cancels the menu; leaves the menu.
        /// </summary>
        protected virtual void OnCancel(ExtendedPlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// OnCancel as a Selected handler, for Back entries.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.ExtendedPlayerIndex);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Stacks the entries down the middle of the screen. They slide in from the left and out
        /// to the right, slowing as they near their place.
        /// </summary>
        protected virtual void UpdateMenuEntryLocations()
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            SpriteFont font = ScreenManager.Font;
            Vector2 position = new Vector2(0f, 175f);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - font.MeasureString(GetEntryText(menuEntries[i])).X / 2;

                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                menuEntries[i].Position = position;

                position.Y += font.LineSpacing + 10;
            }
        }

        /// <summary>
        /// Draws the title and the entries, the selected one in white and the others in grey.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            UpdateMenuEntryLocations();

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            spriteBatch.Begin();

            for (int i = 0; i < menuEntries.Count; i++)
            {
                Color color = (i == selectedEntry) ? Color.White : Color.Gray;

                spriteBatch.DrawString(font, GetEntryText(menuEntries[i]), menuEntries[i].Position, color * TransitionAlpha);
            }

            // The title slides up as the menu goes off.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            Vector2 titlePosition = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2, 80);
            Vector2 titleOrigin = font.MeasureString(menuTitle) / 2;
            Color titleColor = new Color(192, 192, 192) * TransitionAlpha;

            titlePosition.Y -= transitionOffset * 100;

            spriteBatch.DrawString(font, menuTitle, titlePosition, titleColor, 0,
                                   titleOrigin, 1.25f, SpriteEffects.None, 0);

            spriteBatch.End();
        }

        /// <summary>
        /// The text an entry shows; an on/off entry adds its value.
        /// </summary>
        static string GetEntryText(MenuEntry menuEntry)
        {
            if (menuEntry.HasEntryBool)
                return menuEntry.Text + ": " + (menuEntry.EntryBool ? "On" : "Off");

            return menuEntry.Text;
        }

        #endregion
    }
}
