/*
 * Builds one moving level object from a map region and its property dictionary: a Farseer body
 * sized and textured by its texture key, optional "death" strips welded to its sides, and a
 * prismatic joint that keeps it on one axis and drives it with a motor. Update runs a state
 * machine over that motor. It waits at each end (apex) for a delay, sends the body back and forth,
 * and eases it in near the ends. It turns the body into a sensor when it stalls, and can start
 * motion from a ray-cast trigger or from a collision that drops it. Draw reads per-key frames from
 * sourceTextureList, and Reset restores body, timers and state for a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using Krypton;
using Krypton.Lights;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics.DebugViews;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;

using FuncWorks.XNA.XTiled;

namespace Afterdeath
{
    /// <summary>
    /// Calls must come in order: construct, then one of the setApices overloads, then setTrigger if
    /// the object waits for a trigger. The prismatic joint is null until setApices runs, and
    /// Update, Reset, setTrigger and the Enabled setter all use it. Update and Draw run once per
    /// frame. Update advances animTime, but Draw resets it and advances animFrame, so sprite timing
    /// depends on both being called.
    /// </summary>
    public class MovingObject
    {
        /// <summary>
        /// Physics world that owns every body and joint made here; used again for adding the
        /// prismatic joint and for ray casts.
        /// </summary>
        private World world;

        /// <summary>
        /// Main body. Its Position is in simulation units, which Draw converts with
        /// ConvertUnits.ToDisplayUnits before drawing.
        /// </summary>
        public PhysicsObject loopbody;
        /// <summary>
        /// Thin "death" strips, created only when the matching hazard flag is set and then welded
        /// to loopbody so they travel with it; they stay null otherwise.
        /// </summary>
        private PhysicsObject topHazardBody;
        private PhysicsObject bottomHazardBody;
        private PhysicsObject leftHazardBody;
        private PhysicsObject rightHazardBody;
        /// <summary>
        /// Weld joints that tie each hazard strip to loopbody at the strip's position in loopbody's
        /// local frame, so the offset stays fixed while the main body moves.
        /// </summary>
        private WeldJoint topJoint;
        private WeldJoint bottomJoint;
        private WeldJoint leftJoint;
        private WeldJoint rightJoint;

        /// <summary>
        /// Collision sound for the rock keys and girderX. The instance is created only when the
        /// lookup found a sound, so every Play and Stop is guarded by a null check.
        /// </summary>
        private SoundEffect soundEffect;
        private SoundEffectInstance soundEffectInstance;

        /// <summary>
        /// Scratch slot reused for every property lookup in the constructor. Each TryGetValue
        /// overwrites it, so its value only means something right after the lookup that filled it.
        /// </summary>
        private Property objProp;

        private String name;
        private String texture;

        /// <summary>
        /// Frames for keys with more than one sprite, added by the constructor in the exact order
        /// Draw indexes them. For eagle, for example, 0–31 are four 8-tile poses, 32–37 two wing-up
        /// rows and 38–39 the wing-down row.
        /// </summary>
        private List<Rectangle> sourceTextureList = new List<Rectangle>();
        private bool tiled = true;
        /// <summary>
        /// Created by setApices; holds loopbody on one axis and drives it with its motor.
        /// </summary>
        private FixedPrismaticJoint prismJoint;

        /// <summary>
        /// Frame counters for lavalake and lava_geyser, advanced in Draw every 0.2 s of animTime;
        /// offset is the geyser's vertical bob in pixels.
        /// </summary>
        private int animFrame;
        private int offset;

        /// <summary>
        /// Idle is the first member, so a new object starts in Idle unless the spikes case or Reset
        /// picks Untriggered. A looping object cycles Idle, ForeMotion, ForeApex, BackMotion,
        /// BackApex, then ForeMotion again. Untriggered waits for a ray hit, and Freefall follows a
        /// dropout collision.
        /// </summary>
        enum PlatformStateEnum { Idle, BackApex, ForeMotion, ForeApex, BackMotion, Untriggered, Freefall };

        /// <summary>
        /// Sound regions moved with the body and updated each frame whenever they are non-null. sfx
        /// is made for star and lavalake and foresfx for spikes; the Untriggered state also asks
        /// foresfx whether to run the ray check.
        /// </summary>
        private SFXRegion sfx;
        private SFXRegion foresfx;
        private SFXRegion backsfx;
        private SFXRegion apexsfx;

        /// <summary>
        /// Flip applied by the default and cloud drawing. It is set from the flipHor property, and
        /// eagle overwrites it every frame from its horizontal velocity.
        /// </summary>
        private SpriteEffects effects;

        /// <summary>
        /// Ends of the trigger ray, in the world's simulation coordinates. While they are equal, as
        /// they are before setTrigger runs, the object has no trigger: Reset picks Idle rather than
        /// Untriggered, and the sound regions always follow the body.
        /// </summary>
        private Vector2 triggerStart;
        private Vector2 triggerEnd;
        /// <summary>
        /// Stored by the two-point setApices; afterwards only the limits derived from them are
        /// used.
        /// </summary>
        private Vector2 lowerApex;
        private Vector2 upperApex;
        /// <summary>
        /// Camera bounds in simulation units. Update disables the body once it is more than 3 units
        /// outside them horizontally or 4 vertically. The parameterless setApices uses the larger
        /// max coordinate for its travel limit.
        /// </summary>
        private Vector2 cameraBoundMin;
        private Vector2 cameraBoundMax;
        /// <summary>
        /// Body position right after construction, in simulation units; the apex limits are
        /// measured from it and Reset moves the body back to it.
        /// </summary>
        private Vector2 startPosition;

        /// <summary>
        /// loop turns on the joint limits and the apex turnarounds, and dropout holds the object
        /// until a collision drops it. platform turns on the slow approach to each apex, and rotate
        /// lines the body up with the apex line. deathable keeps the body a sensor wherever stall
        /// handling or Reset would make it solid again.
        /// </summary>
        private bool loop;
        private bool dropout;
        private bool platform;
        private bool deathable;
        private bool rotate;

        /// <summary>
        /// length is the travel between the apexes. The apex states apply the absolute values of
        /// the speeds, so a negative property never reverses a leg there. Idle, Untriggered and
        /// setApices use foreSpeed exactly as given.
        /// </summary>
        private float length;
        private float foreSpeed;
        private float backSpeed;
        /// <summary>
        /// Seconds spent waiting at the upper (fore) and lower (back) apex before turning around.
        /// </summary>
        private float foreApexDelay;
        private float backApexDelay;
        /// <summary>
        /// Joint translation limits along the axis, both measured from startPosition: lowerLimit is
        /// zero or negative and upperLimit zero or positive.
        /// </summary>
        private float lowerLimit;
        private float upperLimit;
        private float restitution;
        private float friction;
        private float height;
        private float width;
        /// <summary>
        /// idleTime and stuckTime feed StuckCheck, dropTime counts Freefall, triggeredTime counts
        /// the short wait after a ray hit, and animTime drives sprite frames.
        /// </summary>
        private float idleTime;
        private float stuckTime;
        private float dropTime;
        private float triggeredTime;
        private float delayTime;
        private float animTime;
        /// <summary>
        /// Joint translation from the previous ForeMotion or BackMotion frame, compared in
        /// StuckCheck. Starting at 10 makes the first comparison unlikely to count as a stall.
        /// </summary>
        private float lastPosition = 10f;

        /// <summary>
        /// Time spent at the current apex, set back to zero when the object leaves it.
        /// </summary>
        private float apexTime;
        /// <summary>
        /// Sprite angle in radians for spark, anvil, lavalake and spikes. It comes from the
        /// rotation property and may later be replaced by setApices when rotate is set, or by
        /// setTrigger.
        /// </summary>
        private float rotation;
        private float platform_rotation;
        /// <summary>
        /// Seconds of levelTime before an Idle object first starts moving. Any positive value also
        /// makes setApices start the motor at zero speed.
        /// </summary>
        private float initialDelay;
        /// <summary>
        /// Seconds since the last Reset, read by the Idle state against initialDelay and by the
        /// geyser's bob.
        /// </summary>
        private float levelTime;

        /// <summary>
        /// Written by the ray-cast callback in castRay and read after RayCast returns.
        /// </summary>
        private bool b_ray_collides = false;
        /// <summary>
        /// drop becomes true on the first qualifying dropout collision, after which later
        /// collisions run the pass-through test instead. stuck marks the sensor period set by
        /// StuckCheck. triggered is set by pingContacts and cleared at the lower apex or by Reset.
        /// </summary>
        private bool drop;
        private bool stuck;
        private bool triggered;
        /// <summary>
        /// Which sides get a welded death strip and spike sprites.
        /// </summary>
        private bool topHazard;
        private bool bottomHazard;
        private bool leftHazard;
        private bool rightHazard;
        /// <summary>
        /// Outputs of contact.GetWorldManifold in InitiateDrop; only normal is read afterwards.
        /// </summary>
        private FixedArray2<Vector2> contacts;
        private Vector2 normal;

        private Vector2 direction;

        /// <summary>
        /// commonTextureSheet is drawn from only by spark and anvil, and worldTextureSheet by every
        /// other key. blank is passed to each PhysicsObject.
        /// </summary>
        private Texture2D commonTextureSheet;
        private Texture2D worldTextureSheet;
        private Texture2D blank;

        /// <summary>
        /// Maps sprite names to source rectangles on the sheets.
        /// </summary>
        private Dictionary<String, Rectangle> textureLookup;

        /// <summary>
        /// Last rectangle looked up in the constructor. Single-sprite keys draw with it, and spark,
        /// anvil and star use its size for their rotation origin.
        /// </summary>
        private Rectangle sourceTexture;
        /// <summary>
        /// Map region in pixels. The lavalake and lava_geyser drawing sizes come from it rather
        /// than from the body.
        /// </summary>
        private Rectangle region;

        /// <summary>
        /// State read and advanced by Update's switch.
        /// </summary>
        private PlatformStateEnum platformState;

        /// <summary>
        /// Reads each property with a default, then builds the body and frames for the texture key.
        /// After that it reads speeds, delays and direction, and sets up the collision data and
        /// hazard strips.
        /// </summary>
        public MovingObject(World world, Rectangle region, String name, String texture, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Dictionary<string, SoundEffect> soundEffectList, Texture2D commonTextureSheet, Texture2D worldTextureSheet, Dictionary<String, Rectangle> textureLookup, Dictionary<String, Property> objectProperties, Texture2D blank, Random rand)
        {
            this.world = world;

            this.width = region.Width;
            this.height = region.Height;
            this.commonTextureSheet = commonTextureSheet;
            this.worldTextureSheet = worldTextureSheet;
            this.textureLookup = textureLookup;
            // Stored in simulation units because Update compares them with loopbody.Position.
            this.cameraBoundMin = ConvertUnits.ToSimUnits(cameraBoundMin);
            this.cameraBoundMax = ConvertUnits.ToSimUnits(cameraBoundMax); ;
            this.name = name;
            this.texture = texture;
            this.region = region;
            this.blank = blank;

            // Every boolean or float property follows this pattern: the value is used when the
            // nullable accessor has one, otherwise the else branch's default applies. Defaults are
            // loop true, dropout false, initialDelay 0, tiled true, restitution 0, rotation 0,
            // friction 1000 and rotate false.
            objectProperties.TryGetValue("loop", out objProp);
            if (objProp.AsBoolean != null)
            {
                loop = (bool)objProp.AsBoolean;
            }
            else
            {
                loop = true;
            }

            objectProperties.TryGetValue("dropout", out objProp);
            if (objProp.AsBoolean != null)
            {
                dropout = (bool)objProp.AsBoolean;
            }
            else
            {
                dropout = false;
            }

            objectProperties.TryGetValue("initialDelay", out objProp);
            if (objProp.AsSingle != null)
            {
                initialDelay = (float)objProp.AsSingle;
            }
            else
            {
                initialDelay = 0f;
            }

            objectProperties.TryGetValue("tiled", out objProp);
            if (objProp.AsBoolean != null)
            {
                tiled = (bool)objProp.AsBoolean;
            }
            else
            {
                tiled = true;
            }

            objectProperties.TryGetValue("restitution", out objProp);
            if (objProp.AsSingle != null)
            {
                restitution = (float)objProp.AsSingle;
            }
            else
            {
                restitution = 0f;
            }

            // Radians, since Draw passes it straight to SpriteBatch.Draw.
            objectProperties.TryGetValue("rotation", out objProp);
            if (objProp.AsSingle != null)
            {
                rotation = (float)objProp.AsSingle;
            }
            else
            {
                rotation = 0f;
            }

            objectProperties.TryGetValue("friction", out objProp);
            if (objProp.AsSingle != null)
            {
                friction = (float)objProp.AsSingle;
            }
            else
            {
                friction = 1000f;
            }

            // rotate only affects the two-point setApices, which turns both body and sprite to the
            // apex line; the parameterless overload ignores it.
            objectProperties.TryGetValue("rotate", out objProp);
            if (objProp.AsBoolean != null)
            {
                rotate = (bool)objProp.AsBoolean;
            }
            else
            {
                rotate = false;
            }

            // There is no else branch here, so effects keeps SpriteEffects.None, its default
            // value.
            objectProperties.TryGetValue("flipHor", out objProp);
            if (objProp.AsBoolean != null && (bool)objProp.AsBoolean)
            {
                effects = SpriteEffects.FlipHorizontally;
            }

            // Each case adds its frames in the order Draw reads them and builds the body. A
            // missing sprite name leaves an empty rectangle in the list rather than failing. Most
            // rectangular bodies are centred on the region and a few pixels narrower than it.
            switch (texture)
            {
                // spark and anvil keep two animation frames each, drawn from commonTextureSheet.
                case "spark":
                    textureLookup.TryGetValue("spark1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("spark2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    // spark, anvil and star use a different PhysicsObject constructor, given the
                    // region's top-left corner and height / 2 - 1 (15 for a 32 px tall region).
                    loopbody = new PhysicsObject(world, new Vector2(region.X, region.Y), height / 2 - 1, 5);
                    break;
                case "anvil":
                    textureLookup.TryGetValue("anvil1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("anvil2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X, region.Y), height / 2 - 1, 5);
                    break;
                case "star":
                    textureLookup.TryGetValue("star", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X, region.Y), height / 2 - 1, 5);
                    // The sound region is 480 by 480, with its x and y set to the region centre.
                    sfx = new SFXRegion(world, new Rectangle(region.X + region.Width / 2, region.Y + region.Height / 2, 480, 480), "stone_cycling", objectProperties, soundEffectList, true, false, rand, Vector2.Zero);
                    break;
                case "wooden_raft":
                    // platform turns on the quarter-speed easing near each apex in Update.
                    platform = true;
                    textureLookup.TryGetValue("wooden_raft", out this.sourceTexture);
                    // The body is two pixels narrower than the region. The raft keeps a single
                    // sprite in sourceTexture, which Draw tiles.
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 2, height, 5f, blank, restitution, friction);
                    break;
                case "despair_rock":
                    // Frames: 0 is the rock body and 1 is the stalactite drawn above and below it.
                    platform = true;
                    textureLookup.TryGetValue("despair_rock", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("despair_stalact", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 4, height, 5f, blank, restitution, friction);
                    // Both rock keys use the rockfall sound, played when a dropout collision
                    // starts the fall.
                    soundEffectList.TryGetValue("rockfall", out soundEffect);
                    if (soundEffect != null)
                    {
                        soundEffectInstance = soundEffect.CreateInstance();
                    }
                    break;
                case "volcanic_rock":
                    platform = true;
                    textureLookup.TryGetValue("volcanic_rock", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 4, height, 1f, blank, restitution, friction);
                    // Only one frame is listed, and Draw reads it as index 0.
                    loopbody.body.IsBullet = true;
                    soundEffectList.TryGetValue("rockfall", out soundEffect);
                    if (soundEffect != null)
                    {
                        soundEffectInstance = soundEffect.CreateInstance();
                    }
                    break;
                // No platform flag is set, so girderX gets no easing near the apexes.
                case "girderX":
                    textureLookup.TryGetValue("girderX", out this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 4, height, 5f, blank, restitution, friction);
                    // A single sourceTexture; Draw takes its tiles from offsets inside that
                    // rectangle.
                    soundEffectList.TryGetValue("explosion", out soundEffect);
                    if (soundEffect != null)
                    {
                        soundEffectInstance = soundEffect.CreateInstance();
                    }
                    break;
                case "girder":
                    // Frames: 0–1 are the girder halves, 2–3 the hook halves, 4 the track and 5
                    // the cable.
                    platform = true;
                    textureLookup.TryGetValue("girderstack1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("girderstack2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("cranehook1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("cranehook2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("track", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("cable", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    // The body is only the 128 by 32 girder strip, centred 64 px right of the
                    // region's left edge and 16 px above its bottom. The track, cable and hook
                    // drawn above it have no body.
                    loopbody = new PhysicsObject(world, new Vector2(region.X + 64, region.Y + height - 16), 128, 32, 1f, blank, restitution, friction);
                    break;
                case "lavalake":
                    platform = true;
                    // Frames 0–6 are the animated surface strips and frame 7 is the lava fill.
                    textureLookup.TryGetValue("lavalake1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavalake2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavalake3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavalake4", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavalake5", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavalake6", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavalake7", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lava", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    // Full-size sensor that reports touches without pushing anything. deathable
                    // keeps it a sensor through stall handling and Reset.
                    loopbody = new PhysicsObject(world, new Vector2(region.X + region.Width / 2, region.Y + region.Height / 2), region.Width, region.Height, 1f, blank, restitution, friction);
                    loopbody.body.IsSensor = true;
                    deathable = true;
                    // Sound region 200 px wider and 1500 px taller than the lake.
                    sfx = new SFXRegion(world, new Rectangle(region.X + region.Width / 2, region.Y + region.Height / 2, region.Width + 200, region.Height + 1500), "lava", objectProperties, soundEffectList, true, false, rand, Vector2.Zero);
                    break;
                case "lava_geyser":
                    platform = true;
                    // Frames: 0 is the base, 1 the column, 2 the neck, and 3–7 the animated top
                    // that Draw cycles.
                    textureLookup.TryGetValue("lavageyser1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavageyser2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavageyser3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavageyser4a", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavageyser4b", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavageyser4c", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavageyser4d", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("lavageyser4e", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    // A 16 px wide sensor running the region's height less 20 px.
                    loopbody = new PhysicsObject(world, new Vector2(region.X + region.Width / 2, region.Y + region.Height / 2), 16, region.Height - 20, 5f, blank, restitution, friction);
                    loopbody.body.IsSensor = true;
                    deathable = true;
                    break;
                case "column":
                    // Frames: 0 is the middle, 1 the end cap, and 2 the spikes for any hazard
                    // side.
                    textureLookup.TryGetValue("column", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("column_end", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("spikes", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 4, height, 5f, blank, restitution, friction);
                    loopbody.body.IsBullet = true;
                    break;
                case "shadow":
                    // Frames: 0 is the black fill and 1 the spikes.
                    textureLookup.TryGetValue("black", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("spikes", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 4, height-4, 5f, blank, restitution, friction);
                    loopbody.body.IsBullet = true;
                    break;
                case "spikes":
                    textureLookup.TryGetValue("spikes", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    // The body is ten pixels smaller than the region in each direction.
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 10, height - 10, 5f, blank, restitution, friction);
                    loopbody.body.IsBullet = true;

                    // foresfx also acts as the proximity check, because Untriggered only ray-casts
                    // while foresfx.InRegion is true. It is placed on the body at once. Spikes
                    // start Untriggered, so they wait for a trigger even before the first Reset.
                    foresfx = new SFXRegion(world, new Rectangle(region.X + region.Width / 2, region.Y + region.Height / 2, 320, 320), "spikes", objectProperties, soundEffectList, false, true, rand, Vector2.Zero);
                    foresfx.Position = loopbody.Position;
                    platformState = PlatformStateEnum.Untriggered;
                    break;
                case "cloud":
                    // A solid cloud platform; the collision handler added later lets contacts
                    // through from one side.
                    platform = true;
                    textureLookup.TryGetValue("cloud1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    // A 112 by 26 body centred 56 px right of and 13 px below the region's
                    // top-left, so its own top-left matches the region's.
                    loopbody = new PhysicsObject(world, new Vector2(region.X + 56, region.Y + 13), 112, 26, 1f, blank, restitution, friction);
                    break;
                case "eagle":
                    // Indices: 0–7 eagle1, 8–15 eagle2, 16–23 eagle3, 24–31 eagle4, 32–34
                    // eagle1_up, 35–37 eagle2_up, 38–39 eagle4_down.
                    textureLookup.TryGetValue("eagle1_1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_4", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_5", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_6", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_7", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_8", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_4", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_5", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_6", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_7", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_8", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_4", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_5", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_6", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_7", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle3_8", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_4", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_5", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_6", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_7", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_8", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_up1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_up2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle1_up3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_up1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_up2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle2_up3", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_down1", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    textureLookup.TryGetValue("eagle4_down2", out this.sourceTexture);
                    this.sourceTextureList.Add(this.sourceTexture);
                    // The body is only 16 px tall. height is then overwritten to 16, so Draw and
                    // the bottom and side hazard strips use that value instead of the region
                    // height.
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width - 4, 16, 5f, blank, restitution, friction);
                    height = 16;
                    loopbody.body.IsBullet = true;
                    break;
                default:
                    // Unknown keys use the key itself as the sprite name. The body's centre y is
                    // region.Y + height/2 - 16 and its half-height is height/2 - 16. It therefore
                    // covers region.Y to region.Y + height - 32, stopping 32 px short of the
                    // region's bottom.
                    textureLookup.TryGetValue(texture, out this.sourceTexture);
                    loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2 - 16), width, height - 32, 5f, blank, restitution, friction);
                    break;
            }

            // Precedence: "speed" sets both legs. Otherwise foreSpeed is used, with backSpeed
            // falling back to it, and otherwise backSpeed sets both. With none of these both are
            // 14. Example: only foreSpeed = 10 gives 10 and 10, and foreSpeed 10 with backSpeed 4
            // gives 10 and 4.
            objectProperties.TryGetValue("speed", out objProp);
            if (objProp.AsSingle != null)
            {
                // "speed" wins even when foreSpeed or backSpeed are also present.
                foreSpeed = (float)objProp.AsSingle;
                backSpeed = foreSpeed;
            }
            else
            {
                objectProperties.TryGetValue("foreSpeed", out objProp);
                if (objProp.AsSingle != null)
                {
                    foreSpeed = (float)objProp.AsSingle;
                    objectProperties.TryGetValue("backSpeed", out objProp);
                    if (objProp.AsSingle != null)
                    {
                        backSpeed = (float)objProp.AsSingle;
                    }
                    else
                    {
                        backSpeed = foreSpeed;
                    }
                }
                else
                {
                    objectProperties.TryGetValue("backSpeed", out objProp);
                    if (objProp.AsSingle != null)
                    {
                        backSpeed = (float)objProp.AsSingle;
                        foreSpeed = backSpeed;
                    }
                    else
                    {
                        foreSpeed = 14f;
                        backSpeed = 14f;
                    }
                }
            }

            // Apex delays follow the same precedence: "apexDelay" first, then "foreDelay" and
            // "backDelay". With none of them each end waits 0.5 s.
            objectProperties.TryGetValue("apexDelay", out objProp);
            if (objProp.AsSingle != null)
            {
                foreApexDelay = (float)objProp.AsSingle;
                backApexDelay = foreApexDelay;
            }
            else
            {
                objectProperties.TryGetValue("foreDelay", out objProp);
                if (objProp.AsSingle != null)
                {
                    foreApexDelay = (float)objProp.AsSingle;
                    objectProperties.TryGetValue("backDelay", out objProp);
                    if (objProp.AsSingle != null)
                    {
                        backApexDelay = (float)objProp.AsSingle;
                    }
                    else
                    {
                        backApexDelay = foreApexDelay;
                    }
                }
                else
                {
                    objectProperties.TryGetValue("backDelay", out objProp);
                    if (objProp.AsSingle != null)
                    {
                        backApexDelay = (float)objProp.AsSingle;
                        foreApexDelay = backApexDelay;
                    }
                    else
                    {
                        foreApexDelay = 0.5f;
                        backApexDelay = 0.5f;
                    }
                }
            }

            // direction is read only by the parameterless setApices and by star's spin. Y is read
            // first because the default for X depends on it. No properties give (1, 0), and only
            // direction.Y = -1 gives (0, -1). Values are not normalised.
            objectProperties.TryGetValue("direction.Y", out objProp);
            if (objProp.AsSingle != null)
            {
                direction.Y = (float)objProp.AsSingle;
            }
            else
            {
                direction.Y = 0f;
            }
            objectProperties.TryGetValue("direction.X", out objProp);
            if (objProp.AsSingle != null)
            {
                direction.X = (float)objProp.AsSingle;
            }
            else if (direction.Y == 0)
            {
                direction.X = 1f;
            }
            else
            {
                direction.X = 0f;
            }

            // All four hazard flags default to false when absent.
            objectProperties.TryGetValue("topHazard", out objProp);
            if (objProp.AsBoolean != null)
            {
                topHazard = (bool)objProp.AsBoolean;
            }
            else
            {
                topHazard = false;
            }

            objectProperties.TryGetValue("bottomHazard", out objProp);
            if (objProp.AsBoolean != null)
            {
                bottomHazard = (bool)objProp.AsBoolean;
            }
            else
            {
                bottomHazard = false;
            }

            objectProperties.TryGetValue("leftHazard", out objProp);
            if (objProp.AsBoolean != null)
            {
                leftHazard = (bool)objProp.AsBoolean;
            }
            else
            {
                leftHazard = false;
            }

            objectProperties.TryGetValue("rightHazard", out objProp);
            if (objProp.AsBoolean != null)
            {
                rightHazard = (bool)objProp.AsBoolean;
            }
            else
            {
                rightHazard = false;
            }

            // An explicit deathable property sets the collision data to "death" and makes the body
            // a sensor. Otherwise UserData is the "data" property when present, or else the
            // texture key. lavalake and lava_geyser are deathable from their case, but they still
            // take the else branch for their UserData.
            objectProperties.TryGetValue("deathable", out objProp);
            if (objProp.Value != null && (bool)objProp.AsBoolean)
            {
                deathable = true;
                // "death" is also the tag the hazard strips carry and the one InitiateDrop checks
                // on static bodies.
                loopbody.body.UserData = "death";
                loopbody.body.IsSensor = true;
            }
            else
            {
                objectProperties.TryGetValue("data", out objProp);
                if (objProp.Value != null)
                {
                    loopbody.body.UserData = objProp.Value;
                }
                else
                {
                    // The texture key itself becomes the collision data.
                    loopbody.body.UserData = texture.ToString();
                }
            }

            // Captured before any joint exists. setApices measures the apex limits from this point
            // and Reset returns here.
            startPosition = loopbody.Position;

            // Every body ends up a dynamic bullet, whatever its case set above. The prismatic
            // joint added later is what moves and holds it.
            loopbody.body.BodyType = BodyType.Dynamic;
            loopbody.body.IsBullet = true;
            // Only dropout objects and clouds filter their own collisions, through InitiateDrop.
            if (dropout || texture == "cloud")
            {
                loopbody.body.OnCollision += InitiateDrop;
            }

            // Each hazard strip is 10 px thick and centred 5 px outside its edge, so it lies flush
            // against the object. It is 8 px (top and bottom) or 4 px (sides) shorter than that
            // edge, with restitution 0 and friction 10.
            if (topHazard)
            {
                topHazardBody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y - 5), width - 8, 10, 1f, blank, 0f, 10f);
                topHazardBody.body.UserData = "death";
                // The anchor on loopbody is the strip's centre in loopbody's local frame, with
                // Vector2.Zero on the strip. The weld therefore keeps the offset the two were
                // created with.
                topJoint = JointFactory.CreateWeldJoint(world, loopbody.body, topHazardBody.body, loopbody.body.GetLocalPoint(topHazardBody.body.Position), Vector2.Zero);
            }
            if (bottomHazard)
            {
                // Uses height, which is 16 for eagles rather than the region height.
                bottomHazardBody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height + 5), width - 8, 10, 1f, blank, 0f, 10f);
                bottomHazardBody.body.UserData = "death";
                bottomJoint = JointFactory.CreateWeldJoint(world, loopbody.body, bottomHazardBody.body, loopbody.body.GetLocalPoint(bottomHazardBody.body.Position), Vector2.Zero);
            }
            if (leftHazard)
            {
                leftHazardBody = new PhysicsObject(world, new Vector2(region.X - 5, region.Y + height / 2), 10, height - 4, 1f, blank, 0f, 10f);
                leftHazardBody.body.UserData = "death";
                leftJoint = JointFactory.CreateWeldJoint(world, loopbody.body, leftHazardBody.body, loopbody.body.GetLocalPoint(leftHazardBody.body.Position), Vector2.Zero);
            }
            if (rightHazard)
            {
                rightHazardBody = new PhysicsObject(world, new Vector2(region.X + width + 5, region.Y + height / 2), 10, height - 4, 1f, blank, 0f, 10f);
                rightHazardBody.body.UserData = "death";
                rightJoint = JointFactory.CreateWeldJoint(world, loopbody.body, rightHazardBody.body, loopbody.body.GetLocalPoint(rightHazardBody.body.Position), Vector2.Zero);
            }
            // Explicit zeroes for the timers the apex and Freefall states accumulate.
            apexTime = 0f;
            dropTime = 0f;
        }

        /// <summary>
        /// Sets up the joint for travel between two apex points. length sums the distances from the
        /// start to each apex, so the axis has unit length only when the start lies on the segment
        /// between them. Example: start (5, 3), lower apex (2, 3) and upper apex (10, 3) give
        /// lowerLimit -3, upperLimit 5, length 8 and axis (1, 0).
        /// </summary>
        public void setApices(Vector2 lowerApex, Vector2 upperApex)
        {
            this.lowerApex = lowerApex;
            this.upperApex = upperApex;

            // The lower distance is made negative because the joint translation is zero at the
            // start and grows toward the upper apex.
            lowerLimit = -(float)Math.Sqrt(Math.Pow(startPosition.X - lowerApex.X, 2) + Math.Pow(startPosition.Y - lowerApex.Y, 2));
            upperLimit = (float)Math.Sqrt(Math.Pow(startPosition.X - upperApex.X, 2) + Math.Pow(startPosition.Y - upperApex.Y, 2));

            // Distances under one simulation unit snap to zero, so an apex at or just beside the
            // start becomes exactly translation 0. length must end up nonzero for the axis
            // division below.
            if (Math.Abs(lowerLimit) < 1)
            {
                lowerLimit = 0;
            }
            if (Math.Abs(upperLimit) < 1)
            {
                upperLimit = 0;
            }

            length = upperLimit - lowerLimit;

            // Slope angle of the apex line: apexes (0, 0) and (4, 4) give atan(1) = π/4. A
            // vertical line gives ±π/2, since the float division yields ±infinity. Atan keeps the
            // angle within −π/2 to π/2, so which apex is lower does not change it.
            if (rotate)
            {
                platform_rotation = (float)Math.Atan((upperApex.Y - lowerApex.Y) / (upperApex.X - lowerApex.X));
                loopbody.body.Rotation = platform_rotation;
                rotation = platform_rotation;
            }

            // Anchored at the body's current position, so translation 0 means startPosition.
            prismJoint = new FixedPrismaticJoint(loopbody.body, loopbody.body.Position, new Vector2((upperApex.X - lowerApex.X) / length, (upperApex.Y - lowerApex.Y) / length));
            prismJoint.Enabled = true;
            prismJoint.MotorEnabled = true;
            // Dropout and delayed objects hold still here. Update's Idle state later starts the
            // motor with foreSpeed once levelTime passes initialDelay, but never for dropout
            // objects.
            if (dropout || initialDelay > 0)
            {
                prismJoint.MotorSpeed = 0;
            }
            else
            {
                prismJoint.MotorSpeed = foreSpeed;
            }
            // Unbounded motor force: a motor at speed 0 holds the body in place along the axis,
            // and contacts cannot push it off its motor speed.
            prismJoint.MaxMotorForce = float.MaxValue;
            world.AddJoint(prismJoint);
            // The limits only clamp translation when loop is set. The values are stored either
            // way, because ForeMotion and BackMotion compare the translation against them.
            if (this.loop)
            {
                prismJoint.LimitEnabled = true;
            }
            prismJoint.LowerLimit = lowerLimit;
            prismJoint.UpperLimit = upperLimit;
        }

        /// <summary>
        /// Open-ended travel along the direction property, from translation 0 up to twice the
        /// larger coordinate of cameraBoundMax. Example: cameraBoundMax (40, 15) gives an upper
        /// limit of 80. Unlike the two-point overload, the limits are always on here.
        /// </summary>
        public void setApices() //treated as a loop
        {
            prismJoint = new FixedPrismaticJoint(loopbody.body, loopbody.body.Position, new Vector2(direction.X, direction.Y));
            prismJoint.Enabled = true;
            prismJoint.MotorEnabled = true;
            if (dropout || initialDelay > 0)
            {
                prismJoint.MotorSpeed = 0;
            }
            else
            {
                prismJoint.MotorSpeed = foreSpeed;
            }

            prismJoint.MaxMotorForce = float.MaxValue;
            world.AddJoint(prismJoint);
            prismJoint.LimitEnabled = true;
            prismJoint.LowerLimit = 0;
            prismJoint.UpperLimit = Math.Max(cameraBoundMax.X, cameraBoundMax.Y) * 2;
        }

        /// <summary>
        /// Must follow setApices, because it stops the motor on prismJoint. It does not change
        /// platformState; Reset picks Untriggered once the two points differ.
        /// </summary>
        public void setTrigger(Vector2 triggerStart, Vector2 triggerEnd)
        {
            this.triggerStart = triggerStart;
            this.triggerEnd = triggerEnd;

            prismJoint.MotorSpeed = 0;
            // Turns the sprite perpendicular to the trigger ray. A ray from (0, 0) to (0, 5) gives
            // atan2(5, 0) = π/2, plus π/2 = π.
            rotation = (float)Math.Atan2(triggerEnd.Y - triggerStart.Y, triggerEnd.X - triggerStart.X) + (float)Math.PI / 2f;
        }

        /// <summary>
        /// OnCollision handler for dropout objects and clouds. Returning false cancels this contact
        /// and true lets it collide. When fix2 is a sensor, the contact is accepted with no further
        /// checks.
        /// </summary>
        public Boolean InitiateDrop(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (!fix2.IsSensor)
            {
                if (dropout)
                {
                    //Part of platform can collide with ground or player
                    if (drop)
                    {
                        // Pass-through test: dot equals |normal.X|, so it is at most 0.05 only for
                        // a near-vertical normal. If normal.Y is also positive, for example (0.02,
                        // 0.99) with dot 0.02, the body becomes a sensor and the contact is
                        // dropped. Any other contact makes it solid again.
                        contact.GetWorldManifold(out normal, out contacts);
                        float dot = Math.Abs(Vector2.Dot(normal, -Vector2.UnitX));
                        if (dot <= 0.05f && normal.Y > 0)
                        {
                            loopbody.body.IsSensor = true;
                            return false;
                        }
                        else
                        {
                            loopbody.body.IsSensor = false;
                        }
                    }
                    else if (fix2.Body.BodyType != BodyType.Static || (string)fix2.Body.UserData != "death")
                    {
                        // Freefall replaces whatever state was running, even mid-motion.
                        this.platformState = PlatformStateEnum.Freefall;
                        drop = true;
                        if (this.soundEffectInstance != null)
                        {
                            this.soundEffectInstance.Play();
                        }
                    }
                }

                else if (texture == "cloud")
                {
                    // Clouds that are not dropout objects apply the same pass-through rule on
                    // every solid contact.
                    contact.GetWorldManifold(out normal, out contacts);
                    float dot = Math.Abs(Vector2.Dot(normal, -Vector2.UnitX));
                    if (dot <= 0.05f && normal.Y > 0)
                    {
                        loopbody.body.IsSensor = true;
                        return false;
                    }
                    else
                    {
                        loopbody.body.IsSensor = false;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Per-frame step. It first disables the object if it has left the camera bounds, then
        /// advances timers, moves the sound regions and runs one state of the machine.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Margins are 4 simulation units above or below the camera bounds and 3 to the left or
            // right. Once disabled, the body stays off until Reset or the Enabled setter turns it
            // on. Its state falls back to Idle with the motor on at zero speed.
            if (loopbody.body.Enabled && (loopbody.Position.Y > cameraBoundMax.Y + 4f || loopbody.Position.Y < cameraBoundMin.Y - 4f || loopbody.Position.X > cameraBoundMax.X + 3f || loopbody.Position.X < cameraBoundMin.X - 3f))
            {
                loopbody.body.Enabled = false;
                prismJoint.MotorEnabled = true;
                prismJoint.MotorSpeed = 0f;
                if (sfx != null)
                {
                    // Only sfx is switched off here; the other regions go on updating below.
                    sfx.Enabled = false;
                }
                this.platformState = PlatformStateEnum.Idle;
            }

            // Draw resets animTime when an animation cycle ends. levelTime only grows here and is
            // reset by Reset or the LevelTime setter.
            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            levelTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // update sfx out here because, for example, when a platform is "disabled," 
            // its sfx can start looping the SFXRegion.startRegion() coroutine in a bad 
            // way. If you update outside the switch, you can loop startRegion() when the 
            // platform is enabled again.
            if (sfx != null)
            {
                // Objects with no trigger, and triggered ones, carry their sound regions with the
                // body. An untriggered object leaves them where they were, so foresfx.InRegion is
                // measured at that position.
                if (triggerStart == triggerEnd || triggered)
                {
                    sfx.Position = loopbody.body.Position; 
                }
                sfx.Update(gameTime);
            }
            if (foresfx != null)
            {
                if (triggerStart == triggerEnd || triggered)
                {
                    foresfx.Position = loopbody.body.Position; 
                }
                foresfx.Update(gameTime);
            }
            if (backsfx != null)
            {
                if (triggerStart == triggerEnd || triggered)
                {
                    backsfx.Position = loopbody.body.Position; 
                }
                backsfx.Update(gameTime);
            }
            if (apexsfx != null)
            {
                if (triggerStart == triggerEnd || triggered)
                {
                    apexsfx.Position = loopbody.body.Position; 
                }
                apexsfx.Update(gameTime);
            }

            switch (this.platformState)
            {
                // Dropout objects stay in Idle here; only a collision moves them on, to Freefall.
                case PlatformStateEnum.Idle:
                    if (!dropout && levelTime > initialDelay)
                    {
                        prismJoint.MotorSpeed = foreSpeed;
                        this.platformState = PlatformStateEnum.ForeMotion;
                    }
                    break;
                case PlatformStateEnum.BackApex:
                    // Waits backApexDelay seconds, then drives toward the upper apex at
                    // |foreSpeed|.
                    apexTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (apexTime >= backApexDelay)
                    {
                        apexTime = 0f;
                        if (foresfx != null)
                        {
                            foresfx.Play = true;
                        }
                        prismJoint.MotorSpeed = Math.Abs(foreSpeed);
                        this.platformState = PlatformStateEnum.ForeMotion;
                    }
                    break;
                case PlatformStateEnum.ForeMotion:
                    // Being within 0.05 of the upper limit counts as arrival. Without loop, the
                    // motor just stops and the state stays ForeMotion, so the object rests there.
                    // With loop it pauses at the apex, and the forward sound stops unless the
                    // object was triggered.
                    if (prismJoint.UpperLimit - prismJoint.JointTranslation < 0.05f) //Hopefully 0.05f is good. Epsilon works too.
                    {
                        if (!this.loop)
                        {
                            prismJoint.MotorSpeed = 0f;
                        }
                        else
                        {
                            prismJoint.MotorSpeed = 0f;
                            if (apexsfx != null)
                            {
                                apexsfx.Play = true;
                            }
                            if (foresfx != null && !triggered)
                            {
                                foresfx.Play = false;
                            }
                            // Clears any stall sensor period before the apex wait.
                            Unstuck();
                            this.platformState = PlatformStateEnum.ForeApex;
                        }
                    }
                    else if (loop && platform && prismJoint.UpperLimit - prismJoint.JointTranslation < 1)
                    {
                        // Loop platforms drop to a quarter speed in their last unit of travel, so
                        // 14 becomes 3.5 and they ease into the apex.
                        prismJoint.MotorSpeed = Math.Abs(foreSpeed) / 4f;
                    }
                    else
                    {
                        // Stall detection only runs outside the apex zones.
                        this.StuckCheck(gameTime);
                    }
                    // Recorded after the checks, so the next frame's StuckCheck compares against
                    // this frame.
                    lastPosition = prismJoint.JointTranslation;
                    break;
                case PlatformStateEnum.ForeApex:
                    // Mirrors BackApex: after foreApexDelay the motor reverses at −|backSpeed|.
                    apexTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (apexTime >= foreApexDelay)
                    {
                        apexTime = 0f;
                        if (backsfx != null)
                        {
                            backsfx.Play = true;
                        }
                        prismJoint.MotorSpeed = -Math.Abs(backSpeed);
                        this.platformState = PlatformStateEnum.BackMotion;
                    }
                    break;
                case PlatformStateEnum.BackMotion:
                    // Arrival at the lower limit is tested on both sides with Math.Abs. With a
                    // trigger set, a triggered object returns to Untriggered to wait for the next
                    // ray hit. An object with a trigger that arrives untriggered keeps its state
                    // and motor. Without a trigger it pauses at BackApex.
                    if (Math.Abs(prismJoint.LowerLimit - prismJoint.JointTranslation) < 0.05f) //Hopefully 0.05f is good. Epsilon works too.
                    {
                        if (!this.loop)
                        {
                            prismJoint.MotorSpeed = 0f;
                        }
                        else
                        {
                            if (triggerStart != triggerEnd)
                            {
                                if (this.triggered)
                                {
                                    this.triggered = false;
                                    this.triggeredTime = 0f;
                                    prismJoint.MotorSpeed = 0f;
                                    Unstuck();
                                    this.platformState = PlatformStateEnum.Untriggered;
                                }
                            }
                            else
                            {
                                prismJoint.MotorSpeed = 0f;
                                if (apexsfx != null)
                                {
                                    apexsfx.Play = true;
                                }
                                if (backsfx != null)
                                {
                                    backsfx.Play = false;
                                }
                                Unstuck();
                                this.platformState = PlatformStateEnum.BackApex;
                            }
                        }
                    }
                    else if (loop && platform && Math.Abs(prismJoint.LowerLimit - prismJoint.JointTranslation) < 1)
                    {
                        // The same quarter-speed easing as the forward leg, with the sign kept
                        // negative.
                        prismJoint.MotorSpeed = -Math.Abs(backSpeed) / 4f;
                    }
                    else
                    {
                        this.StuckCheck(gameTime);
                    }
                    lastPosition = prismJoint.JointTranslation;
                    break;
                case PlatformStateEnum.Untriggered:
                    // Ray checks run only while foresfx reports InRegion, so an object without
                    // foresfx never triggers itself here.
                    if (foresfx != null && foresfx.InRegion)
                    {
                        this.pingContacts(this.world); 
                    }
                    if (triggered)
                    {
                        triggeredTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // After a hit, the object waits a further 0.15 s before moving toward the
                        // upper apex.
                        if (triggeredTime > 0.15f)
                        {
                            this.prismJoint.MotorSpeed = foreSpeed;
                            foresfx.Play = true;
                            this.platformState = PlatformStateEnum.ForeMotion;
                        }
                    }
                    break;
                case PlatformStateEnum.Freefall:
                    // dropTime counts from the collision. For the first second the zero-speed
                    // motor still holds the body. After that, each frame applies an upward force
                    // of 400 and releases the motor.
                    dropTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (dropTime > 1)
                    {
                        //Lift Falling objects slightly so they dont stick to player.
                        loopbody.ApplyForce(Vector2.UnitY * -400);
                        prismJoint.MotorEnabled = false;
                    }
                    break;
            }

        }

        /// <summary>
        /// Detects a stall while moving. If the translation changed by under 0.01 since the last
        /// frame, idleTime grows; past 0.75 s the body becomes a sensor and stuck is set. At 60
        /// frames per second that takes about 46 still frames. Any movement before then clears
        /// idleTime.
        /// </summary>
        private void StuckCheck(GameTime gameTime)
        {
            if (Math.Abs(prismJoint.JointTranslation - lastPosition) < 0.01f && !stuck)
            {
                if (idleTime > 0.75f)
                {
                    loopbody.body.IsSensor = true;
                    stuck = true;
                }
                else
                {
                    idleTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
            else if (stuck)
            {
                // Once stuck, this branch runs whatever the movement, because the first test
                // requires !stuck. After 0.25 s the body turns solid again, unless deathable, and
                // all stall counters restart.
                if (stuckTime > 0.25)
                {
                    idleTime = 0;
                    if (!deathable)
                    {
                        loopbody.body.IsSensor = false;
                    }
                    stuck = false;
                    stuckTime = 0;
                }
                else
                {
                    stuckTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
            else
            {
                idleTime = 0;
            }
        }

        /// <summary>
        /// Clears stall state at once. It is called when the object reaches an apex or returns to
        /// Untriggered, so a sensor period never carries into the wait.
        /// </summary>
        private void Unstuck()
        {
            idleTime = 0;
            if (!deathable)
            {
                loopbody.body.IsSensor = false;
            }
            stuck = false;
            stuckTime = 0;
        }

        /// <summary>
        /// Draws nothing while the body is disabled. Positions start from the body centre in
        /// display units, minus half the size for a top-left corner. width and height are floats,
        /// so loops such as x &lt; width / 32 also cover a partial tile: a width of 100 gives 3.125
        /// and four columns.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (loopbody.Enabled)
            {
                switch (texture)
                {
                    case "wooden_raft":
                        for (int x = 0; x < width / 32; x++)
                        {
                            for (int y = 0; y < height / 32; y++)
                            {
                                // Each tile is rotated by the body rotation about its own top-left
                                // corner.
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32, 32, 32), this.sourceTexture, Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.None, 0f);
                            }
                        }
                        break;
                    case "spark":
                        // Two frames of 0.2 s each; at 0.4 s the timer restarts and frame 0 is
                        // shown. The origin is half of sourceTexture's size, which is the last
                        // frame looked up, so both frames need that size to stay centred.
                        if (animTime < 0.2f)
                        {
                            spriteBatch.Draw(commonTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTextureList[0], Color.White, rotation, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0);
                        }
                        else if (animTime < 0.4f)
                        {
                            spriteBatch.Draw(commonTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTextureList[1], Color.White, rotation, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0);
                        }
                        else
                        {
                            animTime = 0;
                            spriteBatch.Draw(commonTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTextureList[0], Color.White, rotation, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0);
                        }
                        break;
                    case "anvil":
                        if (animTime < 0.2f)
                        {
                            spriteBatch.Draw(commonTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTextureList[0], Color.White, rotation, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0f);
                        }
                        else if (animTime < 0.4f)
                        {
                            spriteBatch.Draw(commonTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTextureList[1], Color.White, rotation, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0f);
                        }
                        else
                        {
                            animTime = 0;
                            spriteBatch.Draw(commonTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTextureList[0], Color.White, rotation, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0f);
                        }
                        break;
                    case "star":
                        // animTime wraps at 3.14, and the angle is 6 × direction × animTime. For a
                        // direction component of ±1 that is 18.84 radians, just under three full
                        // turns (6π ≈ 18.85), so the wrap barely shows. The larger direction
                        // component sets the spin speed and sense.
                        if (animTime >= 3.14f)
                        {
                            animTime = 0;
                        }
                        if (Math.Abs(direction.Y) > Math.Abs(direction.X))
                        {
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTexture, Color.White, 6 * direction.Y * animTime, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0);
                        }
                        else
                        {
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X)), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), (int)width, (int)height), this.sourceTexture, Color.White, 6 * direction.X * animTime, Vector2.UnitX * sourceTexture.Width / 2 + Vector2.UnitY * sourceTexture.Height / 2, SpriteEffects.None, 0);
                        }
                        break;
                    case "despair_rock":
                        // Body tiles use frame 0. In each column, a stalactite (frame 1) sits
                        // above the top edge and a vertically flipped copy below the bottom edge.
                        for (int x = 0; x < width / 32; x++)
                        {
                            for (int y = 0; y < height / 32; y++)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32, 32, 32), this.sourceTextureList[0], Color.White);
                            }
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 32, 32, 32), this.sourceTextureList[1], Color.White);
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.FlipVertically, 0);
                        }
                        break;
                    case "volcanic_rock":
                        for (int x = 0; x < width / 32; x++)
                        {
                            for (int y = 0; y < height / 32; y++)
                            {
                                // Tiles are drawn at layer depth 0.5 with no rotation.
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32, 32, 32), this.sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, .5f);
                            }
                        }
                        break;
                    case "girderX":
                        for (int x = 0; x < width / 32; x++)
                        {
                            for (int y = 0; y < 2; y++)
                            {
                                // Two fixed rows are drawn regardless of height. Source tiles sit
                                // 34 px apart, and tile x uses source column x % 4, so x = 5 takes
                                // the tile 34 px right of sourceTexture's left edge. Everything is
                                // drawn one pixel higher.
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32 - 1, 32, 32), new Rectangle(sourceTexture.X + x % 4 * 34, sourceTexture.Y + y * 34, 32, 32), Color.White);
                            }
                        }
                        break;
                    case "girder":
                        // Four girder tiles span the 128 px body, 16 px above its centre. Their
                        // frames are 0 and 1, then 1 and 0 flipped horizontally, so the girder
                        // mirrors about its middle.
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - 16, 32, 32), this.sourceTextureList[0], Color.White);
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - 16, 32, 32), this.sourceTextureList[1], Color.White);
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - 16, 32, 32), this.sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - 16, 32, 32), this.sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);

                        // The hook halves (frames 2 and 3) sit right above the girder.
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - 48, 32, 32), this.sourceTextureList[2], Color.White);
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - 48, 32, 32), this.sourceTextureList[3], Color.White);
                        // The track (frame 4, plus a mirrored copy) sits at Y − height + 16. The
                        // body's centre is 16 px above the region's bottom, so that is the
                        // region's top.
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height + 16, 32, 32), this.sourceTextureList[4], Color.White);
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height + 16, 32, 32), this.sourceTextureList[4], Color.White, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);

                        // Cable tiles fill the gap between track and hook. A height of 256 gives
                        // 256/32 − 3 = 5 tiles in rows 1–5, ending where the hook starts at Y −
                        // 48.
                        for (int x = 0; x < height / 32 - 3; x++)
                        {
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height + 16 + 32 * (x + 1), 32, 32), this.sourceTextureList[5], Color.White);
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height + 16 + 32 * (x + 1), 32, 32), this.sourceTextureList[5], Color.White, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);
                        }
                        break;
                    case "lavalake":
                        // Surface strips of 160 by 32 run along the lake's rotated top edge. Strip
                        // x sits (x × 160 − width/2) along the rotated horizontal and (31 +
                        // height/2) above the centre along the rotated vertical. At rotation 0 it
                        // starts 31 px above the region top, overlapping it by a pixel. Frames
                        // cycle as (x + animFrame) % 7, so a 480 px lake with animFrame 5 shows
                        // frames 5, 6 and 0.
                        for (int x = 0; x < width / 160; x++)
                        {
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(loopbody.Position.X) + Math.Cos(rotation) * (x * 160 - region.Width / 2) + Math.Sin(rotation) * (31 + region.Height / 2)), (int)(ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - Math.Cos(rotation) * (31 + region.Height / 2) + Math.Sin(rotation) * (x * 160 - region.Width / 2)), 160, 32), this.sourceTextureList[(x + animFrame) % 7], Color.White, rotation, Vector2.Zero, SpriteEffects.None, .24f);
                        }
                        // The lava fill (frame 7) is centred on the body with an origin of half
                        // its source size and turned by the same angle.
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X), (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y), region.Width, region.Height), this.sourceTextureList[7], Color.White, rotation, Vector2.UnitX * sourceTextureList[7].Width / 2 + Vector2.UnitY * sourceTextureList[7].Height / 2, SpriteEffects.None, .24f);
                        if (animTime > 0.2f)
                        {
                            animFrame++;
                            // animFrame runs 0 to 6 for the lake.
                            if (animFrame == 7)
                            {
                                animFrame = 0;
                            }
                            animTime = 0;
                        }
                        break;
                    case "lava_geyser":
                        // The bob runs from −5 to 5 px: levelTime 0.314 gives sin(1.57) ≈ 1 and an
                        // offset of 5.
                        offset = (int)(Math.Sin(levelTime * 5f) * 5);
                        // Column tiles (frame 1) rise from the bottom, leaving the top two slots
                        // free.
                        for (int x = 0; x < region.Height / 32 - 2; x++)
                        {
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + region.Height / 2 - (x + 1) * 32 + offset, 32, 32), this.sourceTextureList[1], Color.White, 0, Vector2.Zero, SpriteEffects.None, .76f);
                        }

                        // The top loops over frames 3–7. animFrame starts at 0, so frames 0, 1 and
                        // 2 appear there during the first 0.6 s before the loop settles.
                        if (animTime > 0.2f)
                        {
                            animFrame++;
                            if (animFrame == 8)
                            {
                                animFrame = 3;
                            }
                            animTime = 0;
                        }
                        // The base (frame 0) takes the bottom slot and the neck (frame 2) sits
                        // just below the top. Every geyser part shares the bob offset and layer
                        // 0.76.
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + region.Height / 2 - 32 + offset, 32, 32), this.sourceTextureList[0], Color.White, 0, Vector2.Zero, SpriteEffects.None, .76f);
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - region.Height / 2 + 32 + offset, 32, 32), this.sourceTextureList[2], Color.White, 0, Vector2.Zero, SpriteEffects.None, .76f);
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - region.Height / 2 + offset, 32, 32), this.sourceTextureList[animFrame], Color.White, 0, Vector2.Zero, SpriteEffects.None, .76f);
                        break;
                    case "column":
                        for (int x = 0; x < width / 32; x++)
                        {
                            // In each column, a flipped end cap goes on top, an unflipped one at
                            // the bottom, and frame 0 fills the height/32 − 2 rows between them.
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.FlipVertically, 0f);
                            spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2 - 32, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.None, 0f);
                            for (int y = 0; y < height / 32 - 2; y++)
                            {
                                // Side spikes are drawn only while x is 0, so each side gets a
                                // single column of them, turned a quarter turn about their
                                // top-left corner.
                                if (leftHazard && x == 0)
                                {
                                    spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32, 32, 32), this.sourceTextureList[2], Color.White, loopbody.body.Rotation + (float)Math.PI / 2, Vector2.Zero, SpriteEffects.None, 0f);
                                }
                                if (rightHazard && x == 0)
                                {
                                    spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32, 32, 32), this.sourceTextureList[2], Color.White, loopbody.body.Rotation - (float)Math.PI / 2, Vector2.Zero, SpriteEffects.None, 0f);
                                }
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + (y + 1) * 32, 32, 32), this.sourceTextureList[0], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.None, 0f);
                            }
                            // Top and bottom spikes repeat for every column, flipped so their
                            // points face outward.
                            if (topHazard)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 32, 32, 32), this.sourceTextureList[2], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.FlipVertically, 0f);
                            }
                            if (bottomHazard)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[2], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.None, 0f);
                            }
                        }
                        break;
                    case "shadow":
                        for (int x = 0; x < width / 32; x++)
                        {
                            for (int y = 0; y < height / 32; y++)
                            {
                                if (leftHazard && x == 0)
                                {
                                    // With the 16, 16 origin, the extra 16 px centres each 32 px
                                    // tile, so the left spikes fill the 32 px just outside the
                                    // left edge.
                                    spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 - 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32 + 16, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation - (float)Math.PI / 2, new Vector2(16, 16), SpriteEffects.None, 0f);
                                }
                                if (rightHazard && x == 0)
                                {
                                    spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 + 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32 + 16, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation + (float)Math.PI / 2, new Vector2(16, 16), SpriteEffects.None, 0f);
                                }
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32, 32, 32), this.sourceTextureList[0], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.None, 0f);
                            }
                            if (topHazard)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 32, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.None, 0f);
                            }
                            if (bottomHazard)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.FlipVertically, 0f);
                            }
                        }
                        break;
                    case "spikes":
                        for (int x = 0; x < width / 32; x++)
                        {
                            for (int y = 0; y < height / 32; y++)
                            {
                                if (leftHazard && x == 0)
                                {
                                    spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 - 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32 + 16, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation - (float)Math.PI / 2, new Vector2(16, 16), SpriteEffects.None, 0f);
                                }
                                if (rightHazard && x == 0)
                                {
                                    spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 + 16, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 + y * 32 + 16, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation + (float)Math.PI / 2, new Vector2(16, 16), SpriteEffects.None, 0f);
                                }
                                // Unlike the other keys, spike tiles are offset from the body
                                // centre itself: the 16, 16 origin puts the centre of tile (0, 0)
                                // on it. They turn by the rotation field, set by setTrigger or the
                                // property, rather than by the body.
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + y * 32, 32, 32), this.sourceTextureList[0], Color.White, rotation, new Vector2(16, 16), SpriteEffects.None, 0f);
                            }
                            if (topHazard)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 32, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.None, 0f);
                            }
                            if (bottomHazard)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + x * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[1], Color.White, loopbody.body.Rotation, Vector2.Zero, SpriteEffects.FlipVertically, 0f);
                            }
                        }
                        break;

                    case "eagle":
                        // The eagle faces along its horizontal velocity, and a negative X flips
                        // it.
                        if (loopbody.body.LinearVelocity.X < 0)
                        {
                            effects = SpriteEffects.FlipHorizontally;
                        }
                        else
                        {
                            effects = SpriteEffects.None;
                        }
                        // Timeline: up to 0.15 s draws pose 0 (frames 0–7) with the first wing-up
                        // row, and up to 0.3 s pose 1 (8–15) with the second wing-up row. Up to
                        // 0.45 s draws pose 2 (16–23), and up to 0.65 s pose 3 (24–31) with the
                        // wing-down row below. Pose 2 runs up to 0.8 s and pose 1 up to 0.95 s,
                        // and then the timer restarts.
                        if (animTime < 0.15f)
                        {
                            // Each pose is 4 × 2 tiles at index hx + 4·hy. Row hy = 1 is drawn 32
                            // px above row 0, whose top is the body top, 8 px above the centre
                            // since height is 16.
                            for (int hx = 0; hx < 4; hx++)
                            {
                                for (int hy = 0; hy < 2; hy++)
                                {
                                    if (effects == SpriteEffects.None)
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + hx * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                    else
                                    {
                                        // When flipped, columns are laid out from the right edge
                                        // so the whole picture mirrors. With width 128, hx = 0
                                        // lands at X + 32 instead of X − 64.
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - (hx + 1) * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                }
                            }
                            if (effects == SpriteEffects.None)
                            {
                                // The wing-up row sits 64 px above the body top, over the two pose
                                // rows.
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[32], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[33], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[34], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                            else
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[32], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[33], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 96, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[34], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                        }
                        else if (animTime < 0.3f)
                        {
                            for (int hx = 0; hx < 4; hx++)
                            {
                                for (int hy = 0; hy < 2; hy++)
                                {
                                    if (effects == SpriteEffects.None)
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + hx * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 8], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - (hx + 1) * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 8], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                }
                            }
                            if (effects == SpriteEffects.None)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[35], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[36], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[37], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                            else
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[35], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[36], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 96, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[37], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                        }
                        else if (animTime < 0.45f)
                        {
                            for (int hx = 0; hx < 4; hx++)
                            {
                                for (int hy = 0; hy < 2; hy++)
                                {
                                    if (effects == SpriteEffects.None)
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + hx * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 16], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - (hx + 1) * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 16], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                }
                            }
                        }
                        else if (animTime < 0.65f)
                        {
                            for (int hx = 0; hx < 4; hx++)
                            {
                                for (int hy = 0; hy < 2; hy++)
                                {
                                    if (effects == SpriteEffects.None)
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + hx * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 24], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - (hx + 1) * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 24], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                }
                            }
                            if (effects == SpriteEffects.None)
                            {
                                // The wing-down row sits directly below the body.
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[38], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[39], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                            else
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[38], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) + (int)height / 2, 32, 32), this.sourceTextureList[39], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                        }
                        else if (animTime < 0.8f)
                        {
                            for (int hx = 0; hx < 4; hx++)
                            {
                                for (int hy = 0; hy < 2; hy++)
                                {
                                    if (effects == SpriteEffects.None)
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + hx * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 16], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - (hx + 1) * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 16], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                }
                            }
                        }
                        else if (animTime < 0.95f)
                        {
                            for (int hx = 0; hx < 4; hx++)
                            {
                                for (int hy = 0; hy < 2; hy++)
                                {
                                    if (effects == SpriteEffects.None)
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + hx * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 8], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - (hx + 1) * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 8], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                }
                            }
                            if (effects == SpriteEffects.None)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[35], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[36], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[37], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                            else
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[35], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[36], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 96, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[37], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                        }
                        else
                        {
                            // Reached once animTime passes 0.95 s. It draws pose 1 for this one
                            // frame and restarts the cycle.
                            for (int hx = 0; hx < 4; hx++)
                            {
                                for (int hy = 0; hy < 2; hy++)
                                {
                                    if (effects == SpriteEffects.None)
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + hx * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 8], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - (hx + 1) * 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - hy * 32, 32, 32), this.sourceTextureList[hx + 4 * hy + 8], Color.White, 0f, Vector2.Zero, effects, .73f);
                                    }
                                }
                            }
                            if (effects == SpriteEffects.None)
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[35], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[36], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2 + 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[37], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                            else
                            {
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 32, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[35], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[36], Color.White, 0f, Vector2.Zero, effects, .73f);
                                spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) + (int)width / 2 - 96, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2 - 64, 32, 32), this.sourceTextureList[37], Color.White, 0f, Vector2.Zero, effects, .73f);
                            }
                            animTime = 0;
                        }
                        break;
                    case "cloud":
                        // The 128 by 64 cloud sprite starts 64 px left of and 24 px above the body
                        // centre, enclosing the 112 by 26 body.
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - 64, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - 24, 128, 64), this.sourceTexture, Color.White, 0f, Vector2.Zero, effects, .73f);
                        break;
                    default:
                        // A single sprite stretched over width by height, with the flipHor effect
                        // applied.
                        spriteBatch.Draw(worldTextureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(loopbody.Position.X) - (int)width / 2, (int)ConvertUnits.ToDisplayUnits(loopbody.Position.Y) - (int)height / 2, (int)width, (int)height), this.sourceTexture, Color.White, 0f, Vector2.Zero, effects, 0f);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the object to its start for a restart. Timers, drop and trigger are cleared, but
        /// stall flags and animTime are left as they are.
        /// </summary>
        public void Reset()
        {
            // Stops the rockfall or explosion sound if it is still playing.
            if (soundEffectInstance != null)
            {
                soundEffectInstance.Stop();
            }
            
            // The body is a sensor while it is moved back and its velocities are cleared, and
            // becomes solid again below unless deathable.
            loopbody.body.IsSensor = true;
            loopbody.Position = startPosition;
            loopbody.body.ResetDynamics();
            loopbody.body.Enabled = true;
            apexTime = 0;
            levelTime = 0;
            dropTime = 0f;
            drop = false;
            triggeredTime = 0;
            triggered = false;
            prismJoint.MotorEnabled = true;
            // The motor stays on at zero so the body holds still. Idle restarts it after
            // initialDelay (except for dropout objects), and Untriggered restarts it after a ray
            // hit.
            prismJoint.MotorSpeed = 0;
            // The chosen state depends only on whether a trigger was set, so spikes without
            // setTrigger restart in Idle.
            if (triggerStart != triggerEnd)
            {
                this.platformState = PlatformStateEnum.Untriggered;
            }
            else
            {
                this.platformState = PlatformStateEnum.Idle;
            }
            if (!deathable)
            {
                loopbody.body.IsSensor = false;
            }

            // Every sound region is switched off before any is switched back on, so one that was
            // already enabled still passes through a disabled state.
            if (sfx != null)
            {
                sfx.Enabled = false;
            }
            if (apexsfx != null)
            {
                apexsfx.Enabled = false;
            }
            if (foresfx != null)
            {
                foresfx.Enabled = false;
            }
            if (backsfx != null)
            {
                backsfx.Enabled = false;
            }
            if (sfx != null)
            {
                sfx.Enabled = true;
            }
            if (apexsfx != null)
            {
                apexsfx.Enabled = true;
            }
            if (foresfx != null)
            {
                foresfx.Enabled = true;
            }
            if (backsfx != null)
            {
                backsfx.Enabled = true;
            }
        }

        /// <summary>
        /// Returns true if any fixture along the segment has CollisionCategories exactly equal to
        /// Cat2. It is an equality test, so a fixture in Cat2 plus another category does not count.
        /// Returning the hit fraction clips the ray there, and returning 1 lets it continue, as
        /// Farseer's ray-cast callback expects.
        /// </summary>
        public bool castRay(World world, Vector2 v2_start, Vector2 v2_end)
        {
            b_ray_collides = false;

            world.RayCast((f, p, n, fr) =>
            {
                if (f.CollisionCategories == Category.Cat2)
                {
                    b_ray_collides = true;
                    return fr;
                }
                return 1;
            }, v2_start, v2_end);

            if (b_ray_collides == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets triggered on a hit and never clears it; BackMotion and Reset do that.
        /// </summary>
        public virtual void pingContacts(World world)
        {
            if (castRay(world, triggerStart, triggerEnd))
            {
                triggered = true;
            }
        }

        /// <summary>
        /// Switches the body and the joint motor together. Setting it true does not change
        /// platformState or motor speed, and it needs setApices to have run.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return loopbody.Enabled;
            }
            set
            {
                loopbody.Enabled = value;
                prismJoint.MotorEnabled = value;
            }
        }

        /// <summary>
        /// Lets other code shift the clock that initialDelay and the geyser bob read.
        /// </summary>
        public float LevelTime
        {
            get
            {
                return this.levelTime;
            }
            set
            {
                this.levelTime = value;
            }
        }

        /// <summary>
        /// Name given at construction; nothing in this class reads it.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }
    }
}
