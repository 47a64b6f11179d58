using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FuncWorks.XNA.XTiled;
using Krypton;
using Nuclex.Input;
using Xunit;
using static Afterdeath.Tests.GameHost;

namespace Afterdeath.Tests
{
    /// <summary>
    /// The physics of shipped levels as GameplayScreen builds them, stepped through the
    /// FarseerPhysics stand-in: characters landing and dying, moving objects and projectiles.
    /// </summary>
    [Collection("game")]
    public class PhysicsTests
    {
        readonly GameHost host;

        public PhysicsTests(GameHost host)
        {
            this.host = host;
        }

        #region Jobs

        [Fact]
        public void DeathDroppedOverGroundLandsAndStands()
        {
            Death death = Field<Death>(Play(2, 0), "death");

            // Dropped 237 px above the upper floor (top at y = 384); standing, the wheel's bottom
            // is 47 px below the body's centre.
            host.Invoke(() => death.Position = new Vector2(112, 100));
            host.Frames(40);
            Vector2 landed = Read(() => death.Position);
            host.Frames(20);

            Assert.True(Read(() => death.OnGround));
            Assert.Equal(112f, landed.X);
            Assert.Equal(337f, landed.Y, 0.5f);
            Assert.Equal(landed.Y, Read(() => death.Position).Y, 0.1f);
        }

        [Fact]
        public void UpdraftLiftsDeathAtItsEdgeWhileAStoneSitsInItsMiddle()
        {
            GameplayScreen screen = Play(0, 1);
            Death death = Field<Death>(screen, "death");

            // The updraft rises from the step at x 896-928, y = 384. A 50 kg stone, too heavy to
            // lift, sits in its middle; Death stands with his wheel across its left edge.
            host.Invoke(() => BodyFactory.CreateRectangle(Field<World>(screen, "world"), 0.5f, 0.5f, 200f,
                ConvertUnits.ToSimUnits(new Vector2(912, 376)), "stone").BodyType = BodyType.Dynamic);
            host.Invoke(() => death.Position = new Vector2(892, 337));
            host.Frames(30);

            Assert.True(Read(() => death.Position.Y) < 300f);
        }

        [Fact]
        public void HazardSpringBoardAndStaticAnimationAreDrawnOverTheirPlaces()
        {
            SpringBoard springBoard = Field<List<SpringBoard>>(Play(0, 1), "springboards")[0];
            Body board = Field<PhysicsObject>(springBoard, "board").body;
            float length = Field<float>(springBoard, "length");
            Texture2D white = null;
            DropHazard hazard = null;
            host.Invoke(() =>
            {
                white = new Texture2D(host.Game.GraphicsDevice, 32, 32);
                white.SetData(Enumerable.Repeat(Color.White, 32 * 32).ToArray());
                hazard = new DropHazard(new World(Vector2.Zero), new Vector2(640, 360), new Vector2(1280, 720), white);
                hazard.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(3)));
                board.Rotation = 0.3f;
            });

            // The hazard's 32 px ball is drawn around its body at (640, 360).
            Assert.All(Drawn(Matrix.Identity, hazard.Draw, new Rectangle(625, 345, 30, 30)), c => Assert.Equal(Color.White, c));

            // The board, turned as the spring flexes, is drawn along its body from end to end.
            Vector2 centre = ConvertUnits.ToDisplayUnits(Read(() => board.Position));
            Vector2 along = new Vector2((float)Math.Cos(0.3), (float)Math.Sin(0.3)) * (length / 2 - 2);
            Matrix view = Matrix.CreateTranslation(640 - centre.X, 360 - centre.Y, 0);
            foreach (Vector2 point in new[] { Vector2.Zero, along, -along })
                Assert.NotEqual(Color.Black, Drawn(view, springBoard.Draw, new Rectangle(640 + (int)point.X, 360 + (int)point.Y, 1, 1))[0]);

            // A static animation of none of the animated kinds draws its own tile over its region.
            StaticAnimation stone = new StaticAnimation(null, new Rectangle(0, 0, 64, 64), "stone", white,
                new Dictionary<string, Rectangle> { { "stone", new Rectangle(0, 0, 32, 32) } }, SpriteEffects.None, new Random(1));
            Assert.Equal(Color.White, Drawn(Matrix.Identity, stone.Draw, new Rectangle(10, 10, 1, 1))[0]);
        }

        [Fact]
        public void DeathTouchingADeathTileDiesInTheHandlerAndComesBackAtTheSpawn()
        {
            GameplayScreen screen = Play(2, 0);
            Death death = Field<Death>(screen, "death");
            Vector2 spawn = Field<Vector2>(screen, "spawn");

            // Over the death tiles in the pit after the spawn (x 480-576, top at y = 416).
            host.Invoke(() => death.Position = new Vector2(528, 344));
            Assert.True(StepUntil(() => death.CharActivity == Activity.Death, 30));
            Assert.False(Read(() => death.Enabled));

            Assert.True(StepUntil(() => death.Enabled, 60));
            Assert.Equal(1, Read(() => death.DeathCount));
            Assert.Equal(spawn, Read(() => death.Position));
        }

        [Fact]
        public void MovingObjectTravelsItsPathToTheFarApexAndBack()
        {
            GameplayScreen screen = Play(2, 0);
            MovingObject shadow = Field<List<MovingObject>>(screen, "movingObjects").Single(m => m.Name == "shadow1");
            Func<Vector2> at = () => ConvertUnits.ToDisplayUnits(shadow.loopbody.Position);

            // Its path runs from its centre (896, 416) to (1056, 416), along the trench, at 2 m/s
            // with 0.5 s at each apex.
            Assert.Equal(896f, Read(at).X, 0.5f);
            Assert.True(StepUntil(() => at().X > 1054f, 240));
            Assert.True(StepUntil(() => at().X < 898f, 240));
            Assert.Equal(416f, Read(at).Y, 0.5f);
        }

        [Fact]
        public void ArrowHittingTheGroundResets()
        {
            GameplayScreen screen = Play(1, 0);
            SpawnObject spawner = Field<List<SpawnObject>>(screen, "spawnObjects").Single();
            Projectile arrow = Field<List<Projectile>>(spawner, "projectileList")[0];

            // Shot right from (832, 272), it falls to the floor at y = 384.
            Assert.True(StepUntil(() => arrow.Enabled, 5));
            Assert.True(StepUntil(() => !arrow.Enabled, 60));
            Vector2 stopped = Read(() => ConvertUnits.ToDisplayUnits(arrow.Position));
            Assert.InRange(stopped.Y, 360f, 384f);

            host.Frames(30);
            Assert.Equal(stopped, Read(() => ConvertUnits.ToDisplayUnits(arrow.Position)));
            Assert.True(StepUntil(() => arrow.Enabled, 120));
        }

        /// <summary>
        /// A platform given only a back delay waits that long at both apices, as one given only
        /// an apex delay does.
        /// </summary>
        [Fact]
        public void MovingObjectWithOnlyABackDelayWaitsItAtTheForeApexToo()
        {
            GameplayScreen screen = Play(0, 2);
            MovingObject raft = null;
            host.Invoke(() => raft = new MovingObject(Field<World>(screen, "world"), new Rectangle(896, 400, 64, 32), "raft", "wooden_raft", Field<Vector2>(screen, "cameraBoundMin"), Field<Vector2>(screen, "cameraBoundMax"), Field<Dictionary<string, SoundEffect>>(screen, "soundEffectList"), Field<Texture2D>(screen, "sheetCommon"), Field<Texture2D>(screen, "sheetWorld"), Field<Dictionary<string, Rectangle>>(screen, "textureLookup"), Properties("backDelay", "0.8"), Field<Texture2D>(screen, "blank"), new Random()));

            Assert.Equal(0.8f, Field<float>(raft, "foreApexDelay"));
            Assert.Equal(0.8f, Field<float>(raft, "backApexDelay"));
        }

        /// <summary>
        /// A rotating-object spawner with no reflect property is built and sends out its stone.
        /// </summary>
        [Fact]
        public void RotatingObjectSpawnerWithoutReflectSpawns()
        {
            SpawnObject spawner = Spawner(Play(0, 2), "rotObject", "data", "stone", "spawnCount", "1");
            UpdateFor(spawner, 0.1f);

            Assert.True(Read(() => Field<List<RotationObject>>(spawner, "rotList").Single().Enabled));
        }

        /// <summary>
        /// A minotaur spawner whose interval is shorter than its initial delay spawns its first
        /// minotaur only once the delay is over.
        /// </summary>
        [Fact]
        public void MinotaurSpawnerWaitsItsInitialDelayBeforeItsInterval()
        {
            SpawnObject spawner = Spawner(Play(0, 2), "minotaur", "initialDelay", "1.0", "spawnInterval", "0.25", "spawnCount", "1");
            Minotaur minotaur = Field<List<Minotaur>>(spawner, "minotaurList").Single();
            host.Invoke(() => spawner.Reset());

            UpdateFor(spawner, 0.9f);
            Assert.False(Read(() => minotaur.Enabled));
            UpdateFor(spawner, 0.2f);
            Assert.True(Read(() => minotaur.Enabled));
        }

        /// <summary>
        /// A catapult not yet triggered lies at rotation zero, and its axis is drawn from that.
        /// </summary>
        [Fact]
        public void UntriggeredCatapultDrawsItsAxisUnrotated()
        {
            Pendulum catapult = Field<List<Pendulum>>(Play(1, 0), "pendulums").Last();
            host.Frames(2);

            Assert.Equal(0f, Read(() => Field<Body>(catapult, "axis").Rotation));
            Assert.Equal(1.0, Read(() => Field<double>(catapult, "cosRotation")));
        }

        #endregion

        #region Rules

        /// <summary>
        /// Dying in its collision handler, a minotaur moves its body out of the level and places its
        /// wheels from where the body now is: a position set while the world is locked reads back
        /// at once.
        /// </summary>
        [Fact]
        public void MinotaurDyingInItsHandlerKeepsItsWheelsOnItsBody()
        {
            Minotaur minotaur = Field<List<Minotaur>>(Play(0, 1), "minotaurs").Single();
            Body wheel = Field<Body>(minotaur, "wheel");
            Func<Vector2> offset = () => wheel.Position - minotaur.body.Position;
            Vector2 before = Read(offset);

            // Over the death tiles in the pit before the minotaur's floor (x 480-576, top at y = 416).
            host.Invoke(() => minotaur.Position = new Vector2(528, 344));
            Assert.True(StepUntil(() => !minotaur.Enabled, 30));

            Vector2 after = Read(offset);
            Assert.Equal(before.X, after.X, 0.05f);
            Assert.Equal(before.Y, after.Y, 0.05f);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Map object properties from name and value pairs, as the map loader gives them.
        /// </summary>
        static Dictionary<string, Property> Properties(params string[] namesAndValues)
        {
            Dictionary<string, Property> properties = new Dictionary<string, Property>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                properties.Add(namesAndValues[i], new Property { Value = namesAndValues[i + 1] });
            return properties;
        }

        /// <summary>
        /// A spawner built as the level builds those of its map, from the given properties.
        /// </summary>
        SpawnObject Spawner(GameplayScreen screen, string name, params string[] namesAndValues)
        {
            SpawnObject spawner = null;
            host.Invoke(() => spawner = new SpawnObject(Field<World>(screen, "world"), new Rectangle(656, 368, 32, 64), Field<Vector2>(screen, "cameraBoundMin"), Field<Vector2>(screen, "cameraBoundMax"), name, Field<Dictionary<string, SoundEffect>>(screen, "soundEffectList"), Field<Texture2D>(screen, "sheetCommon"), Field<Texture2D>(screen, "sheetWorld"), Field<Dictionary<string, Rectangle>>(screen, "textureLookup"), Properties(namesAndValues), Field<KryptonEngine>(screen, "krypton"), Field<Texture2D>(screen, "mLightTexture"), Field<Texture2D>(screen, "boulderTexture"), new Random()));
            return spawner;
        }

        /// <summary>
        /// Updates the spawner alone, in 1/60 s steps, for the given seconds.
        /// </summary>
        void UpdateFor(SpawnObject spawner, float seconds)
        {
            host.Invoke(() =>
            {
                for (int i = 0; i < Math.Round(seconds * 60); i++)
                    spawner.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60)));
            });
        }

        /// <summary>
        /// Starts a shipped level as the level select does, with progress as the main menu sets it
        /// up, played with the keyboard pad.
        /// </summary>
        GameplayScreen Play(int world, int level)
        {
            host.FreshSaves();
            GameplayScreen screen = null;
            host.Invoke(() =>
            {
                new MainMenuScreen();
                string music = Path.Combine(Path.GetDirectoryName(typeof(Global).Assembly.Location), "Content", "Music", world.ToString(), "1.ogg");
                screen = new GameplayScreen(world, level, "", @"Levels\" + world + @"\" + (level + 1), Global.worldColors[world], new Vector2(0f, 64f), host.Screens.krypton, null, music, 0);
            });
            host.Show(screen);
            host.Invoke(() => screen.ControllingPlayer = ExtendedPlayerIndex.FifthController);
            return screen;
        }

        /// <summary>
        /// Steps one frame at a time until the condition holds; false if it never did.
        /// </summary>
        bool StepUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                host.Frames(1);
                if (Read(condition))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The pixels of the area after the draw alone, on black, through the view.
        /// </summary>
        Color[] Drawn(Matrix view, Action<SpriteBatch> draw, Rectangle area)
        {
            Color[] pixels = new Color[area.Width * area.Height];
            host.Invoke(() =>
            {
                using (SpriteBatch spriteBatch = new SpriteBatch(host.Game.GraphicsDevice))
                {
                    host.Game.GraphicsDevice.Clear(Color.Black);
                    spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, view);
                    draw(spriteBatch);
                    spriteBatch.End();
                }
                host.Game.GraphicsDevice.GetBackBufferData(area, pixels, 0, pixels.Length);
            });
            return pixels;
        }

        T Read<T>(Func<T> read)
        {
            T value = default(T);
            host.Invoke(() => value = read());
            return value;
        }

        #endregion
    }
}
