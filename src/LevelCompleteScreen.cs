/*
 * Shows a pop-up summary once a level is finished, and records the result in the shared
 * Global.playerProgress. The constructor does the bookkeeping first. On the first clear it extends
 * the level's pointer list, marks the level completed, keeps the lower of the stored and new
 * deaths, jumps and time for this character, then starts a save. LoadContent seeds the random
 * music pick from the stored time the constructor may just have changed. Draw shows this run
 * beside the stored bests. HandleInput continues to the last map in the pointer list, returns to
 * level select, or replays through the underlying GameplayScreen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;
using Nuclex.Input;
using System.IO;
using Microsoft.Xna.Framework.Media;
using FuncWorks.XNA.XTiled;
using System.Xml.Serialization;
using EasyStorage;

namespace Afterdeath
{
    /// <summary>
    /// The level complete screen
    /// </summary>
    class LevelCompleteScreen : GameScreen
    {
        /// <summary>
        /// The gameplay screen underneath this popup; the Y button calls replayLevel on it.
        /// </summary>
        GameplayScreen gameScreen;

        List<String> message = new List<String>();
        string charName;
        /// <summary>
        /// Source rectangles inside sheetCommon for controller button icons, laid out 34 pixels
        /// apart on the row at y=238.
        /// </summary>
        Rectangle Arect = new Rectangle(0, 238, 32, 32);
        Rectangle Xrect = new Rectangle(34, 238, 32, 32);
        Rectangle Brect = new Rectangle(68, 238, 32, 32);
        Rectangle Yrect = new Rectangle(102, 238, 32, 32);
        Rectangle LBrect = new Rectangle(136, 238, 64, 32);
        Rectangle RBrect = new Rectangle(204, 238, 64, 32);
        Rectangle LTrect = new Rectangle(646, 238, 32, 64);
        Rectangle RTrect = new Rectangle(646, 306, 32, 64);
        float levelTimer;
        private float bestLevelTimer = 19.19f;//stub player best time
        int selection;
        int deathCount;
        int jumpCount;
        private int bestDeathCount = 3;
        private int bestJumpCount = 1;
        Texture2D gradientTexture;
        Texture2D slate;
        int selectedLevel;
        int selectedWorld;
        int character;
        int soulNumber;
        /// <summary>
        /// One list of level indices per level, shared with the GameplayScreen that gets it next;
        /// the last entry of pointerList[selectedLevel] is the map that Continue loads.
        /// </summary>
        List<int>[] pointerList;
        Random rand;
        SpriteFont tinyfont;
        Texture2D sheetCommon;

        public event EventHandler<PlayerIndexEventArgs> Continue;
        public event EventHandler<PlayerIndexEventArgs> Stats;
        public event EventHandler<PlayerIndexEventArgs> Replay;
        public event EventHandler<PlayerIndexEventArgs> World;

        /// <summary>
        /// Indexed by the character number, so the constructor throws unless character is between 0
        /// and 6.
        /// </summary>
        protected readonly List<string> characterText = new List<string>(new string[] { "Death", "All-Seeing Eye", "Undead Icarus", "Sinister Squirrel", "Saccharine Saviors", "The Traveler", "Captain Buzzkill" });

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelCompleteScreen(GameplayScreen gameScreen, float levelTimer, int deathCount, int jumpCount, int character, int soulNumber,int selectedWorld, int selectedLevel, List<int>[] pointerList)
        {
            this.gameScreen = gameScreen;
            this.levelTimer = levelTimer;
            this.deathCount = deathCount;
            this.jumpCount = jumpCount;
            this.charName = characterText[character];
            this.character = character;
            this.selectedLevel = selectedLevel;
            this.selectedWorld = selectedWorld;
            this.pointerList = pointerList;
            this.soulNumber = soulNumber;
            this.selection = 0;
            // Flag that there is no need for the game to transition
            // off when this screen is on top of it.
            this.IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            // Pointer entries are added only on the first clear, because completed is set just
            // after. A null list is created holding the first map pointer whatever its value, and
            // any pointer greater than the current level is also appended. Example: level 2 with
            // mapPointers {4} gives [4,4], so Count is 2 and Continue goes to map 4.
            if (!Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].completed)
            {
                for (int i = 0; i < Global.mapPointers[selectedLevel].Length; i++)
                {
                    if (this.pointerList[selectedLevel] == null)
                    {
                        this.pointerList[selectedLevel] = new List<int>(1);
                        this.pointerList[selectedLevel].Add(Global.mapPointers[selectedLevel][i]);
                    }
                    if (Global.mapPointers[selectedLevel][i] > selectedLevel)
                    {
                        this.pointerList[selectedLevel].Add(Global.mapPointers[selectedLevel][i]);
                    }
                }
            }
            // Must come after the check above, or the pointer list would never be extended.
            Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].completed = true;
            // Math.Min lets a result replace the stored value only when it is lower. The stored
            // defaults must therefore be at least as large as any real run for the first clear to
            // register.
            Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].deaths = Math.Min(Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].deaths, deathCount);
            Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].jumps = Math.Min(Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].jumps, jumpCount);
            Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].time = Math.Min(Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].time, levelTimer);
            // Progress is written every time this screen is built, not only on a new record.
            SavePlayerProgress();
        }

        /// <summary>
        /// Loads the screen graphics
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;
            slate = content.Load<Texture2D>("game_menu");
            gradientTexture = content.Load<Texture2D>("gradient");
            // The seed is the stored time of character slot 0, truncated to an int, so 19.7 gives
            // seed 19. The same stored time always yields the same sequence of music picks.
            rand = new Random((int)Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[0].time);
            tinyfont = content.Load<SpriteFont>("menutinyfont");
            sheetCommon = content.Load<Texture2D>("sheet_common");
        }
     
        /// <summary>
        /// Responds to user input, handling onscreen buttons
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            ExtendedPlayerIndex index;
            if (input.IsMenuSelect(ControllingPlayer, out index))
            {
                // Continue only proceeds when the list holds one or two entries; an empty or
                // longer list falls back to level select.
                if (pointerList[selectedLevel].Count > 0 && pointerList[selectedLevel].Count <= 2)
                {
                    // Map indices are zero-based, while level and music file names count from one,
                    // hence the +1 below.
                    int selectedMap = pointerList[selectedLevel][pointerList[selectedLevel].Count - 1];

                    // Built from the executable's folder as Content\Levels\<world>\<map+1>.xnb,
                    // with backslashes then swapped for the platform separator. It is only used to
                    // test whether the next level exists.
                    string levelPath = Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location).Replace("Afterdeath.exe\\", "") + "\\Content\\Levels\\" + (selectedWorld).ToString() + "\\" + (selectedMap + 1) + ".xnb").Replace('\\', Path.DirectorySeparatorChar);
                    // rand.Next(n) returns 0 to n-1, so with three tracks listed for the map one
                    // of indices 0, 1 or 2 is chosen.
                    string songString = Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location) + "\\Content\\Music\\" + (selectedWorld).ToString() + "\\" + Global.mapMusic[selectedMap][rand.Next(Global.mapMusic[selectedMap].Length)].ToString() + ".ogg").Replace('\\', Path.DirectorySeparatorChar);
                    // A missing level file, for example past a world's last map, sends the player
                    // back to level select instead.
                    if (File.Exists(levelPath))
                    {
                        // The same pointerList instance is handed on, so branch choices carry into
                        // the next level. The content name uses the Levels\<world>\<map+1> form
                        // without an extension, and the spawn point is (0,64).
                        LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new GameplayScreen(selectedWorld, pointerList[selectedLevel][pointerList[selectedLevel].Count-1], Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[pointerList[selectedLevel][pointerList[selectedLevel].Count - 1]].name, @"Levels\" + (selectedWorld).ToString() + @"\" + (pointerList[selectedLevel][pointerList[selectedLevel].Count - 1] + 1).ToString(), Global.worldColors[selectedWorld], new Vector2(0, 64), ScreenManager.krypton, pointerList, songString, character));
                    }
                    else
                    {
                        LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen(), new LevelSelectMenuScreen(selectedWorld, selectedLevel));
                    }
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen(), new LevelSelectMenuScreen(selectedWorld, selectedLevel));
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out index))
            {
                // Cancel rebuilds the whole menu stack and opens level select on the level just
                // finished.
                LoadingScreen.Load(ScreenManager, false, ControllingPlayer, new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen(), new LevelSelectMenuScreen(selectedWorld, selectedLevel));
            }
            else if (input.IsButtonPress(Buttons.X, ControllingPlayer, out index))
            {
            }
            else if (input.IsButtonPress(Buttons.Y, ControllingPlayer, out index))
            {
                // The popup is removed before replayLevel is called, so the replayed level is not
                // left under this screen.
                ExitScreen();
                gameScreen.replayLevel();
            }
        }

        /// <summary>
        /// Lets the game screen draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            // Dims whatever is behind to two-thirds of the current transition alpha, so the fade
            // tracks the 0.2 second transitions.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            // A 300-pixel-tall panel spanning the middle two-thirds of the width, centred
            // vertically. At 1280x720 this gives (213, 210, 853, 300).
            Rectangle bgRectangle = new Rectangle((int)viewportSize.X / 6, (int)viewportSize.Y / 2 - 150, (int)viewportSize.X * 2 / 3, 300);
            Vector2 labelSize = font.MeasureString(charName + "'s Journey Continues");
            Color color = Color.White * TransitionAlpha;
            Color darkIconColor = Color.Gray * TransitionAlpha;

            spriteBatch.Begin();
            //Draws slate
            spriteBatch.Draw(slate, bgRectangle, darkIconColor);
            // draw xbox buttons
            spriteBatch.Draw(sheetCommon, new Rectangle((int)viewportSize.X / 6 + 80, (int)viewportSize.Y / 2 + 105, 32, 32), Arect, Color.White);
            // Each label sits 40 pixels right of its icon. The three pairs start at offsets 80,
            // 360 and 640 from the panel's left edge.
            spriteBatch.DrawString(tinyfont, "Continue", new Vector2((int)viewportSize.X / 6 + 120, (int)viewportSize.Y / 2 + 110), darkIconColor);
            spriteBatch.Draw(sheetCommon, new Rectangle((int)viewportSize.X / 6 + 360, (int)viewportSize.Y / 2 + 105, 32, 32), Yrect, Color.White);
            spriteBatch.DrawString(tinyfont, "Stay Here", new Vector2((int)viewportSize.X / 6 + 400, (int)viewportSize.Y / 2 + 110), darkIconColor);
            spriteBatch.Draw(sheetCommon, new Rectangle((int)viewportSize.X / 6 + 640, (int)viewportSize.Y / 2 + 105, 32, 32), Brect, Color.White);
            spriteBatch.DrawString(tinyfont, "Map", new Vector2((int)viewportSize.X / 6 + 680, (int)viewportSize.Y / 2 + 110), darkIconColor);
            // Draw the message box text
            spriteBatch.DrawString(font, charName + "'s Journey Continues", new Vector2((int)viewportSize.X / 2 - labelSize.X / 2, (int)viewportSize.Y / 2 - 140), darkIconColor);
            spriteBatch.DrawString(tinyfont, Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].name, new Vector2((int)viewportSize.X / 2 - tinyfont.MeasureString(Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].name).X / 2, (int)viewportSize.Y / 2 - 85), darkIconColor);
            // Two columns at 7/24 and 15/24 of the width: the left shows this run, the right the
            // stored best. The constructor has already folded this run into the stored best, so
            // the right column never shows a higher value than the left.
            spriteBatch.DrawString(tinyfont, "- this time -", new Vector2((float)((int)viewportSize.X * 7 / 24 - 28), (int)viewportSize.Y / 2 - 55), darkIconColor);
            spriteBatch.DrawString(tinyfont, "Time: " + levelTimer.ToString("n2"), new Vector2((int)viewportSize.X * 7 / 24 - 20, (int)viewportSize.Y / 2 - 10), darkIconColor);
            spriteBatch.DrawString(tinyfont, "Jumps: " + jumpCount, new Vector2((int)viewportSize.X * 7 / 24 - 20, (int)viewportSize.Y / 2 + 20), darkIconColor);
            spriteBatch.DrawString(tinyfont, "Deaths: " + deathCount, new Vector2((int)viewportSize.X * 7 / 24 - 20, (int)viewportSize.Y / 2 + 50), darkIconColor);
            spriteBatch.DrawString(tinyfont, "- eternal best -", new Vector2((int)viewportSize.X * 15 / 24 - 35, (int)viewportSize.Y / 2 - 55), darkIconColor);
            spriteBatch.DrawString(tinyfont, "Time: " + Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].time.ToString("n2"), new Vector2((int)viewportSize.X * 15 / 24, (int)viewportSize.Y / 2 - 10), darkIconColor);
            spriteBatch.DrawString(tinyfont, "Jumps: " + Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].jumps, new Vector2((int)viewportSize.X * 15 / 24, (int)viewportSize.Y / 2 + 20), darkIconColor);
            spriteBatch.DrawString(tinyfont, "Deaths: " + Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[character].deaths, new Vector2((int)viewportSize.X * 15 / 24, (int)viewportSize.Y / 2 + 50), darkIconColor);
            // A negative soulNumber means no soul was collected on this run.
            if (soulNumber >= 0)
            {
                // Souls 0 to 19 come from the top row of the sheet. Later souls come from the row
                // at y=68, indexed from 20, so soul 23 uses source x=102. Soul 31 alone is drawn
                // 96 pixels tall.
                if (soulNumber < 20)
                {
                    spriteBatch.Draw(sheetCommon, new Rectangle((int)viewportSize.X / 2 - 16, (int)viewportSize.Y / 2, 32, 64), new Rectangle(34 * (soulNumber), 0, 32, 64), Color.White);
                }
                else if (soulNumber == 31)
                {
                    spriteBatch.Draw(sheetCommon, new Rectangle((int)viewportSize.X / 2 - 16, (int)viewportSize.Y / 2, 32, 96), new Rectangle(34 * (soulNumber - 20), 68, 32, 96), Color.White);
                }
                else
                {
                    spriteBatch.Draw(sheetCommon, new Rectangle((int)viewportSize.X / 2 - 16, (int)viewportSize.Y / 2, 32, 64), new Rectangle(34 * (soulNumber - 20), 68, 32, 64), Color.White);
                }
                // The soul's display name comes from the saved soul collection, indexed by the
                // same soulNumber.
                spriteBatch.DrawString(tinyfont, Global.playerProgress.SoulCollection.soul[soulNumber].name + "'s Soul Collected!", new Vector2((int)viewportSize.X / 2 - tinyfont.MeasureString(Global.playerProgress.SoulCollection.soul[soulNumber].name + "'s Soul Collected!").X / 2, (int)viewportSize.Y / 2 + 70), darkIconColor);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Converts an integer to enum type T through Enum.ToObject; the number is not checked
        /// against the enum's defined members.
        /// </summary>
        public T NumToEnum<T>(int number)
        {
            return (T)Enum.ToObject(typeof(T), number);
        }

        #region Save/Load
        /// <summary>
        /// Serializes the whole Global.playerProgress object as XML into the configured container
        /// and progress file. When the save device is not ready, nothing is written and no error is
        /// reported.
        /// </summary>
        private static void SavePlayerProgress()
        {
            if (!Global.SaveDevice.IsReady) return;

            // The delegate is run by the save device, so the stream receives the progress as it
            // stands when the write happens.
            Global.SaveDevice.SaveAsync(Global.containerName, Global.fileName_progress, delegate(Stream stream)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Progress));
                    serializer.Serialize(stream, Global.playerProgress);
                }
                catch
                {
                    // A serialization failure is only traced; the caller is not told and no retry
                    // happens.
                    Trace.WriteLine("Save failed");
                }
            });
        }

        #endregion
    }
}
