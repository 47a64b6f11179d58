using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Nuclex.Input;
using Xunit;

namespace Afterdeath.Tests
{
    /// <summary>
    /// The screen stack and the menus, driven with keys from the main menu as the program reaches
    /// it: the keyboard player is the fifth pad.
    /// </summary>
    [Collection("game")]
    public class ScreenTests
    {
        readonly GameHost host;

        public ScreenTests(GameHost host)
        {
            this.host = host;
        }

        #region Transitions

        [Fact]
        public void PopupKeepsTheMenuDrawnTakesItsInputAndGoesOnceFaded()
        {
            MainMenuScreen menu = StartAtMainMenu();

            // Cancel asks "Are you sure you want to exit?" over the menu.
            host.Press(Keys.Escape);
            GameScreen box = host.Top;
            Assert.IsType<MessageBoxScreen>(box);
            host.Press(Keys.Down);
            host.Frames(20);
            Assert.Equal(ScreenState.Active, menu.ScreenState);

            // No: the box fades for 0.2 s, then leaves.
            host.Press(Keys.Escape);
            Assert.Contains(box, host.Screens.GetScreens());
            host.Frames(15);
            Assert.Same(menu, host.Top);

            // The Down pressed over the box never reached the menu: two more reach Options.
            host.Press(Keys.Down);
            host.Press(Keys.Down);
            host.Press(Keys.Enter);
            Assert.IsType<OptionsMenuScreen>(host.Top);
            host.Frames(30);
            // A full screen on top hides the one beneath.
            Assert.Equal(ScreenState.Hidden, menu.ScreenState);
        }

        #endregion

        #region Menus and questions

        [Fact]
        public void MenusMoveWrapSelectAndGoBackAndExitIsAsked()
        {
            MainMenuScreen menu = StartAtMainMenu();

            // Pad D-pad down, arrow down, pad A: the third entry, Options.
            host.Press(Keys.D2);
            host.Press(Keys.Down);
            host.Press(Keys.A);
            Assert.IsType<OptionsMenuScreen>(host.Top);

            // Up from the first entry wraps to Back.
            host.Press(Keys.Up);
            host.Press(Keys.Enter);
            host.Frames(30);
            Assert.Same(menu, host.Top);

            // Cancel, then yes: the game closes.
            host.Press(Keys.Escape);
            Assert.IsType<MessageBoxScreen>(host.Top);
            host.Press(Keys.Enter);
            Assert.True(ExitRequested());
        }

        [Fact]
        public void ThreeProtagonistsKeepTheirPlacesWhenTheChoiceWraps()
        {
            CharacterSelectScreen select = new CharacterSelectScreen(null, new List<int> { 0, 1, 2 }, null);
            host.Show(new BackgroundScreen(), select);
            host.Frames(15);
            List<string> shown = GameHost.Field<List<string>>(select, "message");
            string[] all = shown.ToArray();

            // Left from the first wraps to the last, right from there wraps back to the first.
            host.Press(Keys.Left);
            Assert.Equal(all, shown);
            host.Press(Keys.Right);
            Assert.Equal(all, shown);
        }

        #endregion

        #region Options

        [Fact]
        public void OptionsOpenHowToDisplayAndCredits()
        {
            OpenOptions();

            // How To Be Death, left with cancel.
            host.Press(Keys.Enter);
            Assert.IsType<HowToScreen>(host.Top);
            host.Press(Keys.Escape);
            host.Frames(30);
            Assert.IsType<OptionsMenuScreen>(host.Top);

            host.Press(Keys.Down);
            host.Press(Keys.Down);
            host.Press(Keys.Enter);
            Assert.IsType<OptionsMenuScreenDisplay>(host.Top);
            // Level Timer on, then back: saved.
            host.Press(Keys.Enter);
            host.Press(Keys.Escape);
            Assert.Equal(new[] { "1", "1", "True", "True", "False", "False" },
                         host.SavedLines(Global.fileName_options));
            host.Frames(30);

            // Still on Display: one down is Credits.
            host.Press(Keys.Down);
            host.Press(Keys.Enter);
            Assert.IsType<CreditsMenuScreen>(host.Top);
        }

        [Fact]
        public void AudioVolumesChangeMusicAtOnceAndAreSavedOnBack()
        {
            OpenOptions();
            host.Press(Keys.Down);
            host.Press(Keys.Enter);
            Assert.IsType<OptionsMenuScreenAudio>(host.Top);

            // Music at 100% stays there, then drops to 90%, played at half that.
            host.Press(Keys.Right);
            host.Press(Keys.Left);
            Assert.Equal(0.45f, MusicVolume(), 3);

            // Effects to 80%, then back: saved as Display saves.
            host.Press(Keys.Down);
            host.Press(Keys.Left);
            host.Press(Keys.Left);
            host.Press(Keys.Escape);
            Assert.Equal(new[] { "0.9", "0.8", "False", "True", "False", "False" },
                         host.SavedLines(Global.fileName_options));
        }

        #endregion

        #region Loading

        [Fact]
        public void MapLoadsTheLevelAndGivingUpReturnsToTheMap()
        {
            // Become Death: the map.
            StartAtMainMenu();
            host.Press(Keys.Enter);
            Assert.IsType<LevelSelectMenuScreen>(host.Top);
            host.Frames(30);

            // Right shoulder to the next world: its first level has no long intro.
            host.Press(Keys.P);
            // A: every screen goes, then the level comes.
            host.Press(Keys.A);
            Assert.IsType<LoadingScreen>(host.Top);
            host.Frames(40);
            Assert.IsType<GameplayScreen>(host.Screens.GetScreens().Single());

            // Pause, Return to Map (the last entry), "Giving up already?", yes.
            host.Frames(30);
            host.Press(Keys.Escape);
            Assert.IsType<PauseMenuScreen>(host.Top);
            host.Press(Keys.Up);
            host.Press(Keys.Enter);
            Assert.IsType<MessageBoxScreen>(host.Top);
            host.Press(Keys.Enter);
            host.Frames(40);
            Assert.Equal(new[] { "BackgroundScreen", "ControllerDetectScreen", "MainMenuScreen", "LevelSelectMenuScreen" },
                         host.Screens.GetScreens().Select(s => s.GetType().Name));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The stack the program has once the keyboard player has pressed start, over empty saves.
        /// </summary>
        MainMenuScreen StartAtMainMenu()
        {
            MainMenuScreen menu = null;

            host.FreshSaves();
            host.Show();
            host.Invoke(() =>
            {
                Global.remapControls = false;
                menu = new MainMenuScreen();
                host.Screens.AddScreen(new BackgroundScreen(), null);
                host.Screens.AddScreen(new ControllerDetectScreen(), null);
                host.Screens.AddScreen(menu, ExtendedPlayerIndex.FifthController);
            });
            host.Frames(30);
            return menu;
        }

        void OpenOptions()
        {
            StartAtMainMenu();
            host.Press(Keys.Down);
            host.Press(Keys.Down);
            host.Press(Keys.Enter);
            host.Frames(30);
        }

        /// <summary>
        /// The volume the title music plays at now.
        /// </summary>
        static float MusicVolume()
        {
            FieldInfo track = typeof(XIXPlayer).GetField("musicTrack", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((OggSong)track.GetValue(Global.musicPlayer)).Volume;
        }

        /// <summary>
        /// True once the game has been told to close; clears the request so the run goes on.
        /// </summary>
        bool ExitRequested()
        {
            FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            bool requested = (bool)shouldExit.GetValue(host.Game);
            shouldExit.SetValue(host.Game, false);
            return requested;
        }

        #endregion
    }
}
