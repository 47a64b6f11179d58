/*
 * Runs the title menu and sets up shared game state before the game is played. The constructor
 * adds four entries wired to handlers and loads or creates player progress. It then reads six
 * option settings from the save device, falling back to defaults and writing them back when the
 * file is missing or cannot be loaded. LoadContent starts the looping title music, and each Update
 * pushes Global.fullscreen onto the graphics device. The play, accolades and options entries push
 * new screens, while both the Exit entry and cancelling open a confirmation box whose acceptance
 * quits the game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Diagnostics;
using System.IO;
using Nuclex.Input;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using EasyStorage;

namespace Afterdeath
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("")
        {
            // Create our menu entries.
            MenuEntry playGameMenuEntry = new MenuEntry("Become Death");
            MenuEntry accoladesMenuEntry = new MenuEntry("Accolades");
            MenuEntry optionsMenuEntry = new MenuEntry("Options");
            MenuEntry exitMenuEntry = new MenuEntry("Exit");
            
            // Hook up menu event handlers.
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            accoladesMenuEntry.Selected += AccoladesMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            exitMenuEntry.Selected += ExitMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(playGameMenuEntry);
            MenuEntries.Add(accoladesMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(exitMenuEntry);

            // Progress is loaded in the constructor, so Global.playerProgress is set before any
            // entry can be selected.
            LoadPlayerProgress();

            // The options file is six lines in a fixed order: music volume, effects volume, timer,
            // guide, thumbstick visibility and fullscreen. The reads below and both writers must
            // keep this order.
            if (((ISaveDevice)Global.SaveDevice).FileExists(Global.containerName, Global.fileName_options))
            {
                try
                {
                    ((ISaveDevice)Global.SaveDevice).Load(Global.containerName,
                                                          Global.fileName_options, (stream) =>
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // float.Parse and bool.Parse use the current culture, matching the
                                // writers, which format the same values with WriteLine. A missing
                                // line makes ReadLine return null and the parse throw, as does
                                // unparsable text.
                                Global.setMusicVolume(float.Parse(reader.ReadLine()));
                                Global.setEffectsVolume(float.Parse(reader.ReadLine()));
                                Global.setTimerVisibility(bool.Parse(reader.ReadLine()));
                                Global.setGuideVisibility(bool.Parse(reader.ReadLine()));
                                Global.setThumbstickVisibility(bool.Parse(reader.ReadLine()));
                                Global.setFullscreen(bool.Parse(reader.ReadLine()));
                            }
                        });
                }
                catch
                {
                    // Any exception from loading ends up here. Some setters may already have run
                    // with file values, so all six are reset together to the defaults: both
                    // volumes at 1.0, timer and thumbstick hidden, guide shown, windowed.
                    Global.setMusicVolume(1.0f);
                    Global.setEffectsVolume(1.0f);
                    Global.setTimerVisibility(false);
                    Global.setGuideVisibility(true);
                    Global.setThumbstickVisibility(false);
                    Global.setFullscreen(false);

                    // The defaults are written back only when the save device is ready; otherwise
                    // they apply to this session only.
                    if (((ISaveDevice)Global.SaveDevice).IsReady)
                    {
                        Global.SaveDevice.SaveAsync(Global.containerName,
                                                    Global.fileName_options, (stream) =>
                        {
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                // Written in the same order the reader expects, taking the values
                                // back from Global after the setters above.
                                writer.WriteLine(Global.musicVolume);
                                writer.WriteLine(Global.effectsVolume);
                                writer.WriteLine(Global.displayTimer);
                                writer.WriteLine(Global.displayGuide);
                                writer.WriteLine(Global.displayThumbstick);
                                writer.WriteLine(Global.fullscreen);
                            }
                        });
                    }
                }
            }
            else
            {
                // With no options file, the same defaults are applied and saved as in the failure
                // path.
                Global.setMusicVolume(1.0f);
                Global.setEffectsVolume(1.0f);
                Global.setTimerVisibility(false);
                Global.setGuideVisibility(true);
                Global.setThumbstickVisibility(false);
                Global.setFullscreen(false);

                if (((ISaveDevice)Global.SaveDevice).IsReady)
                {
                    Global.SaveDevice.SaveAsync(Global.containerName,
                                                Global.fileName_options, (stream) =>
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            writer.WriteLine(Global.musicVolume);
                            writer.WriteLine(Global.effectsVolume);
                            writer.WriteLine(Global.displayTimer);
                            writer.WriteLine(Global.displayGuide);
                            writer.WriteLine(Global.displayThumbstick);
                            writer.WriteLine(Global.fullscreen);
                        }
                    });
                }
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // The path is built from the assembly folder with backslashes, then every backslash is
            // swapped for the platform separator. On a system using '/', an assembly folder named
            // game gives game/Content/Music/Title_Stage_Alpha.ogg.
            Global.musicPlayer.LoopOgg(Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location) +
                                                                        "\\Content\\Music\\Title_Stage_Alpha.ogg").Replace('\\', Path.DirectorySeparatorChar));
        }

        #endregion

        #region Handle Input

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The graphics device manager is fetched from the game's service container on every
            // update.
            var deviceManager = ScreenManager.Game.Services.GetService(typeof(IGraphicsDeviceService)) as GraphicsDeviceManager;
            // Changes are applied only when the device differs from Global.fullscreen, including
            // the value loaded in the constructor. This avoids calling ApplyChanges every frame
            // while still picking up any change to the setting.
            if (deviceManager.IsFullScreen != Global.fullscreen)
            {
                deviceManager.IsFullScreen = Global.fullscreen;
                deviceManager.ApplyChanges();
            }
        }

        /// <summary>
        /// Event handler for when the Play Game menu entry is selected.
        /// </summary>
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Opens level selection on top of this menu for the player who chose the entry.
            ScreenManager.AddScreen(new LevelSelectMenuScreen(0, 0), e.ExtendedPlayerIndex);
        }

        void AccoladesMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Opens the accolades screen for the player who chose the entry.
            ScreenManager.AddScreen(new AccoladesMenuScreen(), e.ExtendedPlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Options menu entry is selected.
        /// </summary>
        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.ExtendedPlayerIndex);
        }
        
        /// <summary>
        /// When the user cancels the main menu, ask if they want to exit the game.
        /// </summary>
        protected override void OnCancel(ExtendedPlayerIndex playerIndex)
        {
            // Cancelling the menu does not exit directly; it opens a confirmation box, and only
            // that box's Accepted event quits.
            const string message = "Are you sure you want to exit?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen( confirmExitMessageBox, playerIndex);
        }

        /// <summary>
        /// Event handler for when the Exit menu entry is selected.
        /// </summary>
        void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Same flow as OnCancel with different wording; both boxes share
            // ConfirmExitMessageBoxAccepted.
            const string message = "Are you sure you want to leave?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, e.ExtendedPlayerIndex);
        }


        /// <summary>
        /// Event handler for when the user selects yes on the "confirm exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Quits the whole game, not only this screen.
            ScreenManager.Game.Exit();
        }


        #endregion

        #region Load and Save Player Progress

        /// <summary>
        /// Reads the saved player progress.
        /// </summary>
        static FileAction LoadFileAction = (stream) =>
        {
            // Deserialises a Progress object from the XML stream. Any failure, such as malformed
            // XML, leaves Global.playerProgress null, which LoadPlayerProgress treats like a
            // missing file.
            try
            {
                XmlSerializer s = new XmlSerializer(typeof(Progress));
                Global.playerProgress = (Progress)s.Deserialize(stream);
            }
            catch
            {
                Global.playerProgress = null;
            }
        };

        private static void LoadPlayerProgress()
        {
            // Progress is created fresh when no save exists, or when loading left
            // Global.playerProgress null.
            bool saved = ((ISaveDevice)Global.SaveDevice).FileExists(Global.containerName, Global.fileName_progress);
            if (saved)
            {
                
                ((ISaveDevice)Global.SaveDevice).Load(Global.containerName,
                                          Global.fileName_progress, LoadFileAction);
                
            }
            if (!saved || Global.playerProgress == null)
            {
                // The new Progress must already hold its world, level, score and soul arrays; only
                // their values are filled in here.
                Global.playerProgress = new Progress();
                Global.playerProgress.itemsObtained = 0;
                Global.playerProgress.soulsObtained = 0;

                // Level counts per world are 36 in world 0, 35 in each of worlds 1 to 3, 20 in
                // world 4 and 40 in world 5, which is 201 levels in all. Each level gets seven
                // high-score slots.
                for (int a = 0; a < 6; a++)
                {
                    if (a == 0)
                    {
                        for (int b = 0; b < 36; b++)
                        {
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].completed = false;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].itemObtained = 0;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].soulObtained = 0;
                            for (int c = 0; c < 7; c++)
                            {
                                // Every high-score slot starts with time, deaths and jumps all set
                                // to 999.
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].time = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].deaths = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].jumps = 999;
                            }
                        }
                    }
                    else if (a == 1 || a == 2 || a == 3)
                    {
                        for (int b = 0; b < 35; b++)
                        {
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].completed = false;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].itemObtained = 0;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].soulObtained = 0;
                            for (int c = 0; c < 7; c++)
                            {
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].time = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].deaths = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].jumps = 999;
                            }
                        }
                    }
                    else if (a == 4)
                    {
                        for (int b = 0; b < 20; b++)
                        {
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].completed = false;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].itemObtained = 0;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].soulObtained = 0;
                            for (int c = 0; c < 7; c++)
                            {
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].time = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].deaths = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].jumps = 999;
                            }
                        }
                    }
                    else if (a == 5)
                    {
                        for (int b = 0; b < 40; b++)
                        {
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].completed = false;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].itemObtained = 0;
                            Global.playerProgress.WorldDatas[a].LevelDatas[b].soulObtained = 0;
                            for (int c = 0; c < 7; c++)
                            {
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].time = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].deaths = 999;
                                Global.playerProgress.WorldDatas[a].LevelDatas[b].highScores[c].jumps = 999;
                            }
                        }
                    }
                }

                // All 40 soul slots are first reset to "unknown" and uncollected, then the names
                // below overwrite them by index. A slot's position therefore decides which soul it
                // holds.
                for (int i = 0; i < 40; i++)
                {

                    Global.playerProgress.SoulCollection.soul[i].name = "unknown";
                    Global.playerProgress.SoulCollection.soul[i].collected = false;

                }

                Global.playerProgress.SoulCollection.soul[0].name = "Aristotle";
                Global.playerProgress.SoulCollection.soul[1].name = "Kant";
                Global.playerProgress.SoulCollection.soul[2].name = "Nietzsche";
                Global.playerProgress.SoulCollection.soul[3].name = "Darwin";
                Global.playerProgress.SoulCollection.soul[4].name = "";
                Global.playerProgress.SoulCollection.soul[5].name = "Chopin";
                Global.playerProgress.SoulCollection.soul[6].name = "Joplin";
                Global.playerProgress.SoulCollection.soul[7].name = "Bach";
                Global.playerProgress.SoulCollection.soul[8].name = "";
                Global.playerProgress.SoulCollection.soul[9].name = "";
                Global.playerProgress.SoulCollection.soul[10].name = "de Ribera";
                Global.playerProgress.SoulCollection.soul[11].name = "Piranesi";
                Global.playerProgress.SoulCollection.soul[12].name = "Michelangelo";
                Global.playerProgress.SoulCollection.soul[13].name = "";
                Global.playerProgress.SoulCollection.soul[14].name = "";
                Global.playerProgress.SoulCollection.soul[15].name = "Aeschylus";
                Global.playerProgress.SoulCollection.soul[16].name = "Kafka";
                Global.playerProgress.SoulCollection.soul[17].name = "Chaucer";
                Global.playerProgress.SoulCollection.soul[18].name = "Dostoyevsky";
                Global.playerProgress.SoulCollection.soul[19].name = "Verne";
                Global.playerProgress.SoulCollection.soul[20].name = "Leif Ericson";
                Global.playerProgress.SoulCollection.soul[21].name = "Zhang Qian";
                Global.playerProgress.SoulCollection.soul[22].name = "Magellan";
                Global.playerProgress.SoulCollection.soul[23].name = "Nicholas Miklouho-Maclay";
                Global.playerProgress.SoulCollection.soul[24].name = "Roald Amundsen";
                Global.playerProgress.SoulCollection.soul[25].name = "Tycho Brahe";
                Global.playerProgress.SoulCollection.soul[26].name = "Nikola Tesla";
                Global.playerProgress.SoulCollection.soul[27].name = "Leonardo da Vinci";
                Global.playerProgress.SoulCollection.soul[28].name = "Poincare";
                Global.playerProgress.SoulCollection.soul[29].name = "Maxwell";
                Global.playerProgress.SoulCollection.soul[30].name = "Cleopatra";
                Global.playerProgress.SoulCollection.soul[31].name = "Abraham Lincoln";
                Global.playerProgress.SoulCollection.soul[32].name = "Alexander";
                Global.playerProgress.SoulCollection.soul[33].name = "Simon Bolivar";
                Global.playerProgress.SoulCollection.soul[34].name = "Ashoka";
                Global.playerProgress.SoulCollection.soul[35].name = "Napoleon Bonaparte";
                Global.playerProgress.SoulCollection.soul[36].name = "Genghis Khan";
                Global.playerProgress.SoulCollection.soul[37].name = "Zizka";
                Global.playerProgress.SoulCollection.soul[38].name = "Hannibal";
                Global.playerProgress.SoulCollection.soul[39].name = "Khalid Ibn al Walid";
            }

        }



        private bool CheckForRemappedControls()
        {
            // Reads nine button codes, one integer per line, into remapButtons 0 to 8, then turns
            // on remapControls.
            if (((ISaveDevice)Global.SaveDevice).FileExists(Global.containerName, Global.fileName_controls))
            {
                ((ISaveDevice)Global.SaveDevice).Load(Global.containerName,
                              Global.fileName_controls, (stream) =>
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // Each line is an integer cast straight to Buttons; a line that is not
                            // an integer throws from int.Parse.
                            Global.remapButtons[0] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[1] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[2] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[3] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[4] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[5] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[6] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[7] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapButtons[8] = (Buttons)int.Parse(reader.ReadLine());
                            Global.remapControls = true;
                        }
                    });

                // The return value reports only that the controls file exists.
                return true;
            }
            return false;
        }

        # endregion
    }
}
