/*
 * Drives one level of the running game through GameHost: each test starts it afresh with
 * StartLevel, which wipes the saves and puts a new GameplayScreen on the screen stack. Place moves
 * a character by setting its Position through reflection and stepping two frames. Results are read
 * from private fields with Field, from the screen on top of the stack, and from the progress file
 * as XmlSerializer reads it back. Menus are driven with key presses, each held for one frame and
 * released for another. All tests share the one game of the "game" collection, and each begins
 * with StartLevel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using Krypton.Lights;
using Nuclex.Input;
using Xunit;
using static Afterdeath.Tests.GameHost;

namespace Afterdeath.Tests
{
    /// <summary>
    /// Plays "Memories Lost", the second level of the first world (spawn, soul 1, a springboard,
    /// death tiles and the exit), built as the map screen builds it. The character is moved by
    /// placing its body where the game's own collisions pick it up.
    /// </summary>
    [Collection("game")]
    public class GameplayTests
    {
        /// <summary>
        /// A level point in pixels where a character is parked to get it off the spawn or, in the
        /// springboard test, off the board.
        /// </summary>
        static readonly Vector2 AwayFromSpawn = new Vector2(400, 300);

        readonly GameHost host;

        public GameplayTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void ReachingTheExitCompletesTheLevelAndStayHereRunsItAgainAgainstTheBest()
        {
            GameplayScreen level = StartLevel();
            Death death = Field<Death>(level, "death");
            host.Frames(30);

            Place(death, ExitOf(level));
            LevelCompleteScreen first = Assert.IsType<LevelCompleteScreen>(host.Top);
            float firstTime = Field<float>(first, "levelTimer");
            LevelProgress saved = SavedProgress().WorldDatas[0].LevelDatas[1];
            Assert.True(saved.completed);
            // Times agree to three decimal places, the precision argument Assert.Equal takes for
            // doubles.
            Assert.Equal(firstTime, saved.highScores[(int)Characters.Death].time, 3);
            Assert.Equal(0, saved.highScores[(int)Characters.Death].deaths);

            // Stay Here: the same level again from the spawn; a slower run keeps the best.
            host.Press(Keys.Y);
            // Fifteen frames let the complete screen go and the level start again before the
            // checks; X is compared to one decimal place.
            host.Frames(15);
            Assert.Same(level, host.Top);
            Assert.Equal(Field<Vector2>(level, "spawn").X, death.Position.X, 1);
            host.Frames(30);
            Place(death, ExitOf(level));
            LevelCompleteScreen second = Assert.IsType<LevelCompleteScreen>(host.Top);
            // The second run waits 15 frames and then 30 before reaching the exit, against 30 for
            // the first, so its timer comes out larger, while the saved best keeps the first time.
            Assert.True(Field<float>(second, "levelTimer") > firstTime);
            Assert.Equal(firstTime, SavedProgress().WorldDatas[0].LevelDatas[1].highScores[0].time, 3);
        }

        [Fact]
        public void ContinueOpensTheNextLevelAndMapGoesBackToTheMap()
        {
            GameplayScreen level = StartLevel();
            host.Frames(5);
            Place(Field<Death>(level, "death"), ExitOf(level));

            // A is Continue on the complete screen; WaitFor then polls until a GameplayScreen
            // other than the finished one is on top, and its map asset is the next file of the
            // world.
            host.Press(Keys.A);
            GameplayScreen next = WaitFor<GameplayScreen>(s => s != level);
            Assert.Equal(@"Levels\0\3", Field<string>(next, "level"));
            host.Frames(5);
            Place(Field<Death>(next, "death"), ExitOf(next));
            Assert.IsType<LevelCompleteScreen>(host.Top);

            // B is Map: the level's screens give way to the level select, over the menus kept
            // beneath it, listed from the bottom since Top is the last screen.
            host.Press(Keys.B);
            WaitFor<LevelSelectMenuScreen>(s => true);
            Assert.Equal(new[] { "BackgroundScreen", "ControllerDetectScreen", "MainMenuScreen", "LevelSelectMenuScreen" },
                         host.Screens.GetScreens().Select(s => s.GetType().Name));
        }

        /// <summary>
        /// Each protagonist the pause menu offers besides Death starts at the spawn (the eye
        /// 100 pixels above it), finishes the level and gets a best time of its own.
        /// </summary>
        [Fact]
        public void AProtagonistChosenInThePauseMenuStartsAtTheSpawnAndCanFinish()
        {
            GameplayScreen level = StartLevel();
            Vector2 spawn = Field<Vector2>(level, "spawn");
            object previous = Field<Death>(level, "death");
            host.Frames(5);
            // Each tuple holds the character, the number of Right presses that reach it on the
            // character select, the GameplayScreen field holding it, and its expected vertical
            // offset from the spawn in pixels (negative is up, so -100 puts the eye 100 pixels
            // above).
            var choices = new[]
            {
                Tuple.Create(Characters.AllSeeingEye, 1, "eye", -100),
                Tuple.Create(Characters.UndeadIcarus, 2, "icarus", 0),
                Tuple.Create(Characters.TheTraveler, 5, "traveler", 0),
                Tuple.Create(Characters.CaptainBuzzkill, 6, "buzzkill", 0),
            };
            // Escape opens the pause menu, and Down then Enter pick its second entry, which must
            // bring up the CharacterSelectScreen; the Right presses move along the characters and
            // Enter confirms.
            Action<int> choose = rights =>
            {
                host.Press(Keys.Escape);
                host.Press(Keys.Down);
                host.Press(Keys.Enter);
                Assert.IsType<CharacterSelectScreen>(host.Top);
                for (int i = 0; i < rights; i++)
                    host.Press(Keys.Right);
                host.Press(Keys.Enter);
            };
            foreach (var choice in choices)
            {
                // The previous character is moved off the spawn first, so finding the new one
                // there shows it was put at the spawn rather than left where the previous one
                // stood.
                Place(previous, AwayFromSpawn);
                choose(choice.Item2);

                Assert.Equal(choice.Item1, Field<Characters>(level, "activeCharacter"));
                object chosen = Field<object>(level, choice.Item3);
                // Position is read through reflection on each call, so it gives the live value
                // after frames have passed.
                Func<Vector2> position = () => (Vector2)chosen.GetType().GetProperty("Position").GetValue(chosen);
                // A 4-pixel margin leaves room for movement over the frames the presses stepped.
                Assert.InRange(Vector2.Distance(position(), spawn + new Vector2(0, choice.Item4)), 0, 4);
                host.Frames(15);
                Assert.Same(level, host.Top);
                if (choice.Item1 == Characters.AllSeeingEye)
                {
                    // The Sinister Squirrel builds no character: the eye plays on, and y restarts it.
                    Place(chosen, AwayFromSpawn);
                    choose(3);
                    Assert.Equal(Characters.AllSeeingEye, Field<Characters>(level, "activeCharacter"));
                    // The eye was parked away from the spawn, so finding it back there after Y and
                    // 40 frames shows the restart moved it.
                    host.Press(Keys.Y);
                    host.Frames(40);
                    Assert.InRange(Vector2.Distance(position(), spawn + new Vector2(0, choice.Item4)), 0, 4);
                    host.Frames(20);
                }

                Place(chosen, ExitOf(level));
                LevelCompleteScreen done = Assert.IsType<LevelCompleteScreen>(host.Top);
                // The complete screen records the character as its int value, the same index the
                // saved highScores array uses.
                Assert.Equal((int)choice.Item1, Field<int>(done, "character"));
                Assert.Equal(Field<float>(done, "levelTimer"),
                             SavedProgress().WorldDatas[0].LevelDatas[1].highScores[(int)choice.Item1].time, 3);
                // Stay Here again, so the next choice starts on the same level with this character
                // as the previous one.
                host.Press(Keys.Y);
                host.Frames(15);
                previous = chosen;
            }
            // Death never reached the exit in this test and the saves were made fresh, so its slot
            // still holds 999.
            Assert.Equal(999f, SavedProgress().WorldDatas[0].LevelDatas[1].highScores[(int)Characters.Death].time);
        }

        [Fact]
        public void ATouchedSoulIsCollectedShownOnLevelCompleteAndSaved()
        {
            GameplayScreen level = StartLevel();
            SoulObject soul = Field<SoulObject>(level, "soulObject");
            host.Frames(5);
            Assert.False(Global.playerProgress.SoulCollection.soul[1].collected);

            // The progress file is read only after the exit, so the test does not depend on when
            // the soul alone gets written.
            Place(Field<Death>(level, "death"), BodyCentre(soul, "soulObject"));
            // Collected() reads 1 for a taken soul; the restart test shows it reads -1 once the
            // soul is back.
            Assert.Equal(1, soul.Collected());
            Assert.False(Field<Light2D>(soul, "soulLight").IsOn);
            Assert.True(Global.playerProgress.SoulCollection.soul[1].collected);

            Place(Field<Death>(level, "death"), ExitOf(level));
            LevelCompleteScreen done = Assert.IsType<LevelCompleteScreen>(host.Top);
            Assert.Equal(1, Field<int>(done, "soulNumber"));
            Assert.True(SavedProgress().SoulCollection.soul[1].collected);
        }

        [Fact]
        public void YRestartCountsADeathRespawnsAndPutsTheSoulBack()
        {
            GameplayScreen level = StartLevel();
            Death death = Field<Death>(level, "death");
            SoulObject soul = Field<SoulObject>(level, "soulObject");
            Vector2 spawn = Field<Vector2>(level, "spawn");
            host.Frames(30);
            // The soul is taken first so the restart has something to undo.
            Place(death, BodyCentre(soul, "soulObject"));
            Assert.Equal(1, soul.Collected());

            // Y restarts the level; 40 frames give the respawn time before the checks, and the
            // restart counts as Death's first death.
            host.Press(Keys.Y);
            host.Frames(40);
            Assert.Equal(1, death.DeathCount);
            Assert.Equal(spawn.X, death.Position.X, 1);
            Assert.Equal(-1, soul.Collected());
            Assert.False(Global.playerProgress.SoulCollection.soul[1].collected);
            Assert.True(Field<Light2D>(soul, "soulLight").IsOn);
        }

        [Fact]
        public void APressedSpringboardSwingsBackToRest()
        {
            GameplayScreen level = StartLevel();
            Death death = Field<Death>(level, "death");
            PhysicsObject board = Field<PhysicsObject>(Field<List<SpringBoard>>(level, "springboards").Single(), "board");
            // 180 frames, three seconds at 60 a second, are stepped without drawing so they run
            // faster, and let the board settle before its rest angle is taken.
            host.Frames(180, false);
            float rest = board.body.Rotation;

            // Death drops onto the board and presses it down.
            Place(death, BodyCentre(board, "body") + new Vector2(20, -70));
            host.Frames(20);
            Assert.True(Math.Abs(board.body.Rotation - rest) > 0.5f, "the board did not give under Death");

            // With Death taken off, nothing holds the board, which must then come back within 0.05
            // radians of its rest angle.
            Place(death, AwayFromSpawn);
            host.Frames(180, false);
            Assert.InRange(board.body.Rotation, rest - 0.05f, rest + 0.05f);
        }

        #region Helpers

        /// <summary>
        /// Fresh saves and progress (as the main menu makes them), the map at the second level of
        /// the first world, then the level as the map builds it, for the keyboard pad.
        /// </summary>
        GameplayScreen StartLevel()
        {
            // Wipes the save folder and picks a device; then, on the game thread, control
            // remapping is turned off and a MainMenuScreen is built only for what its constructor
            // sets up, and the instance itself is dropped.
            host.FreshSaves();
            host.Invoke(() =>
            {
                Global.remapControls = false;
                new MainMenuScreen();
            });
            // World index 0 and level index 1, matching LevelDatas[1] and the map asset Levels\0\2
            // passed below.
            LevelSelectMenuScreen map = new LevelSelectMenuScreen(0, 1);
            host.Show(map);
            LevelData data = LevelSelectMenuScreen.worlds.WorldDatas[0].LevelDatas[1];
            // The music path uses the first entry of the level's music list, under the Content
            // folder next to the game's assembly, with an .ogg extension.
            string music = Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location), "Content", "Music", "0", data.music[0] + ".ogg");
            // The level gets the map screen's pointerList and the screen manager's krypton.
            GameplayScreen level = new GameplayScreen(0, 1, data.name, @"Levels\0\2", Global.worldColors[0], new Vector2(0f, 64f),
                                                      host.Screens.krypton, Field<List<int>[]>(map, "pointerList"), music, 0);
            host.Invoke(() =>
            {
                host.Screens.RemoveScreen(map);
                // The map screen is taken off before the level goes on, and FifthController is the
                // index the keyboard plays as.
                host.Screens.AddScreen(level, ExtendedPlayerIndex.FifthController);
            });
            // One frame, so the level has been updated once before a test reads its fields.
            host.Frames(1);
            return level;
        }

        /// <summary>Steps frames until a screen of the type is on top.</summary>
        T WaitFor<T>(Func<T, bool> which) where T : GameScreen
        {
            // Up to 60 checks five frames apart, which is 300 frames or five seconds of game time,
            // before giving up with the screens listed.
            for (int i = 0; i < 60; i++)
            {
                if (host.Top is T && which((T)host.Top))
                    return (T)host.Top;
                host.Frames(5);
            }
            throw new Exception(typeof(T).Name + " never came; screens: " +
                                string.Join(", ", host.Screens.GetScreens().Select(s => s.GetType().Name)));
        }

        /// <summary>Puts a character's body at a point of the level (pixels) and steps two frames.</summary>
        void Place(object character, Vector2 position)
        {
            // Position is set through reflection because the characters are of different types,
            // and the change runs on the game thread.
            host.Invoke(() => character.GetType().GetProperty("Position").SetValue(character, position));
            // Two frames let the game's own collision handling act on the new position before a
            // test looks.
            host.Frames(2);
        }

        /// <summary>The centre of the level's exit, in pixels.</summary>
        static Vector2 ExitOf(GameplayScreen level)
        {
            // The ExitObject keeps its body in a field of its own that is also named exitObject.
            return BodyCentre(Field<ExitObject>(level, "exitObject"), "exitObject");
        }

        /// <summary>The position of a body held in a field, in pixels.</summary>
        static Vector2 BodyCentre(object owner, string field)
        {
            // Farseer bodies are in simulation units; ConvertUnits turns the position into pixels,
            // the units Place and the level use.
            return ConvertUnits.ToDisplayUnits(Field<Body>(owner, field).Position);
        }

        /// <summary>The progress file as the game wrote it.</summary>
        static Progress SavedProgress()
        {
            // Reads the file from disk under the host's save root, so it shows what was written
            // rather than Global.playerProgress; a missing file throws from File.OpenRead.
            string path = Path.Combine(GameHost.SaveRoot, Global.containerName, Global.fileName_progress);
            using (FileStream stream = File.OpenRead(path))
                return (Progress)new XmlSerializer(typeof(Progress)).Deserialize(stream);
        }

        #endregion
    }
}
