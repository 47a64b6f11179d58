/*
 * Tests that drive the game's start-up screens through the shared GameHost and check which screen
 * ends on top and what the save files hold. Each test first clears the saves with FreshSaves and
 * puts its screens on with Show. Press then holds and releases keys frame by frame. Controls and
 * options are checked both when they are written and when a later start reads them back. Dispose
 * clears Global.remapControls, because that static flag would otherwise carry into the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using EasyStorage;
using Xunit;

namespace Afterdeath.Tests
{
    /// <summary>
    /// Press Start, the first-time controller setup and the saved controls and options, from the
    /// screens the program starts with, played on the keyboard's fifth pad.
    /// </summary>
    [Collection("game")]
    public class InputAndSaveTests : IDisposable
    {
        readonly GameHost host;

        public InputAndSaveTests(GameHost host)
        {
            this.host = host;
        }

        public void Dispose()
        {
            // The remapped buttons are global; the other tests play with the standard ones.
            host.Invoke(() => Global.remapControls = false);
        }

        #region Controls

        [Fact]
        public void FirstStartSetupWritesTheNineButtonsAndItsSelectButtonDrivesTheMainMenu()
        {
            // With no controls file saved, the detect screen has to hand over to the setup screen
            // rather than the main menu.
            host.FreshSaves();
            host.Show(new BackgroundScreen(), new ControllerDetectScreen());
            // Counting the save devices beforehand lets the assertion prove that exactly one was
            // added.
            int devices = host.Game.Components.OfType<SharedSaveDevice>().Count();
            Press(Keys.Tab, 8);
            Assert.IsType<ControllerSetupScreen>(host.Top);
            // Start held for eight frames asks for one save device.
            Assert.Equal(devices + 1, host.Game.Components.OfType<SharedSaveDevice>().Count());

            foreach (Keys key in new[] { Keys.X, Keys.A, Keys.Y, Keys.B, Keys.O, Keys.W, Keys.P, Keys.Q, Keys.Tab })
                Press(key);
            Assert.IsType<MainMenuScreen>(host.Top);
            // The controls file holds one line per slot: the Buttons value as an integer, in slot
            // order.
            Assert.Equal(Codes(Buttons.X, Buttons.A, Buttons.Y, Buttons.B, Buttons.RightTrigger, Buttons.LeftTrigger,
                               Buttons.RightShoulder, Buttons.LeftShoulder, Buttons.Start),
                         host.SavedLines(Global.fileName_controls));

            // Down twice to Options: A no longer selects, X does.
            Press(Keys.D2);
            Press(Keys.D2);
            Press(Keys.A);
            Assert.IsType<MainMenuScreen>(host.Top);
            Press(Keys.X);
            Assert.IsType<OptionsMenuScreen>(host.Top);
        }

        [Fact]
        public void LaterStartReadsTheControlsFileAndGoesStraightToTheMainMenu()
        {
            host.FreshSaves();
            WriteSave(Global.fileName_controls, Codes(Buttons.Y, Buttons.A, Buttons.X, Buttons.B, Buttons.RightTrigger,
                                                      Buttons.LeftTrigger, Buttons.RightShoulder, Buttons.LeftShoulder, Buttons.Start));
            host.Show(new BackgroundScreen(), new ControllerDetectScreen());
            Press(Keys.Tab, 8);
            Assert.IsType<MainMenuScreen>(host.Top);
            // Since the file was read, setup must not appear anywhere on the stack, not merely be
            // hidden beneath the menu.
            Assert.DoesNotContain(host.Screens.GetScreens(), s => s is ControllerSetupScreen);

            Press(Keys.D2);
            Press(Keys.D2);
            Press(Keys.Y);
            Assert.IsType<OptionsMenuScreen>(host.Top);
        }

        #endregion

        #region Options

        [Fact]
        public void OptionsSavedByDisplaysBackAreReadByTheNextMainMenu()
        {
            host.FreshSaves();
            host.Show(new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen());
            Press(Keys.Down);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Down);
            Press(Keys.Enter);
            Assert.IsType<OptionsMenuScreenDisplay>(host.Top);

            // Level Timer on, Angle Indicator off, then Back.
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Enter);
            Press(Keys.Down);
            Press(Keys.Down);
            Press(Keys.Down);
            Press(Keys.Enter);
            Assert.Equal(new[] { "1", "1", "True", "False", "False", "False" }, host.SavedLines(Global.fileName_options));

            // Setting the globals opposite to what was saved means the next assertions pass only
            // if the new main menu reloads the file.
            host.Invoke(() => { Global.displayTimer = false; Global.displayGuide = true; });
            host.Show(new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen());
            Assert.True(Global.displayTimer);
            Assert.False(Global.displayGuide);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("0.5\n0.5\nTrue\n")]
        public void MissingOrUnreadableOptionsGiveTheDefaultsAndAreWrittenAnew(string saved)
        {
            host.FreshSaves();
            if (saved != null)
                WriteSave(Global.fileName_options, saved);
            // These values are all off the defaults, so the assertions below prove the defaults
            // were applied; the three-line file in the second case counts as unreadable.
            host.Invoke(() => { Global.musicVolume = 0.25f; Global.displayTimer = true; Global.displayGuide = false; });

            host.Show(new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen());
            Assert.Equal(new object[] { 1f, 1f, false, true, false, false },
                         new object[] { Global.musicVolume, Global.effectsVolume, Global.displayTimer,
                                        Global.displayGuide, Global.displayThumbstick, Global.fullscreen });
            Assert.Equal(new[] { "1", "1", "False", "True", "False", "False" }, host.SavedLines(Global.fileName_options));
        }

        [Fact]
        public void UnreadableProgressGivesNewProgress()
        {
            host.FreshSaves();
            WriteSave(Global.fileName_progress, "not progress");
            // Starting from null shows that the progress checked below was built during this run.
            host.Invoke(() => Global.playerProgress = null);

            host.Show(new BackgroundScreen(), new ControllerDetectScreen(), new MainMenuScreen());
            Assert.False(Global.playerProgress.WorldDatas[0].LevelDatas[0].completed);
            Assert.Equal("Aristotle", Global.playerProgress.SoulCollection.soul[0].name);
        }

        #endregion

        #region Helpers

        /// <summary>Holds the key down for the given frames, then lets it go for one.</summary>
        void Press(Keys key, int heldFrames = 1)
        {
            // Press(Keys.Tab, 8) takes nine frames: eight held and one released.
            host.Hold(key);
            host.Frames(heldFrames);
            host.Release(key);
            host.Frames(1);
        }

        static string[] Codes(params Buttons[] buttons)
        {
            // Each button becomes its integer enum value as text, the same form the controls file
            // stores.
            return buttons.Select(b => ((int)b).ToString()).ToArray();
        }

        static void WriteSave(string fileName, params string[] lines)
        {
            // The save lands under SaveRoot in the game's container folder, which FreshSaves is
            // expected to have cleared.
            string folder = Path.Combine(GameHost.SaveRoot, Global.containerName);
            Directory.CreateDirectory(folder);
            // Lines are joined with "\n" and no trailing newline; a single string argument is
            // written exactly as given.
            File.WriteAllText(Path.Combine(folder, fileName), string.Join("\n", lines));
        }

        #endregion
    }
}
