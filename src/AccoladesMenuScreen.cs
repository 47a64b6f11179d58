/*
 * Shows the player's saved progress in two views on one menu screen: an accolades page with
 * collected-soul grids, aggregate statistics and per-character journey percentages, and a
 * per-world scoreboard listing each main level's best times, deaths and jumps. The constructor
 * builds a fixed list of 28 menu entries, used purely as positioned text labels, and takes a
 * snapshot of the fastest time and completion counts from Global.playerProgress. LoadContent must
 * run before the first Draw, because UpdateMenuEntryLocations measures text with the loaded font.
 * Each Draw recomputes every label position from the transition state, and HandleInput switches
 * views or worlds by flipping drawAccolades or displayWorld and moving the screen to
 * TransitionOff.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Afterdeath
{
    /// <summary>
    /// Menu entries are addressed by index ranges rather than by reference. Indexes 0 to 3 are the
    /// four section headers, 4 to 11 are the eight soul-category rows, and 12 to 27 are the sixteen
    /// statistic lines. The position lists below have those same counts, so adding an entry or a
    /// position shifts every later index.
    /// </summary>
    class AccoladesMenuScreen : MenuScreen
    {
        #region Fields
        /// <summary>
        /// Scratch vector reused by UpdateMenuEntryLocations and Draw. Its value between calls
        /// carries no meaning, because each use overwrites X and Y before reading them.
        /// </summary>
        Vector2 position;

        /// <summary>
        /// Anchor points for entries 4 to 11, alternating between a left and a right column. Each
        /// entry's text is drawn right-aligned to its anchor, and its row of soul frames starts at
        /// framePos1 or framePos2.
        /// </summary>
        List<Vector2> headerpositionList = new List<Vector2>();
        /// <summary>
        /// Centre points for the four section headers, entries 0 to 3. UpdateMenuEntryLocations
        /// subtracts half the measured text size so that each label is centred on these points.
        /// </summary>
        List<Vector2> sectionheaderpositionList = new List<Vector2>();
        /// <summary>
        /// Top-left points for the sixteen statistic lines, entries 12 to 27, in the same order as
        /// those entries were added in the constructor.
        /// </summary>
        List<Vector2> valuedpositionList = new List<Vector2>();

        private Texture2D frame;
        private Texture2D commonSheet;
        private Texture2D skull;

        MenuEntry menuEntry;
        GraphicsDevice graphics;
        SpriteBatch spriteBatch;
        SpriteFont font;
        SpriteFont headerfont;
        SpriteFont tinyfont;

        float completionTime;
        float fastestTime;
        float airTime;
        float slideTime;
        float deathProgress;
        float eyeProgress;
        float icarusProgress;
        float squirrelProgress;
        float sucroseProgress;
        float travelerProgress;
        /// <summary>
        /// X coordinates where the left and right soul-frame rows begin on the accolades page. In
        /// the scoreboard view, framePos1 is instead the X of the level-name column. Both values
        /// are reset and offset by the transition on every UpdateMenuEntryLocations call.
        /// </summary>
        float framePos1;
        float framePos2;

        int completionJumps;
        int completionDeaths;
        int bounceJumps;
        int totalJumps;
        int totalDeaths;
        int nearDeaths;
        /// <summary>
        /// Index of the world shown in the scoreboard view. HandleInput keeps it between 0 and 3,
        /// so only the first four of the six names in worldHeaderNames can appear.
        /// </summary>
        int displayWorld;

        /// <summary>
        /// True shows the accolades page and false shows the per-world scoreboard. Layout, drawing
        /// and the shoulder-button handling all branch on this flag.
        /// </summary>
        bool drawAccolades = true;

        /// <summary>
        /// Top-left corner of the two rows of six large frames on the accolades page. Each frame is
        /// 90 pixels to the right of the previous one, and the second row sits 100 pixels lower.
        /// </summary>
        Vector2 framePos3;

        /// <summary>
        /// Completion counts taken from the save data. Slot 0 counts completed main levels across
        /// all worlds. Slot i+1 counts completed levels among the last ten of world i.
        /// </summary>
        int[] charCompletions;

        /// <summary>
        /// Source rectangles on commonSheet. RBrect, LBrect, LTrect and RTrect are used in Draw as
        /// the button prompts that switch views and worlds.
        /// </summary>
        Rectangle Arect = new Rectangle(  0, 238, 32, 32);
        Rectangle Xrect = new Rectangle( 34, 238, 32, 32);
        Rectangle Brect = new Rectangle( 68, 238, 32, 32);
        Rectangle Yrect = new Rectangle(102, 238, 32, 32);
        Rectangle LBrect = new Rectangle(136, 238, 64, 32);
        Rectangle RBrect = new Rectangle(204, 238, 64, 32);

        Rectangle LTrect = new Rectangle(646, 238, 32, 64);
        Rectangle RTrect = new Rectangle(646, 306, 32, 64);

        readonly List<string> worldHeaderNames = new List<string>{"Cliffs of Despair", "Valhalla Ascent", "Demesne of Shadows", "Sucrose Sovereignty", "The Distortion", "Helices Headquarters"};
        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public AccoladesMenuScreen() : base("Accolades")
        {

            // Section headers sit on two columns, X 406 and X 1007, and two rows, Y 152 and Y 422.
            // Their order must match the first four menu entries added below.
            sectionheaderpositionList.Add(new Vector2(406, 152));
            sectionheaderpositionList.Add(new Vector2(406, 422));
            sectionheaderpositionList.Add(new Vector2(1007, 152));
            sectionheaderpositionList.Add(new Vector2(1007, 422));

            headerpositionList.Add(new Vector2(222, 202));
            headerpositionList.Add(new Vector2(600, 202));
            headerpositionList.Add(new Vector2(212, 250));
            headerpositionList.Add(new Vector2(625, 250));
            headerpositionList.Add(new Vector2(228, 302));
            headerpositionList.Add(new Vector2(590, 302));
            headerpositionList.Add(new Vector2(212, 350));
            headerpositionList.Add(new Vector2(625, 350));

            valuedpositionList.Add(new Vector2(750, 202));
            valuedpositionList.Add(new Vector2(750, 239));
            valuedpositionList.Add(new Vector2(750, 276));
            valuedpositionList.Add(new Vector2(750, 313));
            valuedpositionList.Add(new Vector2(750, 350));
            valuedpositionList.Add(new Vector2(1040, 202));
            valuedpositionList.Add(new Vector2(1040, 239));
            valuedpositionList.Add(new Vector2(1040, 276));
            valuedpositionList.Add(new Vector2(1040, 313));
            valuedpositionList.Add(new Vector2(1040, 350));
            valuedpositionList.Add(new Vector2(750, 462));
            valuedpositionList.Add(new Vector2(750, 492));
            valuedpositionList.Add(new Vector2(750, 522));
            valuedpositionList.Add(new Vector2(750, 552));
            valuedpositionList.Add(new Vector2(750, 582));
            valuedpositionList.Add(new Vector2(750, 612));

            // Entries are added in index order and never selected or activated here. They only
            // carry text, and their Position is assigned later by UpdateMenuEntryLocations.
            menuEntry = new MenuEntry("COLLECTION");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("CHALLENGES");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("CHARACTERISTICS");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("COMPLETION");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("thinkers");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("musicians");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("artists");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("storytellers");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("explorers");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("scientists");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("leaders");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("conquerors");
            MenuEntries.Add(menuEntry);

            // The sixteen statistic entries end with a separator. Draw appends the value to each
            // one, either a "?" placeholder, a live counter from Global.playerProgress, or a value
            // computed in this constructor.
            menuEntry = new MenuEntry("Completion Time - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Completion Jumps - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Completion Deaths - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Split-Second Jumps - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Air Time - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Fastest Time - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Total Jumps - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Total Deaths - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Close Calls - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Slide Time - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Death's Journey - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("All-Seeing Eye's Journey - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Undead Icarus' Journey - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Sinister Squirrel's Journey - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("Sucrose Saviors' Journey - ");
            MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry("The Traveler's Journey - ");
            MenuEntries.Add(menuEntry);

            completionTime = 0;
            completionJumps = 0;
            completionDeaths = 0;

            // fastestTime is overwritten with 9999 two lines down and then lowered by the scan
            // below. If no level is completed, it stays at 9999 and Draw shows that number.
            fastestTime = Global.playerProgress.fastestTime;
            airTime = Global.playerProgress.airTime;
            slideTime = Global.playerProgress.slideTime;

            bounceJumps = Global.playerProgress.bounceJumps;
            totalJumps = Global.playerProgress.totalJumps;
            totalDeaths = Global.playerProgress.totalDeaths;
            nearDeaths = Global.playerProgress.nearDeaths;

            charCompletions = new int[6];

            fastestTime = 9999;

            // Each world's LevelDatas is split into two parts. All but the last ten entries are
            // main levels, and the last ten are the character levels for that world. For example,
            // with 24 levels, indexes 0 to 13 are main levels and 14 to 23 are character levels.
            // Both loops lower fastestTime to the smallest high-score time found on any completed
            // level.
            for (int i = 0; i < Global.playerProgress.WorldDatas.Length; i++)
            {
                for (int j = 0; j < Global.playerProgress.WorldDatas[i].LevelDatas.Length - 10; j++)
                {
                    if (Global.playerProgress.WorldDatas[i].LevelDatas[j].completed)
                    {
                        charCompletions[0]++;
                        for (int k = 0; k < Global.playerProgress.WorldDatas[i].LevelDatas[j].highScores.Length; k++)
                        {
                            if (fastestTime > Global.playerProgress.WorldDatas[i].LevelDatas[j].highScores[k].time)
                            {
                                fastestTime = Global.playerProgress.WorldDatas[i].LevelDatas[j].highScores[k].time;
                            }
                        }
                    }
                }
                for (int l = Global.playerProgress.WorldDatas[i].LevelDatas.Length - 10; l < Global.playerProgress.WorldDatas[i].LevelDatas.Length; l++)
                {
                    if (Global.playerProgress.WorldDatas[i].LevelDatas[l].completed)
                    {
                        // World i feeds charCompletions[i + 1]. The six-slot array therefore
                        // leaves room for five worlds after slot 0.
                        charCompletions[i + 1]++;
                        for (int m = 0; m < Global.playerProgress.WorldDatas[i].LevelDatas[l].highScores.Length; m++)
                        {
                            if (fastestTime > Global.playerProgress.WorldDatas[i].LevelDatas[l].highScores[m].time)
                            {
                                fastestTime = Global.playerProgress.WorldDatas[i].LevelDatas[l].highScores[m].time;
                            }
                        }
                    }
                }
            }

            // The multiplication and the division are both done in integer arithmetic before the
            // result is stored as a float. For example, 10 completed main levels give 50 / 7 = 7,
            // shown as 7%.
            deathProgress = (charCompletions[0] * 5) / 7;
            // Each character has ten levels, so every completed level adds 10. Ten completions
            // give 100%.
            eyeProgress = charCompletions[1] * 10;
            icarusProgress = charCompletions[2] * 10;
            squirrelProgress = charCompletions[3] * 10;
            sucroseProgress = charCompletions[4] * 10;
            travelerProgress = charCompletions[5] * 10;
        }

        /// <summary>
        /// Load graphics content for the menu.
        /// </summary>
        public override void LoadContent()
        {
            // Fonts and textures loaded here are used by UpdateMenuEntryLocations and Draw.
            // Neither method can run before this one.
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
        #endregion

        #region Update and Draw
        /// <summary>
        /// Update each menu entry's location in turn.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            // Squaring TransitionPosition eases the slide. For example, a position of 0.5 gives
            // 0.25, which moves everything 64 pixels left while transitioning on, or 128 pixels
            // right in any other state. A position of 0 leaves the layout at its base coordinates.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            if (drawAccolades)
            {
                // Base coordinates are re-set on every call so that offsets do not accumulate from
                // frame to frame.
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
                // Section headers are centred: half of their measured size, taken with font, is
                // subtracted from the shifted centre point.
                for (int i = 0; i < sectionheaderpositionList.Count; i++)
                {
                    position.X = sectionheaderpositionList[i].X;
                    position.Y = sectionheaderpositionList[i].Y;

                    if (ScreenState == ScreenState.TransitionOn)
                        position.X -= transitionOffset * 256;
                    else
                        position.X += transitionOffset * 512;

                    position -= font.MeasureString(MenuEntries[i].Text)/2;

                    MenuEntries[i].Position = position;
                }

                // Category entries are stored at their raw anchor point. Draw later subtracts the
                // text width to right-align them.
                for (int j = 0; j < headerpositionList.Count; j++)
                {
                    position.X = headerpositionList[j].X;
                    position.Y = headerpositionList[j].Y;

                    if (ScreenState == ScreenState.TransitionOn)
                        position.X -= transitionOffset * 256;
                    else
                        position.X += transitionOffset * 512;

                    MenuEntries[sectionheaderpositionList.Count + j].Position = position;
                }

                // Statistic entries start at index 12, which is after the four section headers and
                // the eight categories.
                for (int k = 0; k < valuedpositionList.Count; k++)
                {
                    position.X = valuedpositionList[k].X;
                    position.Y = valuedpositionList[k].Y;

                    if (ScreenState == ScreenState.TransitionOn)
                        position.X -= transitionOffset * 256;
                    else
                        position.X += transitionOffset * 512;

                    MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + k].Position = position;
                }
            }
            else
            {
                // The scoreboard view only positions the level-name column. Its rows are laid out
                // directly in Draw.
                framePos1 = 90;

                if (ScreenState == ScreenState.TransitionOn)
                {
                    framePos1 -= transitionOffset * 256;
                }
                else
                {
                    framePos1 += transitionOffset * 512;
                }
            }
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Up, down, left and right are consumed here with no action, so none of the view or
            // world switches below run on the same frame as a navigation press.
            if (input.IsMenuUp(ControllingPlayer) || input.IsMenuDown(ControllingPlayer) || input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
            {

            }
            else if (input.IsShoulderRight(ControllingPlayer))
            {
                // Right shoulder switches from the accolades page to the scoreboard. It does
                // nothing if the scoreboard is already showing.
                if (drawAccolades)
                {
                    drawAccolades = false;
                    // Setting TransitionOff after a switch makes the layout and header code take
                    // their slide-out offset path.
                    ScreenState = ScreenState.TransitionOff;
                }
            }
            else if (input.IsShoulderLeft(ControllingPlayer))
            {
                if (!drawAccolades)
                {
                    drawAccolades = true;
                    ScreenState = ScreenState.TransitionOff;
                }
            }
            else if (input.IsTriggerRight(ControllingPlayer))
            {
                // The limit of 3 matches the right-arrow prompt in Draw, which is only shown while
                // displayWorld is below 3.
                if (displayWorld < 3)
                {
                    displayWorld++;
                    ScreenState = ScreenState.TransitionOff;
                }
            }
            else if (input.IsTriggerLeft(ControllingPlayer))
            {
                if (displayWorld > 0)
                {
                    displayWorld--;
                    ScreenState = ScreenState.TransitionOff;
                }
            }

            Nuclex.Input.ExtendedPlayerIndex playerIndex;
            // Cancel is checked on every call, independent of the view switches above.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// No extra per-frame logic. Transition timing comes entirely from the base screen update.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Positions are recomputed right before drawing, so labels follow the current view and
            // transition state without relying on Update having run.
            UpdateMenuEntryLocations();
            spriteBatch.Begin();

            // Draw each menu entry in turn.

            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

            if (drawAccolades)
            {
                // Two rows of six empty frames, 66 pixels square, starting at framePos3.
                for (int j = 0; j < 6; j++)
                {
                    spriteBatch.Draw(frame, new Rectangle((int)framePos3.X + (j * 90), (int)framePos3.Y, 66, 66), Color.White);
                    spriteBatch.Draw(frame, new Rectangle((int)framePos3.X + (j * 90), (int)framePos3.Y + 100, 66, 66), Color.White);
                }

                for (int i = 0; i < sectionheaderpositionList.Count; i++)
                {
                    spriteBatch.DrawString(font, MenuEntries[i].Text, MenuEntries[i].Position, Color.White);
                }

                // Category label text is drawn with tinyfont, but its width is measured with font
                // before right-aligning it to the anchor.
                for (int j = 0; j < headerpositionList.Count; j++)
                {
                    position.X = MenuEntries[sectionheaderpositionList.Count + j].Position.X;
                    position.Y = MenuEntries[sectionheaderpositionList.Count + j].Position.Y;
                    position.X -= font.MeasureString(MenuEntries[sectionheaderpositionList.Count + j].Text).X;

                    spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + j].Text, position, Color.White);

                    // Even rows belong to the left column and odd rows to the right, matching the
                    // order of headerpositionList.
                    if (j % 2 == 0)
                        position.X = framePos1;
                    else
                        position.X = framePos2;

                    for (int k = 0; k < 5; k++)
                    {
                        spriteBatch.Draw(frame, new Rectangle((int)position.X + (k * 40), (int)position.Y - 5, 34, 34), Color.White);

                        // Each category row owns five consecutive soul slots, so row j covers soul
                        // indexes j*5 to j*5+4, and the eight rows cover 0 to 39.
                        if (Global.playerProgress.SoulCollection.soul[j * 5 + k].collected)
                        {
                            // Soul icons are laid out on the sheet in rows of 20 cells, 34 pixels
                            // apart across and 68 pixels apart down. For example, soul 23 maps to
                            // column 3 and row 1, giving a source rectangle at (102, 68). The icon
                            // is inset by one pixel inside its 34-pixel frame.
                            spriteBatch.Draw(commonSheet, new Rectangle((int)position.X + (k * 40) + 1, (int)position.Y - 5 + 1, 32, 32), new Rectangle(34 * ((j * 5 + k) % 20), 68 * ((int)Math.Floor((double)(j * 5 + k) / 20)), 32, 32), Color.White);
                        }
                    }
                }

                // The first three statistic lines always show "?" rather than a value.
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count].Text + "?", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 1].Text + "?", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 1].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 2].Text + "?", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 2].Position, Color.White);

                // These counters are read live from Global.playerProgress on every frame, unlike
                // fastestTime and the journey percentages, which were fixed in the constructor.
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 3].Text + Global.playerProgress.bounceJumps.ToString(), MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 3].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 4].Text + Global.playerProgress.airTime.ToString("n1"), MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 4].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 5].Text + fastestTime.ToString("n1"), MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 5].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 6].Text + Global.playerProgress.totalJumps.ToString(), MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 6].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 7].Text + Global.playerProgress.totalDeaths.ToString(), MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 7].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 8].Text + Global.playerProgress.nearDeaths.ToString(), MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 8].Position, Color.White);

                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 9].Text + Global.playerProgress.slideTime.ToString("n1"), MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 9].Position, Color.White);
                // The journey percentages come from the constructor's snapshot of charCompletions,
                // so they do not change while this screen stays open.
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 10].Text + deathProgress.ToString() + "%", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 10].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 11].Text + eyeProgress.ToString() + "%", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 11].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 12].Text + icarusProgress.ToString() + "%", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 12].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 13].Text + squirrelProgress.ToString() + "%", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 13].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 14].Text + sucroseProgress.ToString() + "%", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 14].Position, Color.White);
                spriteBatch.DrawString(tinyfont, MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 15].Text + travelerProgress.ToString() + "%", MenuEntries[sectionheaderpositionList.Count + headerpositionList.Count + 15].Position, Color.White);
            }
            else
            {
                // Scoreboard rows start at Y 170 and step down 20 pixels for each main level of
                // the chosen world. The ten character levels at the end are not listed.
                position.Y = 170;
                for (int j = 0; j < Global.playerProgress.WorldDatas[displayWorld].LevelDatas.Length - 10; j++)
                {
                    position.X = framePos1;

                    // World 2 draws level names at half scale instead of three quarters.
                    if (displayWorld == 2)
                    {
                        if (Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].name != null)
                        {
                            spriteBatch.DrawString(tinyfont, Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].name, new Vector2(position.X, position.Y), Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
                        }
                    }
                    else
                    {
                        if (Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].name != null)
                        {
                            spriteBatch.DrawString(tinyfont, Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].name, new Vector2(position.X, position.Y), Color.White, 0, Vector2.Zero, .75f, SpriteEffects.None, 0);
                        }
                    }

                    // High-score columns start 280 pixels right of the name column and are 150
                    // pixels apart. Within each column, time, deaths and jumps sit at offsets 0,
                    // 45 and 80.
                    position.X += 280;

                    // The last high-score slot of each level is not displayed.
                    for (int k = 0; k < Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].highScores.Length - 1; k++)
                    {
                        // A time of exactly 999 marks a slot with no recorded run, so three dashes
                        // are drawn instead of values.
                        if (Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].highScores[k].time == 999)
                        {
                            spriteBatch.DrawString(tinyfont, "-", new Vector2(position.X + 10, position.Y), Color.White, 0, Vector2.Zero, .75f, SpriteEffects.None, 0);
                            spriteBatch.DrawString(tinyfont, "-", new Vector2(position.X + 45, position.Y), Color.White, 0, Vector2.Zero, .75f, SpriteEffects.None, 0);
                            spriteBatch.DrawString(tinyfont, "-", new Vector2(position.X + 80, position.Y), Color.White, 0, Vector2.Zero, .75f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.DrawString(tinyfont, Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].highScores[k].time.ToString("n1"), new Vector2(position.X, position.Y), Color.White, 0, Vector2.Zero, .75f, SpriteEffects.None, 0);
                            spriteBatch.DrawString(tinyfont, Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].highScores[k].deaths.ToString(), new Vector2(position.X + 45, position.Y), Color.White, 0, Vector2.Zero, .75f, SpriteEffects.None, 0);
                            spriteBatch.DrawString(tinyfont, Global.playerProgress.WorldDatas[displayWorld].LevelDatas[j].highScores[k].jumps.ToString(), new Vector2(position.X + 80, position.Y), Color.White, 0, Vector2.Zero, .75f, SpriteEffects.None, 0);
                        }
                        position.X += 150;
                    }

                    position.Y += 20;
                }
            }


            // Same easing as UpdateMenuEntryLocations. Here it lifts the page header by up to 100
            // pixels during a transition.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // The page header is centred horizontally on the viewport, with its origin set to half
            // the measured string.
            Vector2 headerPosition = new Vector2(graphics.Viewport.Width / 2, 60);
            if (drawAccolades)
            {
                Vector2 headerOrigin = headerfont.MeasureString("ACCOLADES") / 2;
                Color headerColor = new Color(255, 255, 255) * TransitionAlpha;

                headerPosition.Y -= transitionOffset * 100;
                spriteBatch.DrawString(headerfont, "ACCOLADES", headerPosition, headerColor, 0, headerOrigin, 1f, SpriteEffects.None, 0);
                // The small label and the RB prompt in the top right show which button opens the
                // scoreboard view.
                spriteBatch.DrawString(font, "SCOREBOARD", new Vector2(1145, headerPosition.Y - 10), headerColor, 0, (font.MeasureString("SCOREBOARD") / 2), .6f, SpriteEffects.None, 0);
                spriteBatch.Draw(commonSheet, new Rectangle(1114, (int)headerPosition.Y, 64, 32), RBrect, Color.White);
            }
            else
            {
                // In the scoreboard view the header shows the current world's name. The ACCOLADES
                // label and the LB prompt on the left show the way back.
                Vector2 headerOrigin = headerfont.MeasureString(worldHeaderNames[displayWorld]) / 2;
                Color headerColor = new Color(255, 255, 255) * TransitionAlpha;

                headerPosition.Y -= transitionOffset * 100;
                spriteBatch.DrawString(headerfont, worldHeaderNames[displayWorld], headerPosition, headerColor, 0, headerOrigin, 1f, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, "ACCOLADES", new Vector2(130, headerPosition.Y - 10), headerColor, 0, (font.MeasureString("ACCOLADES") / 2), .6f, SpriteEffects.None, 0);
                spriteBatch.Draw(commonSheet, new Rectangle(100, (int)headerPosition.Y, 64, 32), LBrect, Color.White);

                // The left and right trigger prompts are placed just outside the centred world
                // name. Each appears only when HandleInput would accept that direction, 0 <
                // displayWorld for left and displayWorld < 3 for right.
                if (displayWorld > 0)
                {
                    spriteBatch.Draw(commonSheet, new Rectangle((int)headerPosition.X - (int)headerOrigin.X - 55, (int)headerPosition.Y - (int)headerOrigin.Y + 14, 32, 58), LTrect, Color.White);
                }

                if (displayWorld < 3)
                {
                    spriteBatch.Draw(commonSheet, new Rectangle((int)headerPosition.X + (int)headerOrigin.X + 15, (int)headerPosition.Y - (int)headerOrigin.Y + 14, 32, 58), RTrect, Color.White);
                }

                // Two 32-pixel icons drawn 60 pixels below the header, above the scoreboard
                // columns.
                spriteBatch.Draw(skull, new Rectangle(405, (int)headerPosition.Y + 60, 32, 32), Color.White);
                spriteBatch.Draw(commonSheet, new Rectangle(555, (int)headerPosition.Y + 60, 32, 32), new Rectangle(408, 136, 32, 32), Color.White);
            }

            spriteBatch.End();
        }
        #endregion
    }
}
