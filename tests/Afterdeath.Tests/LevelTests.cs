using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using FuncWorks.XNA.XTiled;
using Krypton;
using Nuclex.Input;
using Xunit;
using static Afterdeath.Tests.GameHost;

namespace Afterdeath.Tests
{
    [Collection("game")]
    public class LevelTests
    {
        readonly GameHost host;

        public LevelTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void ShippedLevelLoadsIntoGameplayWithTheLayersAndObjectsOfItsTmx()
        {
            GameplayScreen screen = Play(0, 2);
            Map map = Field<Map>(screen, "map");

            string folder = Path.Combine(SourceFolder(), "Content", "Levels", "0");
            XElement tmx = XDocument.Load(Path.Combine(folder, "2.tmx")).Root;
            XElement tileset = tmx.Element("tileset");
            XElement tsx = XDocument.Load(Path.Combine(folder, (string)tileset.Attribute("source"))).Root;
            int firstGid = (int)tileset.Attribute("firstgid");
            Assert.Equal(new[] { (int)tmx.Attribute("width"), (int)tmx.Attribute("height"), (int)tmx.Attribute("tilewidth"), (int)tmx.Attribute("tileheight") },
                         new[] { map.Width, map.Height, map.TileWidth, map.TileHeight });

            // Every cell names its tileset tile, whose properties are those of the .tsx.
            List<XElement> layers = tmx.Elements("layer").ToList();
            Assert.Equal(layers.Select(l => (string)l.Attribute("name")), map.TileLayers.Select(l => l.Name));
            for (int i = 0; i < layers.Count; i++)
            {
                int[] gids = layers[i].Element("data").Value.Split(',').Select(s => int.Parse(s.Trim())).ToArray();
                for (int cell = 0; cell < gids.Length; cell++)
                {
                    TileData tile = map.TileLayers[i].Tiles[cell % map.Width][cell / map.Width];
                    Assert.Equal(gids[cell] == 0 ? (int?)null : gids[cell] - firstGid, tile == null ? (int?)null : tile.SourceID);
                }
            }
            foreach (XElement tile in tsx.Elements("tile"))
                AssertProperties(tile, map.SourceTiles[(int)tile.Attribute("id")].Properties);

            // Objects keep name, bounds, properties and polyline points in map pixels.
            List<XElement> groups = tmx.Elements("objectgroup").ToList();
            Assert.Equal(groups.Select(g => (string)g.Attribute("name")), map.ObjectLayers.Select(l => l.Name));
            Assert.Contains(groups, g => g.Descendants("polyline").Any());
            for (int i = 0; i < groups.Count; i++)
            {
                List<XElement> objects = groups[i].Elements("object").ToList();
                Assert.Equal(objects.Count, map.ObjectLayers[i].MapObjects.Length);
                for (int j = 0; j < objects.Count; j++)
                {
                    XElement o = objects[j];
                    MapObject mapObject = map.ObjectLayers[i].MapObjects[j];
                    Assert.Equal((string)o.Attribute("name"), mapObject.Name);
                    Assert.Equal(new Rectangle((int)o.Attribute("x"), (int)o.Attribute("y"), (int?)o.Attribute("width") ?? 0, (int?)o.Attribute("height") ?? 0), mapObject.Bounds);
                    AssertProperties(o, mapObject.Properties);
                    XElement polyline = o.Element("polyline");
                    Assert.Equal(polyline == null, mapObject.Polyline == null);
                    if (polyline != null)
                        Assert.Equal(((string)polyline.Attribute("points")).Split(' ').Select(p => p.Split(',')).Select(p => new Vector2((int)o.Attribute("x") + float.Parse(p[0], CultureInfo.InvariantCulture), (int)o.Attribute("y") + float.Parse(p[1], CultureInfo.InvariantCulture))),
                                     mapObject.Polyline.Points);
                }
            }
        }

        [Fact]
        public async Task LoopOggPlaysATrackSwitchesToAnotherAndStopEnds()
        {
            Global.setMusicVolume(1f);
            XIXPlayer player = new XIXPlayer();
            DynamicSoundEffectInstance title = null, level = null;
            Task run = Task.Run(() =>
            {
                player.LoopOgg(Path.Combine(AppContext.BaseDirectory, "Content", "Music", "Title_Stage_Alpha.ogg"));
                title = Sound(player);
                Assert.Equal(SoundState.Playing, title.State);

                player.LoopOgg(Music(0, 1));
                level = Sound(player);
                Assert.True(title.IsDisposed);
                Assert.Equal(SoundState.Playing, level.State);

                player.Stop();
            });
            await run.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(SoundState.Stopped, level.State);
            player.Dispose(true);
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(0, 2)]
        [InlineData(0, 3)]
        [InlineData(1, 1)]
        [InlineData(2, 1)]
        [InlineData(3, 1)]
        public void ShippedLevelRunsWithEveryObjectItHolds(int world, int level)
        {
            GameplayScreen screen = Play(world, level);

            if (world == 0 && level == 1)
                SkipIntro(screen);
            host.Frames(120);
            host.Hold(Keys.J, Keys.H, Keys.L);
            host.Frames(10);
            host.Release(Keys.J, Keys.H, Keys.L);
            host.Frames(10);
            Assert.Same(screen, host.Top);
            Assert.Equal(Music(world, level), Field<string>(Global.musicPlayer, "filename"));
            Assert.Equal(SoundState.Playing, Sound(Global.musicPlayer).State);
        }

        /// <summary>
        /// Each shipped level finished as Death with the keyboard pad, from the spawn past the
        /// level's hazards to the exit. A route is a list of keys:frames steps; its keys are pad
        /// letters (S F left and right, A jump, O run, E D up and down) or - for none.
        /// </summary>
        [Theory]
        [InlineData(0, 1, "-:180 F:16 FA:40 F:8 FA:40 FO:140")]
        [InlineData(0, 2, "F:75 -:40 F:20 FA:30 F:52 -:60 FA:20 F:74 -:140 F:300")]
        [InlineData(0, 3, "-:30 F:20 FA:32 F:1 FA:36 F:1 FA:34 F:2 FA:28 -:90 F:4 FA:30 -:112 F:12 -:318 FA:16 F:40")]
        [InlineData(1, 1, "F:100 FA:25 F:10 FOA:40 F:20 -:10 A:15 FA:10 -:15 F:12 -:15 A:15 FA:20 -:460 F:20 -:405 FO:5 FOA:40 FO:30")]
        [InlineData(2, 1, "F:90 FA:30 FO:28 FOA:25 F:500")]
        [InlineData(3, 1, "-:20 F:6 FA:33 F:1 FA:30 F:1 -:298 F:2 FA:32 F:1 FA:30 -:150 FO:6 FOA:30 F:200")]
        public void ShippedLevelCanBeFinishedAsDeathAlongItsRoute(int world, int level, string route)
        {
            GameplayScreen screen = Play(world, level);
            if (world == 0 && level == 1)
                SkipIntro(screen);
            foreach (string[] step in route.Split(' ').Select(s => s.Split(':')))
            {
                Keys[] keys = step[0].Where(c => c != '-').Select(c => (Keys)Enum.Parse(typeof(Keys), c.ToString())).ToArray();
                host.Hold(keys);
                host.Frames(int.Parse(step[1]), false);
                host.Release(keys);
            }
            host.Frames(1);
            Assert.IsType<LevelCompleteScreen>(host.Top);
            Assert.Equal(0, Field<Death>(screen, "death").DeathCount);
        }

        /// <summary>
        /// In level 0/1 Death starts in the water, whose front pass is drawn over him: he shows
        /// through it, so the frame at his middle changes when he is not drawn.
        /// </summary>
        [Fact]
        public void DeathCanBeSeenThroughTheWaterAtTheSpawnOfLevelOne()
        {
            GameplayScreen screen = Play(0, 1);
            SkipIntro(screen);
            host.Frames(90, false);
            Death death = Field<Death>(screen, "death");
            Assert.Equal(Field<Vector2>(screen, "spawn").X, death.Position.X, 1);
            OscillatingObject water = Field<List<OscillatingObject>>(screen, "oscillatingObjects")[0];
            int wave = Field<int>(water, "oscCount");
            Color[] seen = new Color[2];
            for (int i = 0; i < 2; i++)
            {
                host.Invoke(() =>
                {
                    // The second frame draws no character and the water's same wave.
                    typeof(OscillatingObject).GetField("oscCount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(water, wave);
                    if (i == 1)
                        typeof(GameplayScreen).GetField("activeCharacter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, Characters.SinisterSquirrel);
                    Point middle = Vector2.Transform(death.Position, Field<Camera2D>(screen, "camera").getTransform(host.Screens)).ToPoint();
                    host.Game.GraphicsDevice.Clear(Color.Black);
                    host.Screens.Draw(new GameTime());
                    Color[] pixel = new Color[1];
                    host.Game.GraphicsDevice.GetBackBufferData(new Rectangle(middle.X, middle.Y, 1, 1), pixel, 0, 1);
                    seen[i] = pixel[0];
                });
            }
            Assert.NotEqual(seen[1], seen[0]);
        }

        /// <summary>
        /// A character chosen again after another is the one built for it before, whichever was
        /// built last.
        /// </summary>
        [Fact]
        public void ACharacterChosenAgainIsTheOneBuiltBefore()
        {
            GameplayScreen screen = Play(0, 2);
            host.Frames(5);
            Death death = Field<Death>(screen, "death");
            host.Invoke(() => screen.selectCharacter((int)Characters.AllSeeingEye));
            object eye = Field<object>(screen, "eye");
            host.Invoke(() => screen.selectCharacter((int)Characters.Death));
            host.Invoke(() => screen.selectCharacter((int)Characters.AllSeeingEye));
            Assert.Same(death, Field<Death>(screen, "death"));
            Assert.Same(eye, Field<object>(screen, "eye"));
        }

        /// <summary>
        /// A spikes object casts no shadow: the hulls of the moving objects after it in the map
        /// still follow their own bodies.
        /// </summary>
        [Fact]
        public void MovingObjectsAfterASpikesObjectKeepTheirOwnShadows()
        {
            GameplayScreen screen = Play(2, 1, map =>
            {
                ObjectLayer layer = map.ObjectLayers.Single(l => l.Name == "MovingObject");
                MapObject spikes = new MapObject();
                Set(spikes, "Name", "spikes1");
                Set(spikes, "Bounds", new Rectangle(640, 352, 32, 32));
                Set(spikes, "Properties", new Dictionary<string, Property> { { "texture", new Property { Value = "spikes" } } });
                Set(layer, "MapObjects", new[] { spikes }.Concat(layer.MapObjects).ToArray());
            });
            host.Frames(30, false);
            List<MovingObject> objects = Field<List<MovingObject>>(screen, "movingObjects");
            List<ShadowHull> shadows = Field<List<ShadowHull>>(screen, "movingObjectShadows");
            Assert.Equal(ConvertUnits.ToDisplayUnits(objects.Last().loopbody.Position), shadows.Last().Position);
        }

        /// <summary>
        /// The Traveler's wall slide pushes him off the wall the harder the longer it lasts. One
        /// that starts as he runs off a ledge onto a wall starts from nothing, not from where an
        /// earlier slide, ended by landing, left off.
        /// </summary>
        [Fact]
        public void TheTravelerRunningOntoAWallStartsAFreshSlide()
        {
            GameplayScreen screen = Play(0, 2);
            host.Frames(5);
            host.Invoke(() => screen.selectCharacter((int)Characters.TheTraveler));
            TheTraveler traveler = Field<TheTraveler>(screen, "traveler");

            // Running left off a height, he falls onto the level's left wall, slides and lands.
            host.Hold(Keys.S, Keys.O);
            host.Invoke(() => traveler.Position = new Vector2(400, 340));
            host.Frames(40, false);
            host.Invoke(() => traveler.Position = new Vector2(150, 60));
            host.Frames(90, false);
            Assert.True(traveler.OnGround);

            // Off a ledge for longer than a step takes, running against the wall.
            host.Invoke(() =>
            {
                traveler.Position = new Vector2(44, 150);
                traveler.CharActivity = Activity.Run;
                traveler.SepTime = 0.3f;
            });
            host.Frames(1, false);
            host.Release(Keys.S, Keys.O);
            Assert.Equal(Activity.Slide, traveler.CharActivity);
            Assert.Equal(0f, Field<float>(traveler, "slideTime"));
        }

        #region Helpers

        /// <summary>
        /// Starts as the program does, with a fresh progress and the main menu's title music, and
        /// puts the level on as level select does, played with the keyboard pad.
        /// </summary>
        GameplayScreen Play(int world, int level, Action<Map> edit = null)
        {
            host.FreshSaves();
            host.Show();
            LevelSelectMenuScreen map = new LevelSelectMenuScreen(world, level - 1);
            GameplayScreen screen = null;
            host.Invoke(() =>
            {
                Global.musicPlayer.Dispose(true);
                Global.musicPlayer = new XIXPlayer();
                MainMenuScreen menu = new MainMenuScreen();
                host.Screens.AddScreen(menu, ExtendedPlayerIndex.FifthController);
                host.Screens.RemoveScreen(menu);
                host.Screens.AddScreen(map, null);
                host.Screens.RemoveScreen(map);
                screen = new GameplayScreen(world, level - 1, "", @"Levels\" + world + @"\" + level, Global.worldColors[world], new Vector2(0f, 64f), host.Screens.krypton, Field<List<int>[]>(map, "pointerList"), Music(world, level), 0);
                if (edit != null)
                    typeof(GameplayScreen).GetField("content", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, new EditedMapContent(host.Game.Services, edit));
                host.Screens.AddScreen(screen, ExtendedPlayerIndex.FifthController);
            });
            return screen;
        }

        /// <summary>
        /// Level 0/1 opens with a 13 s intro, during which its objects stand still: its last
        /// second plays, and its end, which Draw takes, hands the level over to play.
        /// </summary>
        void SkipIntro(GameplayScreen screen)
        {
            typeof(GameplayScreen).GetField("levelTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, 12f);
            host.Frames(61);
        }

        /// <summary>Loads the game's content, handing each map to the edit as it is read.</summary>
        class EditedMapContent : ContentManager
        {
            readonly Action<Map> edit;

            public EditedMapContent(IServiceProvider services, Action<Map> edit) : base(services, "Content")
            {
                this.edit = edit;
            }

            public override T Load<T>(string assetName)
            {
                T asset = base.Load<T>(assetName);
                if (asset is Map)
                    edit(asset as Map);
                return asset;
            }
        }

        /// <summary>Sets a property of a map's object, whose setters only the map reader can reach.</summary>
        static void Set(object owner, string property, object value)
        {
            owner.GetType().GetProperty(property).SetValue(owner, value);
        }

        static void AssertProperties(XElement owner, Dictionary<string, Property> properties)
        {
            IEnumerable<XElement> list = owner.Elements("properties").Elements("property");
            Assert.Equal(list.ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value")),
                         properties.ToDictionary(p => p.Key, p => p.Value.Value));
            foreach (XElement p in list)
            {
                Property property = properties[(string)p.Attribute("name")];
                switch ((string)p.Attribute("type"))
                {
                    case "float": Assert.Equal((float)p.Attribute("value"), property.AsSingle); break;
                    case "int": Assert.Equal((int)p.Attribute("value"), property.AsInt32); break;
                    case "bool": Assert.Equal((bool)p.Attribute("value"), property.AsBoolean); break;
                }
            }
        }

        /// <summary>A world's shipped track of the given music number, in the test output folder.</summary>
        static string Music(int world, int number)
        {
            return Path.Combine(AppContext.BaseDirectory, "Content", "Music", world.ToString(), number + ".ogg");
        }

        /// <summary>The sound of the track the player holds.</summary>
        static DynamicSoundEffectInstance Sound(XIXPlayer player)
        {
            return Field<DynamicSoundEffectInstance>(Field<object>(player, "musicTrack"), "instance");
        }

        /// <summary>The checkout the tests were built from, holding the .tmx files.</summary>
        static string SourceFolder()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Afterdeath.csproj")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return folder;
        }

        #endregion
    }
}
