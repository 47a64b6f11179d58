/*
 * Shows a static credits page: four role headings, six name lines and a large title, all sliding
 * sideways and fading with the screen's transition. The constructor fills two position lists and
 * adds the menu entries in the same order, so each entry takes its place from the list slot at the
 * matching index. LoadContent must run before drawing, because Draw calls UpdateMenuEntryLocations
 * every frame and that method measures text with the loaded font. Input handling only covers
 * cancel, so entries are laid out and drawn but never selected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using EasyStorage;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// Creates menu screen that displays credits
    /// </summary>
    class CreditsMenuScreen : MenuScreen
    {
        readonly List<string> worldHeaderNames = new List<string>() { "Cliffs of Despair", "Valhalla Ascent", "Demesne of Shadows", "Sucrose Sovereignty", "The Distortion", "Helices Headquarters" };
        private List<Vector2> headerpositionList = new List<Vector2>();
        /// <summary>
        /// Centre points for the four role headings. Each heading is centred on its point by
        /// subtracting half its measured size.
        /// </summary>
        private List<Vector2> sectionheaderpositionList = new List<Vector2>();
        /// <summary>
        /// Top-left anchors for the six name lines, which are drawn from the point without
        /// centring. Slots pair with entries 4 to 9: entries 4 and 5 sit under the first and third
        /// headings at y 252, entries 6 and 7 under the second at y 492 and 552, and entries 8 and
        /// 9 under the fourth.
        /// </summary>
        private List<Vector2> valuedpositionList = new List<Vector2>();

        Vector2 position;
        private Texture2D frame, commonSheet, skull;
        MenuEntry menuEntry;
        private GraphicsDevice graphics = null;
        private SpriteBatch spriteBatch = null;
        private SpriteFont font = null;
        private SpriteFont headerfont = null;
        private SpriteFont tinyfont = null;
        float framePos1, framePos2;
        int completionJumps, completionDeaths, bounceJumps, totalJumps, totalDeaths, nearDeaths;
        private int displayWorld;
        Vector2 framePos3;
        bool drawAccolades = true;
        private int[] charCompletions;
        private Rectangle Arect = new Rectangle(0, 238, 32, 32);
        private Rectangle Xrect = new Rectangle(34, 238, 32, 32);
        private Rectangle Brect = new Rectangle(68, 238, 32, 32);
        private Rectangle Yrect = new Rectangle(102, 238, 32, 32);
        private Rectangle LBrect = new Rectangle(136, 238, 64, 32);
        private Rectangle RBrect = new Rectangle(204, 238, 64, 32);
        private Rectangle LTrect = new Rectangle(646, 238, 32, 64);
        private Rectangle RTrect = new Rectangle(646, 306, 32, 64);


        //---------------------
        //CONSTRUCTOR

        public CreditsMenuScreen() : base("Credits")
        {
            sectionheaderpositionList.Add(new Vector2(260, 202));
            sectionheaderpositionList.Add(new Vector2(170, 422));
            sectionheaderpositionList.Add(new Vector2(867, 202));
            sectionheaderpositionList.Add(new Vector2(867, 422));
            valuedpositionList.Add(new Vector2(260, 252));
            valuedpositionList.Add(new Vector2(867, 252));
            valuedpositionList.Add(new Vector2(260, 492));
            valuedpositionList.Add(new Vector2(260, 552));
            valuedpositionList.Add(new Vector2(867, 492));
            valuedpositionList.Add(new Vector2(867, 552));

            // Create and add the menu entries
            menuEntry = new MenuEntry("DESIGN / CODE");
            // Entries must be added headings first, then names in the order of valuedpositionList,
            // because both layout and drawing find an entry by its index.
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("ART");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("MUSIC");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("SOUND");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("alex morgan");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("sam rivera");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("jordan blake");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("alex morgan");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("sam rivera");
            MenuEntries.Add(menuEntry);
            menuEntry = new MenuEntry("alex morgan");
            MenuEntries.Add(menuEntry);
        }

        public override void LoadContent()
        {
            // Uses the game's shared ContentManager, so these assets stay loaded after the screen
            // closes. Draw and UpdateMenuEntryLocations rely on the device, batch and fonts cached
            // here.
            ContentManager content = ScreenManager.Game.Content;
            frame = content.Load<Texture2D>("incompleteframe");
            commonSheet = content.Load<Texture2D>("sheet_common");
            skull = content.Load<Texture2D>("skull_final");
            graphics = ScreenManager.GraphicsDevice;
            spriteBatch = ScreenManager.SpriteBatch;
            font = content.Load<SpriteFont>("menufont");
            headerfont = content.Load<SpriteFont>("menuheaderfont");
            tinyfont = content.Load<SpriteFont>("menutinyfont");
        }
        protected override void UpdateMenuEntryLocations()
        {
            // Squaring TransitionPosition makes the slide ease out as it comes to rest. At
            // TransitionPosition 0.5 the offset is 0.25, which moves items 64 px left while
            // transitioning on, or 128 px right otherwise. At 0 nothing moves.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            framePos1 = 155;
            framePos2 = 520;
            
            framePos3 = new Vector2(80, 470);


            if (ScreenState == ScreenState.TransitionOn)
            {
                position.X -= transitionOffset * 256;
                framePos1 -= transitionOffset * 256;
                framePos2 -= transitionOffset * 256;
                framePos3.X -= transitionOffset * 256;
            }
            else
            {
                position.X += transitionOffset * 512;
                framePos1 += transitionOffset * 512;
                framePos2 += transitionOffset * 512;
                framePos3.X += transitionOffset * 512;
            }

            // Each heading is placed from its own slot and shifted by the same transition offset.
            // It is then centred on that point using the same font that Draw uses.
            for (int i = 0; i < sectionheaderpositionList.Count; i++)
            {
                position.X = sectionheaderpositionList[i].X;
                position.Y = sectionheaderpositionList[i].Y;

                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                // Subtracting half of MeasureString centres the text. For a 100 by 30 string, the
                // top-left corner moves 50 left and 15 up.
                position -= font.MeasureString(MenuEntries[i].Text) / 2;
                MenuEntries[i].Position = position;
            }

            for (int i = 0; i < valuedpositionList.Count; i++)
            {
                position.X = valuedpositionList[i].X;
                position.Y = valuedpositionList[i].Y;

                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                // Name entries start after the headings. Because headerpositionList stays empty,
                // the index is 4 + i, and it must keep matching the 4 + i that Draw uses.
                MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + i].Position = position;
            }
        }
        /// <summary>
        /// Repetitive code - Ignore
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Look up inputs for the active player profile.
            ExtendedPlayerIndex ePlayerIndex;

            // Only cancel is checked; the index of the player who pressed it goes to OnCancel. No
            // selection input is read.
            if (input.IsMenuCancel(ControllingPlayer, out ePlayerIndex))
            {
                OnCancel(ePlayerIndex);
            }
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void Draw(GameTime gameTime)
        {
            // Positions are recomputed on every draw, so the slide follows TransitionPosition
            // whatever order update and draw run in.
            UpdateMenuEntryLocations();
            spriteBatch.Begin();
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            int i;
            // Clears the whole target to black, so nothing from screens beneath shows through this
            // page.
            this.ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);


            for (i = 0; i < sectionheaderpositionList.Count; i++)
            {
                spriteBatch.DrawString(font, MenuEntries[i].Text, MenuEntries[i].Position, Color.White);
            }
            for (i = 0; i < valuedpositionList.Count; i++)
            {
                spriteBatch.DrawString(font, MenuEntries[sectionheaderpositionList.Count + i].Text, MenuEntries[sectionheaderpositionList.Count + i].Position, Color.White);
            }


            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Draw the header for this menu.
            Vector2 headerposition = new Vector2(graphics.Viewport.Width / 2, 60);
            Vector2 origin;
            Color color;
            // drawAccolades is set true at its declaration and is not changed here, so the title
            // is drawn every frame.
            if (drawAccolades)
            {
                // An origin at half the title's size centres it on headerposition. As the
                // transition advances, the title rises by up to 100 px and its colour fades with
                // TransitionAlpha.
                origin = headerfont.MeasureString("CREDITS") / 2;
                color = new Color(255, 255, 255) * TransitionAlpha;
                headerposition.Y -= transitionOffset * 100;

                spriteBatch.DrawString(headerfont, "CREDITS", headerposition, color, 0,
                    origin, 1f, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }
    }
}
