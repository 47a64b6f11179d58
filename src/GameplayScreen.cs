/*
 * Runs one playable level. The constructor creates the physics world. LoadContent loads the
 * world's sheets, name-to-rectangle tables and sounds, then reads the tile map. Map object layers
 * become exits, lights, souls, hazards and moving platforms. Ground tiles become closed collision
 * loops and shadow hulls through BuildCollisionShapeFromLayer, CompileEdgeList and
 * ShapeFromEdgeList. Each frame, Update steps the world and the objects, and HandleInput drives
 * only the active character and the camera. Draw renders parallax, tile layers, the light map,
 * characters, the HUD and the world 0 level 0 intro in back-to-front depth order. Fields such as
 * levelTimer, angle, leftStick, visibleArea and intro carry state between these methods.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.DebugViews;
using FuncWorks.XNA.XTiled;
using Nuclex.Input;
using EasyStorage;

using Krypton;
using Krypton.Lights;

#endregion

namespace Afterdeath
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    public class GameplayScreen : GameScreen
    {
        #region Fields

        // debug rotation
        float rotation;
        /// <summary>
        /// Stick angle in radians. Draw computes it from leftStick and uses it to rotate Death's
        /// guide line. Update passes it to the tutors, so Update always works with the value from
        /// the previous Draw.
        /// </summary>
        double angle;
        /// <summary>
        /// Pixel offset of the on-screen thumbstick knob from its base. Draw sets it to a vector of
        /// length 18 in the stick's direction, or to zero inside the 0.2 dead zone.
        /// </summary>
        Vector2 knobOffset;
        /// <summary>
        /// HandleInput stores the left stick here each input poll. Draw reads it later in the same
        /// frame to derive angle and knobOffset. The eye light and the guide line compare its
        /// components against 0.15 and 0.2.
        /// </summary>
        Vector2 leftStick;

        // debug fonts and configuration variables
        ContentManager content;
        SpriteFont gameFont;
        SpriteFont smallGameFont;
        /// <summary>
        /// DebugDraw rewrites this every frame from the J key. While it is true, Draw skips
        /// lighting, parallax and tile layers, renders the Farseer debug view instead, and prints
        /// the active character's ground, wall and activity state.
        /// </summary>
        protected bool debug = false;
        /// <summary>
        /// Gates the level title card in Draw. selectCharacter clears it, and LoadContent calls
        /// selectCharacter, so after loading it becomes true again only when the intro ends. Draw
        /// clears it once levelTimer passes 4 seconds.
        /// </summary>
        bool firstRun = true;

        // debug visualization objects
        DebugViewXNA debugView;
        /// <summary>
        /// Orthographic projection in simulation units covering the viewport, built at the end of
        /// LoadContent. The debug view pairs it with the camera's sim-unit transform. With 32
        /// pixels per unit, a 1280 by 720 viewport spans 40 by 22.5 units.
        /// </summary>
        Matrix projection;

        // XNA rendering
        SpriteBatch spriteBatch;

        // Camera2d
        Camera2D camera;
        /// <summary>
        /// Top-left corner of the level in pixels, always zero. Together with cameraBoundMax it is
        /// passed to the camera, the characters, the moving objects and the spawners as the
        /// playable extent.
        /// </summary>
        protected Vector2 cameraBoundMin;
        /// <summary>
        /// Level size in pixels: map width and height in tiles times the tile size. A 100 by 30 map
        /// of 32-pixel tiles gives (3200, 960).
        /// </summary>
        protected Vector2 cameraBoundMax;
        /// <summary>
        /// World-space rectangle the camera shows, recomputed at the start of every Draw. Parallax,
        /// HUD and cutscene positions are offsets from it. Update passes it to impulse objects, so
        /// they see the view from the previous Draw.
        /// </summary>
        Rectangle visibleArea;

        // Physics Manager
        World world;

        // Tiled Map
        Map map;
        /// <summary>
        /// Content path of the map asset that LoadContent loads.
        /// </summary>
        protected string level;
        /// <summary>
        /// Title text drawn by the opening card in Draw.
        /// </summary>
        protected string levelname;
        /// <summary>
        /// Level index within the world. It selects level-specific behaviour such as the intro, the
        /// stars backdrop and the scripted walk-in, and it also sets the guide line's opacity.
        /// </summary>
        int selectedLevel;
        /// <summary>
        /// World index. It picks the world sheet, backgrounds, texture table, boulder texture,
        /// ambient light colour and the point at which the light map is drawn.
        /// </summary>
        int selectedWorld;
        /// <summary>
        /// These three hold indices into map.ObjectLayers, found by name in LoadContent. Draw
        /// iterates those layers for parallax images, and a value stays 0 when no layer of that
        /// name exists.
        /// </summary>
        int farLayer;
        int distantLayer;
        int nearLayer;
        /// <summary>
        /// Tile layers named Static and Dynamic. Both are passed to BuildCollisionShapeFromLayer,
        /// which reads layer.Tiles, so a map needs both layers.
        /// </summary>
        TileLayer staticLayer;
        TileLayer dynamicLayer;
        /// <summary>
        /// Source tile table of the map. A placed tile's SourceID indexes it to read the tile's
        /// tileType and corner properties during collision building.
        /// </summary>
        Tile[] tileset;
        List<float> charRangeList = new List<float>();

        // Textures
        protected int characterHeight = 92;
        protected int characterWidth = 30;
        Texture2D blank;
        Texture2D white;
        Texture2D background;
        Texture2D sheetCommon;
        Texture2D sheetWorld;
        Texture2D thumbstick;
        Texture2D thumbstickbase;
        Texture2D glow;
        /// <summary>
        /// One Random instance handed to every object constructor that takes one, so all their
        /// random choices come from a single sequence.
        /// </summary>
        Random random = new Random();
        List<Vector2> positionList = new List<Vector2>();
        /// <summary>
        /// Spawn position in pixels. It stays (50, 50) when the map has no Spawn layer. Every
        /// character constructor and the initial character and eye lights use it.
        /// </summary>
        Vector2 spawn = new Vector2(50,50);

        // Overlays
        List<Color> overlayColorList = new List<Color>();
        List<Rectangle> overlayRectList = new List<Rectangle>();
        Color overlayColor;
        Rectangle overlayRect;

        // Souls and Abilities
        bool soulEnabled = false;
        /// <summary>
        /// Set in LoadContent for world 0 level 0 only. While it is true, HandleInput ignores
        /// input, Update only advances the timer and the world, and Draw plays the cutscene until
        /// levelTimer passes 13 seconds.
        /// </summary>
        bool intro = false;
        bool outro = false;
        /// <summary>
        /// Latch that makes the explosion sound play once during the 4.7 to 5.0 second window, even
        /// though Draw runs many times inside that window.
        /// </summary>
        bool explosionSoundPlayed;
        /// <summary>
        /// Pixel position of the moving sprite in the intro. It is pinned until 6 seconds and then
        /// shifted 4.5 pixels per Draw call, so its speed depends on the frame rate.
        /// </summary>
        Vector2 introPosition;
        /// <summary>
        /// Characters already constructed in this level. selectCharacter checks it to re-enable an
        /// existing object instead of constructing a new one.
        /// </summary>
        List<int> activeCharacterList = new List<int>();
        /// <summary>
        /// LoadContent fills this with 0 to n-1, one entry per Characters value, so indexing it by
        /// a selection yields that same number. It is also handed to the pause menu.
        /// </summary>
        List<int> unlockedCharacterList = new List<int>();

        // Characters
        int character;
        /// <summary>
        /// The character that HandleInput, Draw, replayLevel and levelComplete dispatch to. Until
        /// selectCharacter runs, it holds the enum's default value.
        /// </summary>
        Characters activeCharacter;
        Death death;
        AllSeeingEye eye;
        DeadIcarus icarus;
        TheTraveler traveler;
        CaptainBuzzkill buzzkill;
        /// <summary>
        /// Built from the first Character object layer only. The intro's explosion sound and
        /// levelComplete for CaptainBuzzkill reach through it without a null check, so those paths
        /// need that layer.
        /// </summary>
        CharacterController charController;

        // Hazards and Objects
        LoopPhysicsObject loopObject;
        ExitObject exitObject;
        SoulObject soulObject;
        ImpulseObject jumpPad;
        DirectedForceObject updraft;
        MovingObject movingObject;
        OscillatingObject oscillatingObject;
        SFXRegion SFXObject;
        ShadowHull movingObjectShadow;
        SpawnObject spawnObject;
        HandHazard handHazard;
        VikingHazard vikingHazard;
        SpringBoard springBoard;
        Pendulum pendulum;
        Minotaur minotaur;
        Shambler shambler;
        StaticAnimation staticAnimation;
        Tutor tutor;

        // Gamestate
        bool nokeyboard = false;
        /// <summary>
        /// levelTimer value at the last Space press, used for the 5-second message window.
        /// </summary>
        float keyboardTimer;
        /// <summary>
        /// True on a poll where the pad reads disconnected but the input state records it as
        /// previously connected. That condition opens the pause menu.
        /// </summary>
        bool gamePadDisconnected;

        // Lists
        List<DirectedForceObject> forceObjects = new List<DirectedForceObject>();
        List<ImpulseObject> impulseObjects = new List<ImpulseObject>();
        List<MovingObject> movingObjects = new List<MovingObject>();
        /// <summary>
        /// Shadow hulls paired by list index with movingObjects. Update moves hull i to the body of
        /// moving object i every frame.
        /// </summary>
        List<ShadowHull> movingObjectShadows = new List<ShadowHull>();
        List<OscillatingObject> oscillatingObjects = new List<OscillatingObject>();
        List<SFXRegion> SFXObjects = new List<SFXRegion>();
        List<SpawnObject> spawnObjects = new List<SpawnObject>();
        List<Pendulum> pendulums = new List<Pendulum>();
        List<HandHazard> handHazards = new List<HandHazard>();
        List<VikingHazard> vikingHazards = new List<VikingHazard>();
        List<SpringBoard> springboards = new List<SpringBoard>();
        List<Minotaur> minotaurs = new List<Minotaur>();
        List<Shambler> shamblers = new List<Shambler>();
        List<StaticAnimation> staticAnimations = new List<StaticAnimation>();
        List<Tutor> tutors = new List<Tutor>();
        /// <summary>
        /// Animation frames for hand-style tile hazards. World 0 loads six: hand1 uses 0 to 2 and
        /// hand2 uses 3 to 5. World 3 loads three lava-fall frames, which lavafall tiles take as 0
        /// to 2.
        /// </summary>
        List<Texture2D> handHazardTextures = new List<Texture2D>();
        /// <summary>
        /// Source rectangles for Death on the common sheet. Index 0 is also drawn as the still
        /// figure in the intro.
        /// </summary>
        List<Rectangle> deathTextures = new List<Rectangle>();
        List<Rectangle> eyeTextures = new List<Rectangle>();
        List<Rectangle> travelerTextures = new List<Rectangle>();
        List<Rectangle> buzzkillTextures = new List<Rectangle>();
        /// <summary>
        /// Queue of springboard anchor sides. CompileEdgeList appends to it in tile scan order, and
        /// ShapeFromEdgeList consumes it from the front, one entry per springboard loop.
        /// </summary>
        protected List<string> anchorList = new List<string>();
        /// <summary>
        /// Whole textures keyed by the names that Far, Distant and Near map objects use, plus the
        /// intro's images. A map object whose name has no entry is simply not drawn.
        /// </summary>
        Dictionary<string, Texture2D> backgroundList = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Source rectangles on the world or common sheet, keyed by name. Map objects, hazards and
        /// characters look them up. Dictionary.Add throws on a duplicate key, so each name can be
        /// added only once per load.
        /// </summary>
        Dictionary<string, Rectangle> textureLookup = new Dictionary<string, Rectangle>();
        /// <summary>
        /// Sounds keyed by the names that map objects refer to. Several keys share one SoundEffect.
        /// </summary>
        Dictionary<string, SoundEffect> soundEffectList = new Dictionary<string, SoundEffect>();
        List<SoundEffect> deathSoundEffectList = new List<SoundEffect>();
        List<SoundEffect> buzzkillSoundEffectList = new List<SoundEffect>();
        List<Song> despairMusic = new List<Song>();

        /// <summary>
        /// Passed through unchanged to LevelCompleteScreen when the level ends.
        /// </summary>
        List<int>[] pointerList;

        // Sounds
        SoundEffect squish1;
        SoundEffect jumppadSound;
        SoundEffect soulSound;
        SoundEffect soundEffect;

        /// <summary>
        /// Pixel offset added to a Light object's centre, read from the offset.X and offset.Y
        /// properties.
        /// </summary>
        Vector2 offset = Vector2.Zero;
        string musicFilename;
        
        // Debug lines
        Property cornerPosition;
        /// <summary>
        /// corner property of a diagonal neighbour. It decides whether an edge end is bevelled
        /// toward that neighbour.
        /// </summary>
        Property testcorner;
        /// <summary>
        /// Cleared at the start of each tile. The left or right check sets it when it adds a sloped
        /// edge, so the top and bottom checks do not add the same slope a second time.
        /// </summary>
        bool diagonalPlaced;

        // Pause
        float pauseAlpha;

        // Object textures
        Texture2D boulderTexture;
        Texture2D bouldervTexture;
        /// <summary>
        /// Scratch holders reused for every map property read in LoadContent and Draw. A value
        /// stays in place until the next read overwrites it.
        /// </summary>
        Dictionary<string, Property> objectProperties;
        Property objProp;

        // Object properties
        bool towardStart;
        bool loop;
        bool dropout;
        float speed;
        float apexDelay;
        float restitution;
        float friction;
        /// <summary>
        /// Seconds since the level, the current character or the replay started. resetLevel,
        /// deactivateCharacter and the end of the intro zero it. It drives the HUD timer, the title
        /// card, the scripted walk-in and the cutscene timeline, and it is reported on completion.
        /// </summary>
        float levelTimer;

        // Krypton lighting
        KryptonEngine krypton;
        /// <summary>
        /// 512-pixel point-light texture shared by every light this screen creates.
        /// </summary>
        Texture2D mLightTexture;
        Light2D light;
        /// <summary>
        /// Narrow beam with a 0.3-radian field of view. It follows AllSeeingEye and points where
        /// that character aims while the stick is deflected.
        /// </summary>
        Light2D eyeLight;
        /// <summary>
        /// Full-circle light that HandleInput moves to whichever character is active.
        /// </summary>
        Light2D characterLight;
        /// <summary>
        /// Gold light placed at the exit's centre.
        /// </summary>
        Light2D exitLight;
        /// <summary>
        /// Scratch values for the Light layer, reset to their defaults for each light unless a map
        /// property overrides them.
        /// </summary>
        float lightRange, lightAngle, lightFOV, lightIntensity;
        Color lightColor;

        // Other values for reference
        Color backgroundColor;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen(int selectedWorld, int selectedLevel, string levelname, string level, Color backgroundColor, Vector2 gravity, KryptonEngine krypton, List<int>[] pointerList, string musicFilename, int character)
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            this.selectedLevel = selectedLevel;
            this.selectedWorld = selectedWorld;
            this.level = level;
            this.levelname = levelname;
            this.backgroundColor = backgroundColor;

            // The world is created here, before LoadContent, so every body built there shares it.
            // The 32 ratio makes one simulation unit equal 32 display pixels, so a 32-pixel tile
            // is 1 unit and a 12-pixel radius is 0.375 units.
            world = new World(gravity);
            ConvertUnits.SetDisplayUnitToSimUnitRatio(32.0f);

            // The engine is not created here. UnloadContent only empties its lights and hulls.
            this.krypton = krypton;
            this.pointerList = pointerList;

            this.musicFilename = musicFilename;
            this.character = character;
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Creates the content manager once per screen instance. UnloadContent unloads it,
            // which releases every asset loaded through it.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Turns on Farseer's diagnostic timing so the debug panel appended below has figures
            // to show.
            Settings.EnableDiagnostics = true;
            
            // The debug view shows shapes, joints, contacts, centres of mass and bounding boxes.
            // Draw renders it only while debug is true.
            debugView = new DebugViewXNA(world);
            {
                debugView.AppendFlags(DebugViewFlags.Shape);
                debugView.AppendFlags(DebugViewFlags.DebugPanel);
                debugView.AppendFlags(DebugViewFlags.Joint);
                debugView.AppendFlags(DebugViewFlags.ContactPoints);
                debugView.AppendFlags(DebugViewFlags.CenterOfMass);
                debugView.AppendFlags(DebugViewFlags.AABB);
                debugView.DefaultShapeColor = Color.White;
                debugView.SleepingShapeColor = Color.DarkGray;
            }

            debugView.LoadContent(this.ScreenManager.GraphicsDevice, content);

            gameFont = content.Load<SpriteFont>("gamefont");
            smallGameFont = content.Load<SpriteFont>("smallgamefont");

            sheetCommon = content.Load<Texture2D>("sheet_common");
            thumbstick = content.Load<Texture2D>("thumbstick");
            thumbstickbase = content.Load<Texture2D>("thumbstickbase");
            glow = content.Load<Texture2D>("glow");
            
            // Per-world assets: the world sheet, the parallax backgrounds and the
            // name-to-rectangle entries that map objects look up. Each world adds the four jump
            // pad rectangles itself. A world index outside 0 to 5 loads no world sheet.
            switch(selectedWorld)
            {
                // Load the sheet and background
                case 0:
                    sheetWorld = content.Load<Texture2D>("Levels\\0\\sheet_despair");
                    backgroundList.Add("distant1", content.Load<Texture2D>("distant1"));
                    backgroundList.Add("hyperopia1", content.Load<Texture2D>("hyperopia1"));
                    backgroundList.Add("hyperopia2", content.Load<Texture2D>("hyperopia2"));
                    backgroundList.Add("myopia1", content.Load<Texture2D>("myopia1"));
                    backgroundList.Add("myopia2", content.Load<Texture2D>("myopia2"));
                    backgroundList.Add("myopia3", content.Load<Texture2D>("myopia3"));
                    backgroundList.Add("myopia4", content.Load<Texture2D>("myopia4"));
                    backgroundList.Add("peak4", content.Load<Texture2D>("peak_4"));
                    backgroundList.Add("peak6", content.Load<Texture2D>("peak_6"));
                    // Only world 0 level 0 loads the cutscene images, and this branch is also what
                    // switches the intro on.
                    if(selectedLevel == 0)
                    {
                        backgroundList.Add("laira", content.Load<Texture2D>("lair1a"));
                        backgroundList.Add("lairb", content.Load<Texture2D>("lair1b"));
                        backgroundList.Add("throne", content.Load<Texture2D>("throne"));
                        backgroundList.Add("scythe", content.Load<Texture2D>("scythe"));
                        backgroundList.Add("exit", content.Load<Texture2D>("exit"));
                        backgroundList.Add("exit1", content.Load<Texture2D>("exit1"));
                        backgroundList.Add("explosion", content.Load<Texture2D>("explosion"));
                        intro = true;
                    }

                    handHazardTextures.Add(content.Load<Texture2D>("hand1-1"));
                    handHazardTextures.Add(content.Load<Texture2D>("hand1-2"));
                    handHazardTextures.Add(content.Load<Texture2D>("hand1-3"));
                    handHazardTextures.Add(content.Load<Texture2D>("hand2-1"));
                    handHazardTextures.Add(content.Load<Texture2D>("hand2-2"));
                    handHazardTextures.Add(content.Load<Texture2D>("hand2-3"));

                    // Source rectangles on the world sheet. Most frames sit on a 34-pixel grid, 32
                    // pixels wide with a 2-pixel gap, for example jump pad frames at x = 272, 306,
                    // 340 and 374.
                    textureLookup.Add("jumpbottom1", new Rectangle(272,238,32,32));
                    textureLookup.Add("jumpbottom2", new Rectangle(306,238,32,32));
                    textureLookup.Add("jumptop1", new Rectangle(340,238,32,32));
                    textureLookup.Add("jumptop2", new Rectangle(374,238,32,32));
                    textureLookup.Add("boulder", new Rectangle(171,273,32,32));
                    textureLookup.Add("stone", new Rectangle(0,0,32,32));
                    textureLookup.Add("banshee", new Rectangle(137,274,32,64));
                    textureLookup.Add("blank", new Rectangle(646,646,32,32));
                    textureLookup.Add("water1a", new Rectangle(35,239,32,32));
                    textureLookup.Add("water1b", new Rectangle(69,239,32,32));
                    textureLookup.Add("water2a", new Rectangle(103,239,32,32));
                    textureLookup.Add("water2b", new Rectangle(137,239,32,32));
                    textureLookup.Add("minotaur_front", new Rectangle(1,409,64,96));
                    textureLookup.Add("minotaur_side1", new Rectangle(69,409,64,96));
                    textureLookup.Add("minotaur_side2", new Rectangle(137,409,64,96));
                    textureLookup.Add("wooden_raft", new Rectangle(1,239,32,32));
                    textureLookup.Add("updraft1", new Rectangle(35,273,32,64));
                    textureLookup.Add("updraft2", new Rectangle(69,273,32,64));
                    textureLookup.Add("updraft3", new Rectangle(103,273,32,64));
                    textureLookup.Add("vent", new Rectangle(171,239,32,32));
                    textureLookup.Add("despair_rock", new Rectangle(0,0,32,32));
                    textureLookup.Add("despair_stalact", new Rectangle(239,239,32,32));
                    textureLookup.Add("spark1", new Rectangle(408,170,32,32));
                    textureLookup.Add("spark2", new Rectangle(408,204,32,32));
                    textureLookup.Add("anvil1", new Rectangle(442,170,64,64));
                    textureLookup.Add("anvil2", new Rectangle(510,170,64,64));
                    textureLookup.Add("girderX", new Rectangle(0,340,128,64));
                    textureLookup.Add("girderstack1", new Rectangle(137,375,32,32));
                    textureLookup.Add("girderstack2", new Rectangle(171,375,32,32));
                    textureLookup.Add("cranehook1", new Rectangle(137,341,32,32));
                    textureLookup.Add("cranehook2", new Rectangle(171,341,32,32));
                    textureLookup.Add("track", new Rectangle(205,341,32,32));
                    textureLookup.Add("cable", new Rectangle(205,375,32,32));
                    textureLookup.Add("tutorific1x0", new Rectangle(273,477,128,96));
                    textureLookup.Add("tutorific1x1", new Rectangle(409,477,128,96));
                    textureLookup.Add("tutorific0x1", new Rectangle(273,579,128,96));
                    textureLookup.Add("tutorificRT", new Rectangle(409,579,128,96));
                    textureLookup.Add("fountain1a", new Rectangle(205,409,32,32));
                    textureLookup.Add("fountain1b", new Rectangle(273,409,32,32));
                    textureLookup.Add("fountain2a", new Rectangle(239,409,32,32));
                    textureLookup.Add("fountain2b", new Rectangle(307,409,32,32));
                    textureLookup.Add("fountain3a", new Rectangle(205,443,32,32));
                    textureLookup.Add("fountain3b", new Rectangle(273,443,32,32));
                    textureLookup.Add("fountain4a", new Rectangle(239,443,32,32));
                    textureLookup.Add("fountain4b", new Rectangle(307,443,32,32));
                    textureLookup.Add("column", new Rectangle(545,273,32,32));
                    textureLookup.Add("column_end", new Rectangle(545,307,32,32));
                    textureLookup.Add("spikes", new Rectangle(239,375,32,32));
                    textureLookup.Add("shambler1", new Rectangle(205,273,32,64));
                    textureLookup.Add("shambler2", new Rectangle(239,273,32,64));
                    textureLookup.Add("shambler3", new Rectangle(273,273,32,64));
                    textureLookup.Add("hand1a", new Rectangle(35,239,32,32));
                    textureLookup.Add("hand1b", new Rectangle(69,239,32,32));
                    textureLookup.Add("hand1c", new Rectangle(103,239,32,32));
                    textureLookup.Add("hand2a", new Rectangle(103,239,32,32));
                    textureLookup.Add("hand2b", new Rectangle(137,239,32,32));
                    textureLookup.Add("hand2c", new Rectangle(137,239,32,32));
                    textureLookup.Add("charon1", new Rectangle(680,238,256,96));
                    textureLookup.Add("charon2", new Rectangle(680,340,256,96));

                    break;
                case 1:
                    sheetWorld = content.Load<Texture2D>("Levels\\1\\sheet_valhalla");

                    backgroundList.Add("stars", content.Load<Texture2D>("stars"));
                    backgroundList.Add("cloud", content.Load<Texture2D>("cloud_valhalla1"));
                    backgroundList.Add("cloud2", content.Load<Texture2D>("cloud_valhalla2"));
                    backgroundList.Add("branch1", content.Load<Texture2D>("Tree1"));
                    backgroundList.Add("branch2", content.Load<Texture2D>("Tree2"));
                    backgroundList.Add("tower", content.Load<Texture2D>("Tower"));
                    backgroundList.Add("woodgrain", content.Load<Texture2D>("woodgrain"));
                    backgroundList.Add("mossy", content.Load<Texture2D>("mossy"));
                    backgroundList.Add("niddhogg", content.Load<Texture2D>("niddhogg"));

                    // The same jump pad keys as world 0. Each world case adds them separately
                    // because the dictionary is rebuilt for every load.
                    textureLookup.Add("jumpbottom1", new Rectangle(272,238,32,32));
                    textureLookup.Add("jumpbottom2", new Rectangle(306,238,32,32));
                    textureLookup.Add("jumptop1", new Rectangle(340,238,32,32));
                    textureLookup.Add("jumptop2", new Rectangle(374,238,32,32));
                    textureLookup.Add("arrows", new Rectangle(171,1,32,32));
                    textureLookup.Add("axis", new Rectangle(35,1,32,32));
                    textureLookup.Add("catapult1", new Rectangle(205,69,32,32));
                    textureLookup.Add("catapult2", new Rectangle(239,69,32,32));
                    textureLookup.Add("catapult3", new Rectangle(272,69,192,128));
                    textureLookup.Add("blade", new Rectangle(136,238,128,64));
                    textureLookup.Add("rope", new Rectangle(476,68,32,32));
                    textureLookup.Add("platform1", new Rectangle(409,35,32,32));
                    textureLookup.Add("platform2", new Rectangle(443,35,32,32));
                    textureLookup.Add("platform3", new Rectangle(477,35,32,32));
                    textureLookup.Add("platform4", new Rectangle(511,35,32,32));
                    textureLookup.Add("cloud1", new Rectangle(136,170,128,64));
                    textureLookup.Add("fire1", new Rectangle(612,340,64,64));
                    textureLookup.Add("fire2", new Rectangle(612,408,64,64));
                    textureLookup.Add("fire3", new Rectangle(612,476,64,64));
                    textureLookup.Add("viking_duel1_1", new Rectangle(0,102,128,96));
                    textureLookup.Add("viking_duel1_2", new Rectangle(0,204,128,96));
                    textureLookup.Add("viking_duel1_3", new Rectangle(0,306,128,96));
                    textureLookup.Add("viking_duel2_1", new Rectangle(0,408,128,96));
                    textureLookup.Add("viking_duel2_2", new Rectangle(0,510,128,96));
                    textureLookup.Add("viking_duel2_3", new Rectangle(0,612,128,96));
                    // World 1 reuses the boulder key with a 160-pixel region, so the key name
                    // means a different region in each world.
                    textureLookup.Add("boulder", new Rectangle(850,850,160,160));
                    textureLookup.Add("eagle1_1", new Rectangle(137,375,32,32));
                    textureLookup.Add("eagle1_2", new Rectangle(171,375,32,32));
                    textureLookup.Add("eagle1_3", new Rectangle(205,375,32,32));
                    textureLookup.Add("eagle1_4", new Rectangle(239,375,32,32));
                    textureLookup.Add("eagle1_5", new Rectangle(137,341,32,32));
                    textureLookup.Add("eagle1_6", new Rectangle(171,341,32,32));
                    textureLookup.Add("eagle1_7", new Rectangle(205,341,32,32));
                    textureLookup.Add("eagle1_8", new Rectangle(239,341,32,32));
                    textureLookup.Add("eagle1_up1", new Rectangle(137,307,32,32));
                    textureLookup.Add("eagle1_up2", new Rectangle(171,307,32,32));
                    textureLookup.Add("eagle1_up3", new Rectangle(205,307,32,32));
                    textureLookup.Add("eagle2_1", new Rectangle(137,477,32,32));
                    textureLookup.Add("eagle2_2", new Rectangle(171,477,32,32));
                    textureLookup.Add("eagle2_3", new Rectangle(205,477,32,32));
                    textureLookup.Add("eagle2_4", new Rectangle(239,477,32,32));
                    textureLookup.Add("eagle2_5", new Rectangle(137,443,32,32));
                    textureLookup.Add("eagle2_6", new Rectangle(171,443,32,32));
                    textureLookup.Add("eagle2_7", new Rectangle(205,443,32,32));
                    textureLookup.Add("eagle2_8", new Rectangle(239,443,32,32));
                    textureLookup.Add("eagle2_up1", new Rectangle(137,409,32,32));
                    textureLookup.Add("eagle2_up2", new Rectangle(171,409,32,32));
                    textureLookup.Add("eagle2_up3", new Rectangle(205,409,32,32));
                    textureLookup.Add("eagle3_1", new Rectangle(137,545,32,32));
                    textureLookup.Add("eagle3_2", new Rectangle(171,545,32,32));
                    textureLookup.Add("eagle3_3", new Rectangle(205,545,32,32));
                    textureLookup.Add("eagle3_4", new Rectangle(239,545,32,32));
                    textureLookup.Add("eagle3_5", new Rectangle(137,511,32,32));
                    textureLookup.Add("eagle3_6", new Rectangle(171,511,32,32));
                    textureLookup.Add("eagle3_7", new Rectangle(205,511,32,32));
                    textureLookup.Add("eagle3_8", new Rectangle(239,511,32,32));
                    textureLookup.Add("eagle4_1", new Rectangle(137,613,32,32));
                    textureLookup.Add("eagle4_2", new Rectangle(171,613,32,32));
                    textureLookup.Add("eagle4_3", new Rectangle(205,613,32,32));
                    textureLookup.Add("eagle4_4", new Rectangle(239,613,32,32));
                    textureLookup.Add("eagle4_5", new Rectangle(137,579,32,32));
                    textureLookup.Add("eagle4_6", new Rectangle(171,579,32,32));
                    textureLookup.Add("eagle4_7", new Rectangle(205,579,32,32));
                    textureLookup.Add("eagle4_8", new Rectangle(239,579,32,32));
                    textureLookup.Add("eagle4_down1", new Rectangle(137,647,32,32));
                    textureLookup.Add("eagle4_down2", new Rectangle(171,647,32,32));

                    break;
                case 2:
                    // World 2 adds no backgrounds, so its parallax layers draw nothing unless
                    // their object names match nothing else.
                    sheetWorld = content.Load<Texture2D>("Levels\\2\\sheet_shadows");

                    // All the information we need for shadows and the shadow worlds

                    textureLookup.Add("jumpbottom1", new Rectangle(272,238,32,32));
                    textureLookup.Add("jumpbottom2", new Rectangle(306,238,32,32));
                    textureLookup.Add("jumptop1", new Rectangle(340,238,32,32));
                    textureLookup.Add("jumptop2", new Rectangle(374,238,32,32));
                    textureLookup.Add("black", new Rectangle(35,1,32,32));
                    textureLookup.Add("star", new Rectangle(1,35,64,64));
                    textureLookup.Add("spikes", new Rectangle(103,1,32,32));

                    break;
                case 3:
                    sheetWorld = content.Load<Texture2D>("Levels\\3\\sheet_sucrose");

                    backgroundList.Add("happysun", content.Load<Texture2D>("Sun"));
                    backgroundList.Add("happypink", content.Load<Texture2D>("CloudPink"));
                    backgroundList.Add("happyblue", content.Load<Texture2D>("CloudBlue"));
                    backgroundList.Add("hillblue", content.Load<Texture2D>("Hill1Blue"));
                    backgroundList.Add("hillgreen", content.Load<Texture2D>("Hill1Green"));
                    backgroundList.Add("hillpink", content.Load<Texture2D>("Hill1Pink"));

                    // In world 3 the hand hazard list holds lava-fall frames, so lavafall tiles,
                    // which take entries 0 to 2, animate with these.
                    handHazardTextures.Add(content.Load<Texture2D>("lavafall1"));
                    handHazardTextures.Add(content.Load<Texture2D>("lavafall2"));
                    handHazardTextures.Add(content.Load<Texture2D>("lavafall3"));

                    textureLookup.Add("jumpbottom1", new Rectangle(272,238,32,32));
                    textureLookup.Add("jumpbottom2", new Rectangle(306,238,32,32));
                    textureLookup.Add("jumptop1", new Rectangle(340,238,32,32));
                    textureLookup.Add("jumptop2", new Rectangle(374,238,32,32));
                    textureLookup.Add("volcanic_rock", new Rectangle(1,1,32,32));
                    textureLookup.Add("candy1", new Rectangle(1,35,32,32));
                    textureLookup.Add("candy2", new Rectangle(35,35,32,32));
                    textureLookup.Add("candy3", new Rectangle(69,35,32,32));
                    textureLookup.Add("candy4", new Rectangle(103,35,32,32));
                    textureLookup.Add("candy5", new Rectangle(137,35,32,32));
                    textureLookup.Add("candy6", new Rectangle(171,35,32,32));
                    textureLookup.Add("lavafall1", new Rectangle(647,69,32,32));
                    textureLookup.Add("lavafall2", new Rectangle(647,103,32,32));
                    textureLookup.Add("lavafall3", new Rectangle(647,137,32,32));
                    textureLookup.Add("lavageyser1", new Rectangle(613,137,32,32));
                    textureLookup.Add("lavageyser2", new Rectangle(613,103,32,32));
                    textureLookup.Add("lavageyser3", new Rectangle(613,69,32,32));
                    textureLookup.Add("lavageyser4a", new Rectangle(477,35,32,32));
                    textureLookup.Add("lavageyser4b", new Rectangle(511,35,32,32));
                    textureLookup.Add("lavageyser4c", new Rectangle(545,35,32,32));
                    textureLookup.Add("lavageyser4d", new Rectangle(579,35,32,32));
                    textureLookup.Add("lavageyser4e", new Rectangle(613,35,32,32));
                    textureLookup.Add("lavalake1", new Rectangle(0,612,160,32));
                    textureLookup.Add("lavalake2", new Rectangle(160,612,160,32));
                    textureLookup.Add("lavalake3", new Rectangle(320,612,160,32));
                    textureLookup.Add("lavalake4", new Rectangle(480,612,160,32));
                    textureLookup.Add("lavalake5", new Rectangle(0,544,160,32));
                    textureLookup.Add("lavalake6", new Rectangle(160,544,160,32));
                    textureLookup.Add("lavalake7", new Rectangle(320,544,160,32));
                    textureLookup.Add("lava", new Rectangle(0,646,32,32));
                    textureLookup.Add("volcanic_boulder", new Rectangle(205,69,32,32));
                    textureLookup.Add("flame1", new Rectangle(375,35,32,68));
                    textureLookup.Add("flame2", new Rectangle(409,35,32,68));
                    textureLookup.Add("flame3", new Rectangle(443,35,32,68));
                    
                    break;
                case 4:
                    // Worlds 4 and 5 load only their sheet and the jump pad rectangles.
                    sheetWorld = content.Load<Texture2D>("Levels\\4\\sheet_distortion");
                    
                    textureLookup.Add("jumpbottom1", new Rectangle(272,238,32,32));
                    textureLookup.Add("jumpbottom2", new Rectangle(306,238,32,32));
                    textureLookup.Add("jumptop1", new Rectangle(340,238,32,32));
                    textureLookup.Add("jumptop2", new Rectangle(374,238,32,32));
                    
                    break;
                case 5:
                    sheetWorld = content.Load<Texture2D>("Levels\\5\\sheet_helices");
                    
                    textureLookup.Add("jumpbottom1", new Rectangle(272,238,32,32));
                    textureLookup.Add("jumpbottom2", new Rectangle(306,238,32,32));
                    textureLookup.Add("jumptop1", new Rectangle(340,238,32,32));
                    textureLookup.Add("jumptop2", new Rectangle(374,238,32,32));
                    
                    break;
            }

            // Static rectangles of the sheets
            deathTextures.Add(new Rectangle(0,272,32,96));
            deathTextures.Add(new Rectangle(34,272,32,96));
            deathTextures.Add(new Rectangle(68,272,32,96));
            deathTextures.Add(new Rectangle(102,272,32,96));
            deathTextures.Add(new Rectangle(136,272,32,96));
            deathTextures.Add(new Rectangle(170,272,32,96));
            deathTextures.Add(new Rectangle(204,272,32,96));
            deathTextures.Add(new Rectangle(238,272,32,96));
            deathTextures.Add(new Rectangle(272,272,32,96));
            deathTextures.Add(new Rectangle(170,272,32,96));
            deathTextures.Add(new Rectangle(306,272,32,96));
            deathTextures.Add(new Rectangle(340,272,32,96));
            deathTextures.Add(new Rectangle(374,272,32,96));
            deathTextures.Add(new Rectangle(408,272,32,96));
            deathTextures.Add(new Rectangle(442,272,32,96));
            deathTextures.Add(new Rectangle(476,272,32,96));
            deathTextures.Add(new Rectangle(510,272,32,96));
            deathTextures.Add(new Rectangle(544,272,32,96));
            deathTextures.Add(new Rectangle(578,272,32,32));
            deathTextures.Add(new Rectangle(578,306,32,64));
            deathTextures.Add(new Rectangle(612,272,32,96));

            // AllSeeingEye frames, passed to its constructor in selectCharacter.
            eyeTextures.Add(new Rectangle(408,136,32,32));
            eyeTextures.Add(new Rectangle(442,136,32,32));
            eyeTextures.Add(new Rectangle(476,136,32,32));
            eyeTextures.Add(new Rectangle(510,136,32,32));
            eyeTextures.Add(new Rectangle(544,136,32,32));
            eyeTextures.Add(new Rectangle(408,238,32,32));

            // Character rectangles are added after the world switch. A world case that already
            // added any of these keys would make Add throw here.
            textureLookup.Add("icarus_standing1", new Rectangle(0,646,64,96));
            textureLookup.Add("icarus_standing2", new Rectangle(68,646,64,96));
            textureLookup.Add("icarus_standing3", new Rectangle(136,646,64,96));
            textureLookup.Add("icarus_standing4", new Rectangle(204,646,64,96));
            textureLookup.Add("icarus_walk1", new Rectangle(272,646,64,96));
            textureLookup.Add("icarus_walk2", new Rectangle(340,646,64,96));
            textureLookup.Add("icarus_walk3", new Rectangle(408,646,64,96));
            textureLookup.Add("icarus_walk4", new Rectangle(476,646,64,96));
            textureLookup.Add("icarus_walk5", new Rectangle(680,748,96,96));
            textureLookup.Add("icarus_walk6", new Rectangle(544,646,64,96));
            textureLookup.Add("icarus_run1", new Rectangle(612,646,64,96));
            textureLookup.Add("icarus_run2", new Rectangle(680,646,64,96));
            textureLookup.Add("icarus_run3", new Rectangle(748,646,64,96));
            textureLookup.Add("icarus_run4", new Rectangle(816,646,64,96));
            textureLookup.Add("icarus_fall1", new Rectangle(884,646,64,96));
            textureLookup.Add("icarus_fall2", new Rectangle(952,646,64,96));
            textureLookup.Add("icarus_jump1", new Rectangle(0,748,96,96));
            textureLookup.Add("icarus_jump2", new Rectangle(102,748,96,96));
            textureLookup.Add("icarus_jump3", new Rectangle(204,748,64,96));
            textureLookup.Add("icarus_glide1", new Rectangle(272,748,96,96));
            textureLookup.Add("icarus_glide2", new Rectangle(374,748,96,96));
            textureLookup.Add("icarus_slide1", new Rectangle(476,748,96,96));
            textureLookup.Add("icarus_slide2", new Rectangle(578,748,96,96));

            textureLookup.Add("traveler_stand", new Rectangle(0,476,32,64));
            textureLookup.Add("traveler_stand2", new Rectangle(34,476,32,64));
            textureLookup.Add("traveler_walk1", new Rectangle(68,476,32,64));
            textureLookup.Add("traveler_walk2", new Rectangle(102,476,32,64));
            textureLookup.Add("traveler_walk3", new Rectangle(136,476,32,64));
            textureLookup.Add("traveler_walk4", new Rectangle(170,476,32,64));
            textureLookup.Add("traveler_walk5", new Rectangle(204,476,32,64));
            textureLookup.Add("traveler_walk6", new Rectangle(238,476,32,64));
            textureLookup.Add("traveler_run1", new Rectangle(272,476,32,64));
            textureLookup.Add("traveler_run2", new Rectangle(306,476,32,64));
            textureLookup.Add("traveler_run3", new Rectangle(340,476,32,64));
            textureLookup.Add("traveler_run4", new Rectangle(374,476,32,64));
            textureLookup.Add("traveler_slide", new Rectangle(442,476,32,64));
            textureLookup.Add("traveler_jump", new Rectangle(408,476,32,64));
            textureLookup.Add("volt1a", new Rectangle(476,476,32,32));
            textureLookup.Add("volt1b", new Rectangle(476,510,32,32));
            textureLookup.Add("volt2a", new Rectangle(510,476,32,32));
            textureLookup.Add("volt2b", new Rectangle(510,510,32,32));
            textureLookup.Add("volt3a", new Rectangle(544,476,32,64));
            textureLookup.Add("volt3b", new Rectangle(544,510,32,32));

            // CaptainBuzzkill frames. The intro alternates pairs 6/7, 8/9 and 2/3 from this list.
            buzzkillTextures.Add(new Rectangle(0, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(68, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(136, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(204, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(272, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(340, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(408, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(476, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(544, 374, 64, 96)); 
            buzzkillTextures.Add(new Rectangle(612, 374, 64, 96)); 

            // Textures for spawning
            boulderTexture = content.Load<Texture2D>("boulder");
            bouldervTexture = content.Load<Texture2D>("boulderv");

            blank = content.Load<Texture2D>("blank");
            white = content.Load<Texture2D>("skeleton");

            // Preload sound effects
            squish1 = content.Load<SoundEffect>("SoundEffects\\squish alpha");

            // Sound effects for effects
            soundEffect = content.Load<SoundEffect>("SoundEffects\\rockfall");
            // soundEffect is a scratch reference. Each Add stores the reference current at that
            // moment, so reassigning the variable afterwards leaves earlier entries unchanged.
            soundEffectList.Add("rockfall", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\explosion");
            soundEffectList.Add("explosion", soundEffect);

            // Sound effects for objects
            jumppadSound = content.Load<SoundEffect>("SoundEffects\\jumppad");
            soundEffectList.Add("jumppad", jumppadSound);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\boulder");
            soundEffectList.Add("boulder", soundEffect);
            // boulder, volcanic_boulder and candy all map to the same effect.
            soundEffectList.Add("volcanic_boulder", soundEffect);
            soundEffectList.Add("candy", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\scream1");
            soundEffectList.Add("scream1", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\arrows");
            soundEffectList.Add("arrows", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\rolling");
            soundEffectList.Add("rolling", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\swords");
            soundEffectList.Add("swords", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\stone_cycling");
            soundEffectList.Add("stone_cycling", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\spikes");
            soundEffectList.Add("spikes", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\stone_scrape");
            soundEffectList.Add("stone_scrape", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\stone_seal");
            soundEffectList.Add("stone_seal", soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\lava");
            soundEffectList.Add("lava", soundEffect);

            // Sound Effect for Soul collection
            soulSound = content.Load<SoundEffect>("SoundEffects\\soul_collect");

            // Sound effects for characters
            soundEffect = content.Load<SoundEffect>("SoundEffects\\death_death");
            // Character sound lists are passed to the Death and CaptainBuzzkill constructors and
            // to the controller's buzzkill setup.
            deathSoundEffectList.Add(soundEffect);
            soundEffect = content.Load<SoundEffect>("SoundEffects\\explosion");
            buzzkillSoundEffectList.Add(soundEffect);

            // Play the level's music
            if (!intro && MediaPlayer.State == MediaState.Stopped)
            {
                Global.musicPlayer.LoopOgg(musicFilename);
            }
            else
            {
                Global.musicPlayer.Stop();
            }

            // Must exist before the map objects below, since the exit, light, soul and spawn
            // objects take it for their lights.
            mLightTexture = LightTextureBuilder.CreatePointLight(ScreenManager.GraphicsDevice,512);

            // The map loads after every table above, because the object-layer loop passes
            // textureLookup, soundEffectList, the sheets and the light texture to the
            // constructors.
            map = content.Load<Map>(level);

            // Build the Level Boundary
            cameraBoundMin = Vector2.Zero;
            cameraBoundMax = new Vector2(
                map.Width * map.TileWidth,
                map.Height * map.TileHeight);

            // If a map has several layers with the same name, the last one found wins.
            for (int i = 0; i < map.TileLayers.Count; i++)
            {
                switch (map.TileLayers[i].Name)
                {
                    case "Static":
                        staticLayer = map.TileLayers[i];
                        break;
                    case "Dynamic":
                        dynamicLayer = map.TileLayers[i];
                        break;
                }
            }

            // Object layers are dispatched by name, and layers with other names are ignored. Exit,
            // Spawn and Soul read only the first object of their layer.
            for (int i = 0; i < map.ObjectLayers.Count; i++)
            {
                switch (map.ObjectLayers[i].Name)
                {
                    case "Spawn":
                        // Spawn is half a tile right of the object's left edge and 23 pixels above
                        // its top. An object at (320, 640) with 32-pixel tiles gives (336, 617).
                        spawn = new Vector2(map.ObjectLayers[i].MapObjects[0].Bounds.X + map.TileWidth / 2, map.ObjectLayers[i].MapObjects[0].Bounds.Y - characterHeight * 0.25f);
                        break;
                    case "Exit":
                        // Random.Next has an exclusive upper bound, so index is 0 to 3 and the
                        // exit frame starts at x = 0, 34, 68 or 102 on row 136.
                        int index = random.Next(0, 4);
                        exitObject = new ExitObject(
                            world,
                            new Vector2(map.ObjectLayers[i].MapObjects[0].Bounds.X + map.ObjectLayers[i].MapObjects[0].Bounds.Width / 2, map.ObjectLayers[i].MapObjects[0].Bounds.Y + map.ObjectLayers[i].MapObjects[0].Bounds.Height / 2),
                            32f,
                            96f,
                            sheetCommon,
                            new Rectangle(34 * index, 136, 32, 96)
                            );
                        // Full-circle gold light with a range of 250, centred on the Exit object.
                        exitLight = new Light2D
                            {
                                Texture = mLightTexture,
                                Range = 250,
                                Color = Color.Gold,
                                Intensity = 0.9f,
                                Angle = 0,
                                X = map.ObjectLayers[i].MapObjects[0].Bounds.X + map.ObjectLayers[i].MapObjects[0].Bounds.Width / 2,
                                Y = map.ObjectLayers[i].MapObjects[0].Bounds.Y + map.ObjectLayers[i].MapObjects[0].Bounds.Height / 2,
                                Fov = MathHelper.TwoPi,
                            };
                        krypton.Lights.Add(exitLight);
                        break;
                    case "Far":
                        farLayer = i;
                        break;
                    case "Distant":
                        distantLayer = i;
                        break;
                    case "Near":
                        nearLayer = i;
                        break;
                    case "Overlay":
                        // Default overlay colour is RGBA (5, 0, 4, 190). Each channel is replaced
                        // only by a property that reads as a number.
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            int r = 5;
                            int g = 0;
                            int b = 4;
                            int a = 190;
                            objectProperties = map.ObjectLayers[i].MapObjects[j].Properties;
                            objectProperties.TryGetValue("R", out objProp);
                            // The number is truncated to int, so 12.7 becomes 12.
                            if (objProp.AsSingle.HasValue)
                            {
                                r = (int)objProp.AsSingle.Value;
                            }
                            objectProperties.TryGetValue("G", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                g = (int)objProp.AsSingle.Value;
                            }
                            objectProperties.TryGetValue("B", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                b = (int)objProp.AsSingle.Value;
                            }
                            objectProperties.TryGetValue("A", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                a = (int)objProp.AsSingle.Value;
                            }

                            overlayColor = new Color(r, g, b, a);
                            overlayRect = map.ObjectLayers[i].MapObjects[j].Bounds;
                            overlayColorList.Add(overlayColor);
                            overlayRectList.Add(overlayRect);

                        }
                        break;
                     case "Tutor":
                        // A tutor is created only when it has a direction property. angle defaults
                        // to 0, and the direction is truncated to int before it is passed on.
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            float angle = 0.0f;
                            objectProperties = map.ObjectLayers[i].MapObjects[j].Properties;
                            objectProperties.TryGetValue("angle", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                angle = objProp.AsSingle.Value;
                            }
                            objectProperties.TryGetValue("direction", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                tutor = new Tutor(map.ObjectLayers[i].MapObjects[j].Bounds, angle, (int)objProp.AsSingle.Value, glow, white);
                                tutors.Add(tutor);
                            }
                        }
                        break;
                     
                    case "Pendulum":
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            // Each pendulum receives the engine so it can add its own lights or
                            // hulls, and the sound table by name.
                            pendulum = new Pendulum(
                                world,
                                map.ObjectLayers[i].MapObjects[j].Bounds,
                                map.ObjectLayers[i].MapObjects[j].Name,
                                map.ObjectLayers[i].MapObjects[j].Properties,
                                sheetWorld,
                                textureLookup,
                                krypton,
                                soundEffectList,
                                random
                                );
                            pendulums.Add(pendulum);
                        }
                        break;

                    case "StaticAnimation":
                        for(int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            // Static animations always get SpriteEffects.None, whatever flip the
                            // map object has.
                            staticAnimation = new StaticAnimation(
                                world,
                                map.ObjectLayers[i].MapObjects[j].Bounds,
                                map.ObjectLayers[i].MapObjects[j].Name,
                                sheetWorld,
                                textureLookup,
                                SpriteEffects.None,
                                random
                            );
                            staticAnimations.Add(staticAnimation);
                        }
                        break;

                    case "DirectedForce":
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            // Every DirectedForce region pushes with (0, -700), which points up
                            // the screen because y grows downward. The map supplies only the
                            // region.
                            updraft = new DirectedForceObject(world, map.ObjectLayers[i].MapObjects[j].Bounds, new Vector2(0, -700), false, sheetWorld, textureLookup, random);
                            forceObjects.Add(updraft);
                        }
                        break;

                    case "MovingObject":
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            // Polyline objects are not bodies. Each attaches a path or a trigger
                            // to a moving object already built earlier in this same layer, matched
                            // by name. A line named X or XPath sets X's two apices, and XTrigger
                            // sets X's trigger, each from the first two polyline points converted
                            // to simulation units. The textured object therefore has to come
                            // before its lines in the layer's object order.
                            if (map.ObjectLayers[i].MapObjects[j].Polyline != null)
                            {
                                foreach (MovingObject m in movingObjects)
                                {
                                    if (m.Name == map.ObjectLayers[i].MapObjects[j].Name ||
                                        m.Name + "Path" == map.ObjectLayers[i].MapObjects[j].Name)
                                    {
                                        m.setApices(
                                        ConvertUnits.ToSimUnits(new Vector2((float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[0].X,
                                            (float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[0].Y)),
                                        ConvertUnits.ToSimUnits(new Vector2((float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[1].X,
                                            (float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[1].Y)));
                                    }
                                    else if (m.Name + "Trigger" == map.ObjectLayers[i].MapObjects[j].Name)
                                    {
                                        m.setTrigger(
                                        ConvertUnits.ToSimUnits(new Vector2((float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[0].X,
                                            (float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[0].Y)),
                                        ConvertUnits.ToSimUnits(new Vector2((float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[1].X,
                                            (float)map.ObjectLayers[i].MapObjects[j].Polyline.Points[1].Y)));
                                    }
                                }
                            }
                            else
                            {
                                // A shape object with a texture property uses that name; one
                                // without becomes a wooden_raft.
                                map.ObjectLayers[i].MapObjects[j].Properties.TryGetValue("texture", out objProp);
                                if (objProp.Value != null)
                                {
                                    movingObject = new MovingObject(
                                        world,
                                        map.ObjectLayers[i].MapObjects[j].Bounds,
                                        map.ObjectLayers[i].MapObjects[j].Name,
                                        objProp.Value,
                                        cameraBoundMin,
                                        cameraBoundMax,
                                        soundEffectList,
                                        sheetCommon,
                                        sheetWorld,
                                        textureLookup,
                                        map.ObjectLayers[i].MapObjects[j].Properties,
                                        blank,
                                        random);
                                    movingObjects.Add(movingObject);

                                    // Shadow shape depends on the texture. Spark, anvil and star
                                    // get circles, girder and cloud get fixed rectangles,
                                    // lava_geyser gets a 16-pixel-wide column 20 pixels shorter
                                    // than the object, and other names get the object's own size.
                                    // Spikes add no hull. A 32 by 160 lava_geyser gets a 16 by 140
                                    // hull.
                                    switch (objProp.Value)
                                    {
                                        case "spikes":
                                            movingObjectShadows.Add(null);
                                            break;
                                        case "spark":
                                            // The starting position lifts the hull a little above
                                            // the body. Update overwrites Position every frame
                                            // with the body position converted to pixels.
                                            movingObjectShadow = ShadowHull.CreateCircle(10f, 11);
                                            movingObjectShadow.Position.X = movingObject.loopbody.Position.X;
                                            movingObjectShadow.Position.Y = movingObject.loopbody.Position.Y - 2f;
                                            movingObjectShadows.Add(movingObjectShadow);
                                            krypton.Hulls.Add(movingObjectShadow);
                                            break;
                                        case "anvil":
                                            movingObjectShadow = ShadowHull.CreateCircle(23f, 11);
                                            movingObjectShadow.Position.X = movingObject.loopbody.Position.X;
                                            movingObjectShadow.Position.Y = movingObject.loopbody.Position.Y - 9f;
                                            movingObjectShadows.Add(movingObjectShadow);
                                            krypton.Hulls.Add(movingObjectShadow);
                                            break;
                                        case "star":
                                            movingObjectShadow = ShadowHull.CreateCircle(11f, 5);
                                            movingObjectShadow.Position.X = movingObject.loopbody.Position.X;
                                            movingObjectShadow.Position.Y = movingObject.loopbody.Position.Y;
                                            movingObjectShadows.Add(movingObjectShadow);
                                            krypton.Hulls.Add(movingObjectShadow);
                                            break;
                                        case "girder":
                                            movingObjectShadow = ShadowHull.CreateRectangle(Vector2.UnitX*128f + Vector2.UnitY*32f);
                                            movingObjectShadow.Position.X = movingObject.loopbody.Position.X;
                                            movingObjectShadow.Position.Y = movingObject.loopbody.Position.Y;
                                            movingObjectShadows.Add(movingObjectShadow);
                                            krypton.Hulls.Add(movingObjectShadow);
                                            break;
                                        case "cloud":
                                            movingObjectShadow = ShadowHull.CreateRectangle(Vector2.UnitX*96f + Vector2.UnitY*40f);
                                            movingObjectShadow.Position.X = movingObject.loopbody.Position.X;
                                            movingObjectShadow.Position.Y = movingObject.loopbody.Position.Y;
                                            movingObjectShadows.Add(movingObjectShadow);
                                            krypton.Hulls.Add(movingObjectShadow);
                                            break;
                                        case "lava_geyser":
                                            movingObjectShadow = ShadowHull.CreateRectangle(
                                                Vector2.UnitX * 16f
                                                + Vector2.UnitY * (map.ObjectLayers[i].MapObjects[j].Bounds.Height - 20));
                                            movingObjectShadow.Position.X = movingObject.loopbody.Position.X;
                                            movingObjectShadow.Position.Y = movingObject.loopbody.Position.Y;
                                            movingObjectShadows.Add(movingObjectShadow);
                                            krypton.Hulls.Add(movingObjectShadow);
                                            break;
                                        default:
                                            // Default hull is the full bounds of the map object.
                                            movingObjectShadow = ShadowHull.CreateRectangle(Vector2.UnitX * map.ObjectLayers[i].MapObjects[j].Bounds.Width
                                                + Vector2.UnitY * map.ObjectLayers[i].MapObjects[j].Bounds.Height);
                                            movingObjectShadow.Position.X = movingObject.loopbody.Position.X;
                                            movingObjectShadow.Position.Y = movingObject.loopbody.Position.Y;
                                            movingObjectShadows.Add(movingObjectShadow);
                                            krypton.Hulls.Add(movingObjectShadow);
                                            break;
                                    }
                                }
                                else
                                {
                                    movingObject = new MovingObject(
                                        world,
                                        map.ObjectLayers[i].MapObjects[j].Bounds,
                                        map.ObjectLayers[i].MapObjects[j].Name,
                                        "wooden_raft",
                                        cameraBoundMin,
                                        cameraBoundMax,
                                        soundEffectList,
                                        sheetCommon,
                                        sheetWorld,
                                        textureLookup,
                                        map.ObjectLayers[i].MapObjects[j].Properties,
                                        blank,
                                        random);
                                    movingObjects.Add(movingObject);

                                    movingObjectShadow = ShadowHull.CreateRectangle(Vector2.UnitX * map.ObjectLayers[i].MapObjects[j].Bounds.Width
                                        + Vector2.UnitY * map.ObjectLayers[i].MapObjects[j].Bounds.Height);
                                    // The raft hull starts at the object's pixel centre. Bounds
                                    // (64, 128, 96, 32) give (112, 144).
                                    movingObjectShadow.Position.X = map.ObjectLayers[i].MapObjects[j].Bounds.X + map.ObjectLayers[i].MapObjects[j].Bounds.Width / 2;
                                    movingObjectShadow.Position.Y = map.ObjectLayers[i].MapObjects[j].Bounds.Y + map.ObjectLayers[i].MapObjects[j].Bounds.Height / 2;
                                    movingObjectShadows.Add(movingObjectShadow);
                                    krypton.Hulls.Add(movingObjectShadow);
                                }
                            }
                        }
                        break;

                    case "SpawnObject":
                        foreach (MapObject o in map.ObjectLayers[i].MapObjects)
                        {
                            // World 0 spawners take boulderTexture and all other worlds take
                            // bouldervTexture. The remaining arguments are the same.
                            if (selectedWorld == 0)
                            {
                                spawnObject = new SpawnObject(world, o.Bounds, cameraBoundMin, cameraBoundMax, o.Name, soundEffectList, sheetCommon, sheetWorld, textureLookup, o.Properties, krypton, mLightTexture, boulderTexture, random);
                            }
                            else
                            {
                                spawnObject = new SpawnObject(world, o.Bounds, cameraBoundMin, cameraBoundMax, o.Name, soundEffectList, sheetCommon, sheetWorld, textureLookup, o.Properties, krypton, mLightTexture, bouldervTexture, random);
                            }
                            spawnObjects.Add(spawnObject);
                        }
                        break;

                    case "Character":
                        // Only the first Character layer creates the controller.
                        // ControllingPlayer.Value throws if the screen was added without a
                        // controlling player.
                        if (charController == null)
                        {
                            charController = new CharacterController(world, this, cameraBoundMin, cameraBoundMax, ControllingPlayer.Value, textureLookup, selectedWorld, selectedLevel, false);
                        }
                        for(int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            // Each character object is placed 16 pixels right of its map object's
                            // left edge, at the object's top.
                            charController.InitiateCharacter(map.ObjectLayers[i].MapObjects[j].Name,
                                Vector2.UnitX * (map.ObjectLayers[i].MapObjects[j].Bounds.X + 16) + Vector2.UnitY * map.ObjectLayers[i].MapObjects[j].Bounds.Y,
                                sheetCommon, 
                                buzzkillTextures,
                                buzzkillSoundEffectList);
                        }
                        break;

                    case "Water":
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            // Water objects receive no physics callbacks here. Draw paints them in
                            // two passes, behind and in front of the characters.
                            oscillatingObject = new OscillatingObject(
                                world, 
                                map.ObjectLayers[i].MapObjects[j].Bounds, 
                                null,
                                null,
                                sheetWorld, 
                                textureLookup,
                                map.ObjectLayers[i].MapObjects[j].Properties
                            );
                            oscillatingObjects.Add(oscillatingObject);
                        }
                        break;

                    case "Sound":
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            // Sound regions start with the two false flags and a zero vector, and
                            // they pick sounds from the shared table by property.
                            SFXObject = new SFXRegion(
                                world,
                                map.ObjectLayers[i].MapObjects[j].Bounds,
                                null,
                                map.ObjectLayers[i].MapObjects[j].Properties,
                                soundEffectList,
                                false,
                                false,
                                random,
                                Vector2.Zero
                                );
                            SFXObjects.Add(SFXObject);
                        }
                        break;

                    case "Light":
                        for (int j = 0; j < map.ObjectLayers[i].MapObjects.Length; j++)
                        {
                            objectProperties = map.ObjectLayers[i].MapObjects[j].Properties;
                            // Light defaults: range 700, angle pi/2, field of view pi/3 (60
                            // degrees), intensity 1, colour DarkBlue.
                            objectProperties.TryGetValue("range", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                lightRange = objProp.AsSingle.Value;
                            }
                            else
                            {
                                lightRange = 700.0f;
                            }
                            objectProperties.TryGetValue("angle", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                lightAngle = objProp.AsSingle.Value;
                            }
                            else
                            {
                                lightAngle = (float)Math.PI / 2.0f;
                            }
                            objectProperties.TryGetValue("FOV", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                lightFOV = objProp.AsSingle.Value;
                            }
                            else
                            {
                                lightFOV = (float)Math.PI / 3.0f;
                            }
                            objectProperties.TryGetValue("intensity", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                lightIntensity = objProp.AsSingle.Value;
                            }
                            else
                            {
                                lightIntensity = 1.0f;
                            }
                            objectProperties.TryGetValue("color", out objProp);
                            if (objProp.Value != null)
                            {
                                // The colour name is looked up as a static property of Color, so
                                // Gold gives Color.Gold. A name with no such property makes
                                // GetProperty return null and the GetValue call throw.
                                PropertyInfo myPropInfo = typeof(Color).GetProperty(objProp.Value);
                                lightColor = (Color)myPropInfo.GetValue(null, null);
                            }
                            else
                            {
                                lightColor = Color.DarkBlue;
                            }
                            offset = Vector2.Zero;
                            objectProperties.TryGetValue("offset.X", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                offset.X = objProp.AsSingle.Value;
                            }
                            objectProperties.TryGetValue("offset.Y", out objProp);
                            if (objProp.AsSingle.HasValue)
                            {
                                offset.Y = objProp.AsSingle.Value;
                            }

                            // The light sits at the object's centre plus the offset. Bounds (100,
                            // 200, 40, 60) with offset (0, -10) give (120, 220).
                            light = new Light2D
                            {
                                Texture = mLightTexture,
                                Range = lightRange,
                                Color = lightColor,
                                Intensity = lightIntensity,
                                Angle = lightAngle,
                                X = map.ObjectLayers[i].MapObjects[j].Bounds.X + map.ObjectLayers[i].MapObjects[j].Bounds.Width / 2 + offset.X,
                                Y = map.ObjectLayers[i].MapObjects[j].Bounds.Y + map.ObjectLayers[i].MapObjects[j].Bounds.Height / 2 + offset.Y,
                                Fov = lightFOV
                            };
                            krypton.Lights.Add(light);
                        }
                        break;

                    case "Soul":
                        // Only the first object in the Soul layer is read. The soul is built only
                        // if its index has an integer value and is not yet marked collected in the
                        // saved progress.
                        objectProperties = map.ObjectLayers[i].MapObjects[0].Properties;
                        objectProperties.TryGetValue("index", out objProp);
                        if(objProp.AsInt32.HasValue && Global.playerProgress.SoulCollection.soul[objProp.AsInt32.Value].collected == false)
                        {
                            // Indices below 20 use row 0 of the common sheet at x = 34 * index, 64
                            // tall. Index 31 uses row 68 at x = 34 * 11 = 374, 96 tall. Other
                            // indices use row 68 at x = 34 * (index - 20), 64 tall, so index 23
                            // gives x = 102.
                            if (objProp.AsInt32 < 20 && objProp.AsInt32 != null)
                            {
                                soulObject = new SoulObject(
                                    world,
                                    new Vector2(map.ObjectLayers[i].MapObjects[0].Bounds.X + map.ObjectLayers[i].MapObjects[0].Bounds.Width / 2, map.ObjectLayers[i].MapObjects[0].Bounds.Y + map.ObjectLayers[i].MapObjects[0].Bounds.Height / 2),
                                    32f,
                                    64f,
                                    sheetCommon,
                                    new Rectangle(34 * objProp.AsInt32.Value, 0, 32, 64),
                                    objProp.AsInt32.Value,
                                    mLightTexture,
                                    krypton.Lights,
                                    soulSound
                                );
                            }
                            else if (objProp.AsInt32 == 31 && objProp.AsInt32 != null)
                            {
                                soulObject = new SoulObject(
                                    world,
                                    new Vector2(map.ObjectLayers[i].MapObjects[0].Bounds.X + map.ObjectLayers[i].MapObjects[0].Bounds.Width / 2, map.ObjectLayers[i].MapObjects[0].Bounds.Y + map.ObjectLayers[i].MapObjects[0].Bounds.Height / 2),
                                    32f,
                                    96f,
                                    sheetCommon,
                                    new Rectangle(34 * (objProp.AsInt32 - 20).Value, 68, 32, 96),
                                    objProp.AsInt32.Value,
                                    mLightTexture,
                                    krypton.Lights,
                                    soulSound
                                );
                            }
                            else
                            {
                                soulObject = new SoulObject(
                                    world,
                                    new Vector2(map.ObjectLayers[i].MapObjects[0].Bounds.X + map.ObjectLayers[i].MapObjects[0].Bounds.Width / 2, map.ObjectLayers[i].MapObjects[0].Bounds.Y + map.ObjectLayers[i].MapObjects[0].Bounds.Height / 2),
                                    32f,
                                    64f,
                                    sheetCommon,
                                    new Rectangle(34 * (objProp.AsInt32 - 20).Value, 68, 32, 64),
                                    objProp.AsInt32.Value,
                                    mLightTexture,
                                    krypton.Lights,
                                    soulSound
                                );
                            }

                            // Set only when a soul object was actually built.
                            soulEnabled = true;
                        }
                        break;
                }
            }

            // retrieve a reference to the sprite sheet
            tileset = map.SourceTiles;

            // Build a Camera2d
            camera = new Camera2D(cameraBoundMin, cameraBoundMax);
            // The starting camera position is the viewport width by half its height, for example
            // (1280, 360) at 1280 by 720. HandleInput re-centres it on the character from the
            // first input poll.
            camera.setCharBound(ScreenManager);

            camera.Pos = new Vector2(ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height / 2);

            // Build the collision shapes
            BuildCollisionShapeFromLayer(staticLayer, null);
            // Each call keeps its own edge lists, so ground in Static and in Dynamic forms
            // separate loops even where the two layers touch.
            BuildCollisionShapeFromLayer(dynamicLayer, null);

            {
                // Every enum value is unlocked, giving the list 0, 1, 2 and so on up to the count
                // of Characters.
                for (int i = 0; i < Enum.GetValues(typeof(Characters)).Length; i++)
                {
                    unlockedCharacterList.Add(i);
                }

                // World 2 gets a white character light. All other worlds get dim grey.
                if (selectedWorld != 2)
                {
                    characterLight = new Light2D
                    {
                        Texture = mLightTexture,
                        Range = 400,
                        Color = Color.DimGray,
                        Intensity = 0.9f,
                        Angle = 0,
                        X = spawn.X,
                        Y = spawn.Y,
                        Fov = MathHelper.TwoPi,
                    };
                }
                else
                {
                    characterLight = new Light2D
                    {
                        Texture = mLightTexture,
                        Range = 400,
                        Color = Color.White,
                        Intensity = 0.9f,
                        Angle = 0,
                        X = spawn.X,
                        Y = spawn.Y,
                        Fov = MathHelper.TwoPi,
                    };
                }
                krypton.Lights.Add(characterLight);
                // The eye light starts off. selectCharacter turns it on for AllSeeingEye, and
                // HandleInput switches it on and off as the stick moves.
                eyeLight = new Light2D
                {
                    Texture = mLightTexture,
                    Range = 600,
                    Color = Color.DimGray,
                    Intensity = 0.7f,
                    Angle = 0,
                    X = spawn.X,
                    Y = spawn.Y,
                    Fov = 0.3f
                };
                eyeLight.IsOn = false;
                krypton.Lights.Add(eyeLight);

                // This call must follow the light creation above: the AllSeeingEye branch switches
                // eyeLight on, and the deactivateCharacter call inside it zeroes levelTimer.
                selectCharacter(character);
                Trace.WriteLine("Character creation.");

                // XNA rendering
                spriteBatch = ScreenManager.SpriteBatch;

                // Top-left origin with y increasing downward, matching screen space. Near and far
                // planes are 0 and 1.
                projection = Matrix.CreateOrthographicOffCenter(
                    0f, ConvertUnits.ToSimUnits(ScreenManager.GraphicsDevice.Viewport.Width),
                    ConvertUnits.ToSimUnits(ScreenManager.GraphicsDevice.Viewport.Height), 0f,
                    0f, 1f);

                // Resets the game clock so the time spent loading does not appear as one huge
                // elapsed time in the first physics step.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Unloading the content manager frees the textures, sounds and map loaded through it.
            // Lights and hulls are cleared from the engine so the next screen starts with an empty
            // scene.
            content.Unload();
            krypton.Lights.Clear();
            krypton.Hulls.Clear();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the state of the game. This method checks the GameScreen.IsActive
        /// property, so the game will stop updating when the pause menu is active,
        /// or if you tab away to a different application.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen so the base logic does not transition this
            // screen off under a popup such as the pause menu. The real flag still drives
            // pauseAlpha below.
            base.Update(gameTime, otherScreenHasFocus, false);
            
            // Gradually fade in or out depending on whether we are covered by the pause screen.
            if (coveredByOtherScreen)
                pauseAlpha = Math.Min(pauseAlpha + 1f / 32, 1);
            else
                pauseAlpha = Math.Max(pauseAlpha - 1f / 32, 0);

            // IsActive is false while another screen has focus, so pausing freezes the timer, the
            // physics and all objects.
            if (IsActive && !intro)
            { 
                levelTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                
                // Do Physics Calculations
                world.Step((float)(gameTime.ElapsedGameTime.TotalMilliseconds * 0.001));
                
                // Updates to various hazards and objects
                if (soulEnabled)
                {
                    // Only a built, uncollected soul is updated.
                    soulObject.Update(gameTime);
                }

                for (int i = 0; i < forceObjects.Count; i++)
                {
                    forceObjects[i].Update(gameTime);
                }

                for (int i = 0; i < impulseObjects.Count; i++)
                {
                    // Impulse objects receive the visible area from the previous Draw.
                    impulseObjects[i].Update(gameTime,visibleArea);
                }

                for (int i = 0; i < movingObjects.Count; i++)
                {
                    movingObjects[i].Update(gameTime);
                    // Spikes objects add no hull, so their place in the shadow list is null.
                    if (movingObjectShadows[i] != null)
                    {
                        movingObjectShadows[i].Position = ConvertUnits.ToDisplayUnits(movingObjects[i].loopbody.Position);
                    }
                }

                for (int i = 0; i < SFXObjects.Count; i++)
                {
                    SFXObjects[i].Update(gameTime);
                }

                for (int i = 0; i < spawnObjects.Count; i++)
                {
                    spawnObjects[i].Update(gameTime);
                }

                for (int i = 0; i < pendulums.Count; i++)
                {
                    pendulums[i].Update(gameTime);
                }
                for(int i = 0; i < handHazards.Count; i++)
                {
                    handHazards[i].Update(gameTime);
                }
                for (int i = 0; i < vikingHazards.Count; i++)
                {
                    vikingHazards[i].Update(gameTime);
                }
                for (int i = 0; i < minotaurs.Count; i++)
                {
                    minotaurs[i].Update(gameTime);
                }

                for (int i = 0; i < shamblers.Count; i++)
                {
                    shamblers[i].Update(gameTime);
                }

                for (int i = 0; i < staticAnimations.Count; i++)
                {
                    staticAnimations[i].Update(gameTime);
                }

                for(int i = 0; i < tutors.Count; i++)
                {
                    // Tutors update only while Death is active, using Death's position and the
                    // stick angle from the last Draw.
                    if(activeCharacter == Characters.Death)
                    {
                        tutors[i].Update(gameTime, death.Position, (float)angle);
                    }
                }
            }
            // During the intro the timer runs and the world steps, but no object or character
            // logic is updated.
            if (intro)
            {
                levelTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                world.Step((float)(gameTime.ElapsedGameTime.TotalMilliseconds * 0.001));
            }
        }

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Null input is rejected before any state is read.
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            
            if (!intro && !outro)
            {
                // ControllingPlayer.Value throws if no controlling player was set. The index
                // selects that player's keyboard and pad states.
                int playerIndex = (int)ControllingPlayer.Value;

                KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
                GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];
                
                // Only a pad that was connected earlier and is now not counts, so a player who
                // never had a pad does not trigger pause.
                gamePadDisconnected = !gamePadState.IsConnected &&
                                            input.GamePadWasConnected[playerIndex];

                // Clears the keyboard notice 5 seconds after the last Space press. levelTimer can
                // be reset by character switches or a replay, which lengthens this window.
                if (levelTimer > keyboardTimer + 5.0f)
                {
                    nokeyboard = false;
                }

                ExtendedPlayerIndex keyPlayer;
                if (input.IsNewKeyPress(Keys.Space, null, out keyPlayer))
                {
                    nokeyboard = true;
                    keyboardTimer = levelTimer;
                }

                // currently the pause menu button
                // The game pauses on either the back button on the gamepad, the Back or Escape keys on the keyboard, or 
                // the gamepad being disconnected.  This will set the ActiveScreen to the PauseMenuScreen and cause the 
                // gameplay screen to be idle.
                if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
                {
                    // The pause menu gets this screen, the unlocked list, the current character
                    // and the world and level indices.
                    ScreenManager.AddScreen(new PauseMenuScreen(this, unlockedCharacterList, activeCharacter, this.selectedWorld, this.selectedLevel), ControllingPlayer);
                    return;
                }

                // Stored for Draw, which turns it into the knob offset and the aiming angle.
                leftStick = input.getLeftStick(ControllingPlayer);

                switch (activeCharacter)
                {
                    case Characters.Death:
                        death.Update(input, gameTime, ControllingPlayer);
                        characterLight.Position = death.Position;
                        camera.adjustCamera(ScreenManager, death.Position, death.LinearVelocity);
                        // For Death, the controller runs only while it is enabled, and it receives
                        // Death's position and the camera position.
                        if (charController != null && charController.Enabled)
                        {
                            charController.Update(input, gameTime, ControllingPlayer, death.Position, camera.Pos);
                        }

                        switch (selectedWorld)
                        {
                            case 0:
                                switch (selectedLevel)
                                {
                                    // Scripted start of world 0 level 0. Between 2 and 3 seconds,
                                    // Death's motor runs at 25 while Death is left of x = 256.
                                    // Otherwise the motor is held at 0 until 3 seconds, after
                                    // which the player controls it fully.
                                    case 0:
                                        if (levelTimer > 2.0f && levelTimer < 3.0f && death.Position.X < 256)
                                        {
                                            death.setMotorSpeed(25);
                                        }
                                        else if (levelTimer < 3.0f)
                                        {
                                            death.setMotorSpeed(0);
                                        }
                                        break;
                                }
                                break;
                        }
                        break;

                    case Characters.AllSeeingEye:
                        eye.Update(input, gameTime, ControllingPlayer);
                        characterLight.Position = eye.Position;
                        eyeLight.Position = eye.Position;
                        // The beam is lit only while the stick is deflected past 0.15 on either
                        // axis and the eye is neither dropping nor dead.
                        if (Math.Abs(leftStick.X) > 0.15f || Math.Abs(leftStick.Y) > 0.15f)
                        {
                            if (!eye.DropEnabled && !eye.Death)
                            {
                                eyeLight.IsOn = true;
                                // The beam angle is eye.DrawAngle minus a quarter turn.
                                eyeLight.Angle = (float)eye.DrawAngle - MathHelper.PiOver2;
                            }
                            else
                                eyeLight.IsOn = false;
                        }
                        else
                        {
                            eyeLight.IsOn = false;
                        }
                        camera.adjustCamera(ScreenManager, eye.Position, eye.LinearVelocity);
                        break;

                    case Characters.UndeadIcarus:
                        icarus.Update(input, gameTime, ControllingPlayer);
                        characterLight.Position = icarus.Position;
                        camera.adjustCamera(ScreenManager, icarus.Position, icarus.LinearVelocity);
                        break;

                    case Characters.TheTraveler:
                        traveler.Update(input, gameTime, ControllingPlayer);
                        characterLight.Position = traveler.Position;
                        camera.adjustCamera(ScreenManager, traveler.Position, traveler.LinearVelocity);
                        break;

                    case Characters.CaptainBuzzkill:
                        buzzkill.Update(input, gameTime, ControllingPlayer);
                        // For CaptainBuzzkill, the controller runs only while it is disabled,
                        // receiving buzzkill's position and a zero camera position.
                        if (charController != null && !charController.Enabled)
                        {
                            charController.Update(input, gameTime, ControllingPlayer, buzzkill.Position, Vector2.Zero);
                        }
                       
                        characterLight.Position = buzzkill.Position;
                        camera.adjustCamera(ScreenManager, buzzkill.Position, buzzkill.LinearVelocity);
                        break;
                        
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the gameplay screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Clear the display
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target, Color.CornflowerBlue, 0f, 0);

            // View rectangle centred on the camera and scaled by zoom. At a 1280 by 720 viewport,
            // zoom 1 and camera (640, 360), it is (0, 0, 1280, 720). At zoom 2 it shrinks to (320,
            // 180, 640, 360).
            visibleArea = new Rectangle(
                (int)(camera.Pos.X - ScreenManager.GraphicsDevice.Viewport.Width / (2f * camera.Zoom)),
                (int)(camera.Pos.Y - ScreenManager.GraphicsDevice.Viewport.Height / (2f * camera.Zoom)),
                (int)(ScreenManager.GraphicsDevice.Viewport.Width / camera.Zoom),
                (int)(ScreenManager.GraphicsDevice.Viewport.Height / camera.Zoom)
                );

            // The pixel-space view matrix shared by the light map and every sprite batch below.
            Matrix view = camera.getTransform(ScreenManager);

            // The 0.001 added to |X| keeps the division finite when X is 0. Stick (1, 1) gives
            // atan(1/1.001), about 0.785 radians.
            angle = Math.Atan(leftStick.Y / (Math.Abs(leftStick.X) + 0.001f));
            
            // Left-pointing sticks mirror the knob's x and set angle to angle - 1.7. Stick (-1, 0)
            // gives knob (-18, 0) and angle -1.7.
            if (leftStick.X < 0)
            {
                knobOffset = -Vector2.UnitX * (float)(Math.Cos(angle) * 18) + Vector2.UnitY * (float)(Math.Sin(angle) * 18);
                angle = -1.7f + angle;
            }
            else if(leftStick.X > 0)
            {
                // Right-pointing sticks set angle to 1.7 - angle. Stick (1, 0) gives knob (18, 0)
                // and angle 1.7.
                knobOffset = Vector2.UnitX * (float)(Math.Cos(angle) * 18) + Vector2.UnitY * (float)(Math.Sin(angle) * 18);
                angle = 1.7f - angle;
            }
            else
            {
                // With X exactly 0, atan is near plus or minus 1.57, so the knob points straight
                // up or down. angle becomes 0 for positive Y and 3.14 otherwise.
                knobOffset = Vector2.UnitX * (float)(Math.Cos(angle) * 18) + Vector2.UnitY * (float)(Math.Sin(angle) * 18);
                if(leftStick.Y > 0)
                {
                    angle = 0;
                }
                else
                {
                    angle = 3.14f;
                }
            }

            // Dead zone: inside 0.2 on both axes the knob rests at its base.
            if (Math.Abs(leftStick.X) < 0.2f && Math.Abs(leftStick.Y) < 0.2f)
            {
                knobOffset = Vector2.Zero;
            }

            if (!debug)
            {
                // The engine uses the same view matrix as the sprites so lights and hulls line up
                // with the map.
                krypton.Matrix = view;
                krypton.CullMode = CullMode.None;
                krypton.SpriteBatchCompatablityEnabled = true;
                // Ambient colour comes from the per-world table, indexed by selectedWorld.
                krypton.AmbientColor = Global.worldColors[selectedWorld];

                // Prepare the lightmap for rendering.
                krypton.Bluriness = 3;
                // The light map is prepared before any scene drawing. The later krypton.Draw
                // composites it over whatever has been drawn by then.
                krypton.LightMapPrepare();

                // Clears again with a warm, fully transparent colour after light-map preparation,
                // replacing the first clear.
                ScreenManager.GraphicsDevice.Clear(new Color(210, 180, 170, 0));

                // Draw the Game Level
                spriteBatch.Begin(SpriteSortMode.BackToFront,
                    BlendState.AlphaBlend, null, null, null, null, view);

                for (int i = 0; i < overlayRectList.Count; i++)
                {
                    // The skeleton texture is stretched over each overlay rectangle and tinted by
                    // its colour.
                    spriteBatch.Draw(
                        white,
                        overlayRectList[i],
                        white.Bounds,
                        overlayColorList[i],
                        0f,
                        Vector2.Zero,
                        SpriteEffects.None,
                        1f
                        );
                }

                if(selectedWorld == 1)
                {
                    // World 1 level 24 adds a star field that follows the camera horizontally and
                    // is drawn at -visibleArea.Y vertically.
                    if(selectedLevel == 24)
                    {
                        if (backgroundList.TryGetValue("stars", out background))
                        {
                            spriteBatch.Draw(background,
                                new Rectangle(
                                    visibleArea.X,
                                    -visibleArea.Y,
                                    background.Bounds.Width,
                                    background.Bounds.Height
                                ),
                                new Rectangle(
                                    0,
                                    0,
                                    background.Bounds.Width,
                                    background.Bounds.Height
                                ),
                                Color.White,
                                0f,
                                Vector2.Zero,
                                SpriteEffects.None,
                                0.97f
                            );
                        }
                    }
                }

                // Parallax. Screen offset is (objectX - viewX) * textureWidth / objectWidth. With
                // an object at x = 0 and 3200 wide, a 1600-wide texture and viewX = 800, the image
                // lands at 800 - 400 = 400, so it scrolls at half camera speed. Integer arithmetic
                // truncates. Each later object adds 0.0001 depth, so objects in one layer keep a
                // stable order.
                for (int i = 0; i < map.ObjectLayers[distantLayer].MapObjects.Length; i++)
                {
                    if (backgroundList.TryGetValue(map.ObjectLayers[distantLayer].MapObjects[i].Name, out background))
                    {
                        // Vertical placement follows the same rule measured from the object's
                        // bottom. When viewY equals the object's bottom minus the texture height,
                        // the texture's top sits at the view's top.
                        spriteBatch.Draw(background,
                            new Rectangle(
                            visibleArea.X - (visibleArea.X - map.ObjectLayers[distantLayer].MapObjects[i].Bounds.X) * background.Bounds.Width / map.ObjectLayers[distantLayer].MapObjects[i].Bounds.Width,
                            visibleArea.Y - (visibleArea.Y + background.Bounds.Height - map.ObjectLayers[distantLayer].MapObjects[i].Bounds.Y - map.ObjectLayers[distantLayer].MapObjects[i].Bounds.Height) * background.Bounds.Height / map.ObjectLayers[distantLayer].MapObjects[i].Bounds.Height,
                            background.Bounds.Width,
                            background.Bounds.Height
                            ),
                            new Rectangle(
                                0,
                                0,
                                background.Bounds.Width,
                                background.Bounds.Height
                            ),
                            Color.White,
                            0f,
                            Vector2.Zero,
                            SpriteEffects.None,
                            0.96f + 0.0001f * i
                        );
                    }
                }

                for (int i = 0; i < map.ObjectLayers[farLayer].MapObjects.Length; i++)
                {
                    // A Far object may carry a rotation property in radians; without it the image
                    // is drawn unrotated.
                    objectProperties = map.ObjectLayers[farLayer].MapObjects[i].Properties;
                    objectProperties.TryGetValue("rotation", out objProp);
                    if (objProp.AsSingle.HasValue)
                    {
                        rotation = objProp.AsSingle.Value;
                    }
                    else
                    {
                        rotation = 0;
                    }

                    if (backgroundList.TryGetValue(map.ObjectLayers[farLayer].MapObjects[i].Name, out background))
                    {
                        // In world 0 the destination is 96 pixels taller than the texture,
                        // stretching the far images vertically.
                        if (selectedWorld == 0)
                        {
                            spriteBatch.Draw(background,
                                new Rectangle(
                                visibleArea.X - (visibleArea.X - map.ObjectLayers[farLayer].MapObjects[i].Bounds.X) * background.Bounds.Width / map.ObjectLayers[farLayer].MapObjects[i].Bounds.Width,
                                visibleArea.Y - (visibleArea.Y + background.Bounds.Height - map.ObjectLayers[farLayer].MapObjects[i].Bounds.Y - map.ObjectLayers[farLayer].MapObjects[i].Bounds.Height) * background.Bounds.Height / map.ObjectLayers[farLayer].MapObjects[i].Bounds.Height,
                                background.Bounds.Width,
                                background.Bounds.Height + 96
                                ),
                                new Rectangle(
                                    0,
                                    0,
                                    background.Bounds.Width,
                                    background.Bounds.Height + 64
                                ),
                                Color.White,
                                rotation,
                                Vector2.Zero,
                                SpriteEffects.None,
                                0.95f + 0.0001f * i
                            );
                        }
                        else
                        {
                            spriteBatch.Draw(background,
                                new Rectangle(
                                visibleArea.X - (visibleArea.X - map.ObjectLayers[farLayer].MapObjects[i].Bounds.X) * background.Bounds.Width / map.ObjectLayers[farLayer].MapObjects[i].Bounds.Width,
                                visibleArea.Y - (visibleArea.Y + background.Bounds.Height - map.ObjectLayers[farLayer].MapObjects[i].Bounds.Y - map.ObjectLayers[farLayer].MapObjects[i].Bounds.Height) * background.Bounds.Height / map.ObjectLayers[farLayer].MapObjects[i].Bounds.Height,
                                background.Bounds.Width,
                                background.Bounds.Height
                                ),
                                new Rectangle(
                                    0,
                                    0,
                                    background.Bounds.Width,
                                    background.Bounds.Height
                                ),
                                Color.White,
                                rotation,
                                Vector2.Zero,
                                SpriteEffects.None,
                                0.95f + 0.0001f * i
                            );
                        }
                    }
                }

                // All core layers

                if (map.TileLayers[0].Name == "Background3")
                {
                    // Tile layers are addressed by fixed position with a name check: 0 to 2
                    // backgrounds, 3 Static, and 4 to 6 foregrounds. A map with fewer than seven
                    // tile layers makes these index reads throw.
                    map.DrawLayer(spriteBatch, 0, visibleArea, 0.85f);
                }

                if (map.TileLayers[1].Name == "Background2")
                {
                    map.DrawLayer(spriteBatch, 1, visibleArea, 0.83f);
                }

                if (map.TileLayers[2].Name == "Background1")
                {
                    map.DrawLayer(spriteBatch, 2, visibleArea, 0.8f);
                }

                // exitObject is created only from an Exit layer, so every map needs one for this
                // call.
                exitObject.Draw(spriteBatch);

                if (soulEnabled)
                {
                    soulObject.Draw(spriteBatch);
                }

                spriteBatch.End();

                // Outside world 2 the light map is composited right after the backgrounds. The
                // static layer, characters and objects drawn afterwards appear over it.
                if (selectedWorld != 2)
                {
                    krypton.Draw(gameTime);
                }

            }

            // Second batch, with the same view, for the level geometry, the characters and all
            // objects.
            spriteBatch.Begin(SpriteSortMode.BackToFront,
                BlendState.AlphaBlend, null, null, null, null, view);

            if (!debug)
            {
                // Draw the level layer
                if (map.TileLayers[3].Name == "Static")
                {
                    // The Static tile layer is drawn at 0.7, in front of the background tiles.
                    map.DrawLayer(spriteBatch, 3, visibleArea, 0.7f);
                }
            }
            else
            {
                // Draw debug visuals (physics, pathfinding, other important things)
                view = camera.getSimTransform(ScreenManager);
                debugView.RenderDebugData(ref projection, ref view);
            }

            // Draw the characters
            if (charController != null && charController.Enabled)
            {
                // The controller's characters are drawn only while it is enabled.
                charController.Draw(spriteBatch);
            }

            switch (activeCharacter)
            {
                case Characters.Death:
                    death.Draw(spriteBatch);
                    // The guide line appears only while the stick is outside the 0.2 dead zone.
                    if (Math.Abs(leftStick.X) >= 0.2f || Math.Abs(leftStick.Y) >= 0.2f)
                    {
                        // Until world 0 level 2 is completed, guide opacity is 0.3 - 0.1 * level:
                        // 0.3 on level 0, 0.1 on level 2, and 0 from level 3.
                        if (!Global.playerProgress.WorldDatas[0].LevelDatas[2].completed)
                        {
                            spriteBatch.Draw(white,
                                new Rectangle(
                                    (int)ConvertUnits.ToDisplayUnits(death.body.Position.X),
                                    (int)ConvertUnits.ToDisplayUnits(death.body.Position.Y) - 20,
                                    5, 20
                                ), null, Color.White * (0.3f - 0.1f * selectedLevel), (float)angle, Vector2.UnitX * 16 + Vector2.UnitY * 280, SpriteEffects.None, 0.01f);
                        }
                        else
                        {
                            if (Global.displayGuide)
                            {
                                // After that level is completed, the guide shows only when
                                // enabled, with opacity min(0.3, (deaths - 10) * 0.03). 10 deaths
                                // give 0, 15 give 0.15, and 20 or more give 0.3.
                                spriteBatch.Draw(white,
                                    new Rectangle(
                                        (int)ConvertUnits.ToDisplayUnits(death.body.Position.X),
                                        (int)ConvertUnits.ToDisplayUnits(death.body.Position.Y) - 20,
                                        5, 20
                                    ),
                                    null,
                                    Color.White * Math.Min(0.3f, (float)(death.DeathCount - 10) * 0.03f),
                                    (float)angle,
                                    Vector2.UnitX * 16 + Vector2.UnitY * 280,
                                    SpriteEffects.None,
                                    0.01f);
                            }
                        }
                    }

                    if (debug)
                    {
                        // Debug readout of the active character's ground and wall contact and its
                        // activity, stacked 25 pixels apart near the view's top-left.
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onGround: " + death.OnGround.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 40),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onWall: " + death.OnWall.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 65),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "state: " + death.CharActivity.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 90),
                            Color.White
                        );
                    }
                    break;
                case Characters.AllSeeingEye:
                    eye.Draw(spriteBatch);
                    break;
                case Characters.UndeadIcarus:
                    icarus.Draw(spriteBatch);

                    if (debug)
                    {
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onGround: " + icarus.OnGround.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 40),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onWall: " + icarus.OnWall.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 65),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "state: " + icarus.CharActivity.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 90),
                            Color.White
                        );
                    }
                    break;
                case Characters.TheTraveler:
                    traveler.Draw(spriteBatch);
                    
                    if (debug)
                    {
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onGround: " + traveler.OnGround.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 40),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onWall: " + traveler.OnWall.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 65),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "state: " + traveler.CharActivity.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 90),
                            Color.White
                        );
                    }
                    break;
                case Characters.CaptainBuzzkill:
                    buzzkill.Draw(spriteBatch);

                    if (debug)
                    {
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onGround: " + buzzkill.OnGround.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 40),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "onWall: " + buzzkill.OnWall.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 65),
                            Color.White
                        );
                        spriteBatch.DrawString(
                            smallGameFont,
                            "state: " + buzzkill.CharActivity.ToString(),
                            new Vector2(visibleArea.X + 40, visibleArea.Y + 90),
                            Color.White
                        );
                    }
                    break;
            }

            // Draw all other game objects and toggleables.
            foreach (DirectedForceObject u in forceObjects)
            {
                u.Draw(spriteBatch);
            }

            foreach (ImpulseObject j in impulseObjects)
            {
                j.Draw(spriteBatch);
            }

            foreach(MovingObject m in movingObjects)
            {
                m.Draw(spriteBatch);
            }

            foreach (SpawnObject s in spawnObjects)
            {
                s.Draw(spriteBatch);
            }

            foreach (Pendulum p in pendulums)
            {
                p.Draw(spriteBatch);
            }

            foreach (HandHazard h in handHazards)
            {
                h.Draw(spriteBatch);
            }

            for (int i = 0; i < vikingHazards.Count; i++)
            {
                vikingHazards[i].Draw(spriteBatch);
            }

            foreach (SpringBoard s in springboards)
            {
                s.Draw(spriteBatch);
            }

            for (int i = 0; i < minotaurs.Count; i++)
            {
                minotaurs[i].Draw(spriteBatch);
            }

            for (int i = 0; i < shamblers.Count; i++)
            {
                shamblers[i].Draw(spriteBatch);
            }

            for (int i = 0; i < oscillatingObjects.Count; i++)
            {
                // Water has a back pass here and a front pass, DrawFore, in the last batch, so a
                // character appears between its two halves.
                oscillatingObjects[i].DrawBack(spriteBatch);
            }

            for (int i = 0; i < staticAnimations.Count; i++)
            {
                staticAnimations[i].Draw(spriteBatch);
            }

            for(int i = 0; i < tutors.Count; i++)
            {
                tutors[i].Draw(spriteBatch);
            }

            spriteBatch.End();

            // In world 2 the light map is composited after the level, characters and objects, so
            // they are shaded as well.
            if (selectedWorld == 2)
            {
                krypton.Draw(gameTime);
            }

            if (!debug)
            {
                // Last batch: near parallax, foreground tiles, HUD and the cutscene, all with the
                // same view matrix.
                spriteBatch.Begin(SpriteSortMode.BackToFront,
                    BlendState.AlphaBlend, null, null, null, null, view);

                // Foreground and Effects
                for (int i = 0; i < map.ObjectLayers[nearLayer].MapObjects.Length; i++)
                {
                    // Near objects use the same parallax rule as Distant, at depths 0.37 upward,
                    // in front of the foreground tiles.
                    if (backgroundList.TryGetValue(map.ObjectLayers[nearLayer].MapObjects[i].Name, out background))
                    {
                        spriteBatch.Draw(background,
                            new Rectangle(
                            visibleArea.X - (visibleArea.X - map.ObjectLayers[nearLayer].MapObjects[i].Bounds.X) * background.Bounds.Width / map.ObjectLayers[nearLayer].MapObjects[i].Bounds.Width,
                            visibleArea.Y - (visibleArea.Y + background.Bounds.Height - map.ObjectLayers[nearLayer].MapObjects[i].Bounds.Y - map.ObjectLayers[nearLayer].MapObjects[i].Bounds.Height) * background.Bounds.Height / map.ObjectLayers[nearLayer].MapObjects[i].Bounds.Height,
                            background.Bounds.Width,
                            background.Bounds.Height
                            ),
                            new Rectangle(
                                0,
                                0,
                                background.Bounds.Width,
                                background.Bounds.Height
                            ),
                            Color.White,
                            0f,
                            Vector2.Zero,
                            SpriteEffects.None,
                            0.37f + 0.0001f * i
                        );
                    }
                }

                // Draw foreground layers
                if (map.TileLayers[6].Name == "Foreground3")
                {
                    // Foreground tiles sit at 0.4, 0.45 and 0.5. Layer 6 is nearest the viewer.
                    map.DrawLayer(spriteBatch, 6, visibleArea, 0.4f);
                }

                if (map.TileLayers[5].Name == "Foreground2")
                {
                    map.DrawLayer(spriteBatch, 5, visibleArea, 0.45f);
                }

                if (map.TileLayers[4].Name == "Foreground1")
                {
                    map.DrawLayer(spriteBatch, 4, visibleArea, 0.5f);
                }

                // Wipe and HUD
                if (Global.displayTimer)
                {
                    // Timer with one decimal, for example 12.3. A black copy 2 pixels down and
                    // right at depth 0.11 sits behind it as a shadow.
                    spriteBatch.DrawString(
                        smallGameFont,
                        levelTimer.ToString("n1"),
                        new Vector2(visibleArea.X + 40, visibleArea.Y + 15),
                        Color.White,
                        0f,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.1f
                    );

                    //shadow
                    spriteBatch.DrawString(
                        smallGameFont,
                        levelTimer.ToString("n1"),
                        new Vector2(visibleArea.X + 42, visibleArea.Y + 17),
                        Color.Black,
                        0f,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.11f
                    );
                }

                for (int i = 0; i < oscillatingObjects.Count; i++)
                {
                    // Front pass of the water, drawn over the characters.
                    oscillatingObjects[i].DrawFore(spriteBatch);
                }

                if (firstRun)
                {
                    // Title card timeline: full opacity until 3 seconds, then fading with opacity
                    // 4 - t (0.5 at 3.5 s), and turned off after 4 seconds.
                    if (levelTimer > 4.0f)
                    {
                        firstRun = false;
                    }
                    else if (levelTimer > 3.0f)
                    {
                        spriteBatch.DrawString(
                            gameFont,
                            levelname.ToString(),
                            new Vector2(visibleArea.X + visibleArea.Width / 2 - gameFont.MeasureString(levelname.ToString()).X / 2, visibleArea.Y + 100),
                            Color.White * (4.0f - levelTimer),
                            0f,
                            Vector2.Zero,
                            1f,
                            SpriteEffects.None,
                            0.1f
                        );
                        //shadow
                        spriteBatch.DrawString(
                            gameFont,
                            levelname.ToString(),
                            new Vector2(visibleArea.X + visibleArea.Width / 2 - gameFont.MeasureString(levelname.ToString()).X / 2 + 2, visibleArea.Y + 102),
                            Color.Black * (4.0f - levelTimer),
                            0f,
                            Vector2.Zero,
                            1f,
                            SpriteEffects.None,
                            0.11f
                        );
                    }
                    else
                    {
                        switch(activeCharacter)
                        {
                            case Characters.Death:
                                // The black fade-in shows only on the first attempt, while the
                                // character's DeathCount is 0. Its opacity is clamp(1.25 - t, 0,
                                // 1), so it is full until 0.25 s, half at 0.75 s and gone at 1.25
                                // s. The white texture is scaled 100 times from the view's
                                // top-left.
                                if(death.DeathCount == 0)
                                {
                                    spriteBatch.Draw(white, new Vector2(visibleArea.X, visibleArea.Y), null, Color.Black * MathHelper.Clamp(1.25f - levelTimer, 0.0f, 1.0f), 0f, Vector2.Zero, 100f, SpriteEffects.None, 0.11f);
                                }
                                break;

                            case Characters.AllSeeingEye:
                                if (eye.DeathCount == 0)
                                {
                                    spriteBatch.Draw(white, new Vector2(visibleArea.X, visibleArea.Y), null, Color.Black * MathHelper.Clamp(1.25f - levelTimer, 0.0f, 1.0f), 0f, Vector2.Zero, 100f, SpriteEffects.None, 0.11f);
                                }
                                break;

                            case Characters.UndeadIcarus:
                                if (icarus.DeathCount == 0)
                                {
                                    spriteBatch.Draw(white, new Vector2(visibleArea.X, visibleArea.Y), null, Color.Black * MathHelper.Clamp(1.25f - levelTimer, 0.0f, 1.0f), 0f, Vector2.Zero, 100f, SpriteEffects.None, 0.11f);
                                }
                                break;

                            case Characters.TheTraveler:
                                if (traveler.DeathCount == 0)
                                {
                                    spriteBatch.Draw(white, new Vector2(visibleArea.X, visibleArea.Y), null, Color.Black * MathHelper.Clamp(1.25f - levelTimer, 0.0f, 1.0f), 0f, Vector2.Zero, 100f, SpriteEffects.None, 0.11f);
                                }
                                break;

                            case Characters.CaptainBuzzkill:
                                if (buzzkill.DeathCount == 0)
                                {
                                    spriteBatch.Draw(white, new Vector2(visibleArea.X, visibleArea.Y), null, Color.Black * MathHelper.Clamp(1.25f - levelTimer, 0.0f, 1.0f), 0f, Vector2.Zero, 100f, SpriteEffects.None, 0.11f);
                                }
                                break;
                        }

                        spriteBatch.DrawString(
                            gameFont,
                            levelname.ToString(),
                            new Vector2(visibleArea.X + visibleArea.Width / 2 - gameFont.MeasureString(levelname.ToString()).X / 2, visibleArea.Y + 100),
                            Color.White,
                            0f,
                            Vector2.Zero,
                            1f,
                            SpriteEffects.None,
                            0.1f
                        );
                        //shadow
                        spriteBatch.DrawString(
                            gameFont,
                            levelname.ToString(),
                            new Vector2(visibleArea.X + visibleArea.Width / 2 - gameFont.MeasureString(levelname.ToString()).X / 2 + 2, visibleArea.Y + 102),
                            Color.Black,
                            0f,
                            Vector2.Zero,
                            1f,
                            SpriteEffects.None,
                            0.11f
                        );
                    }
                }

                // Notice drawn horizontally centred 70 pixels below the top of the view while the
                // Space window is open.
                if(nokeyboard)
                {
                    spriteBatch.DrawString(
                            gameFont,
                            "Afterdeath can only be played with a controller. Keyboard will be added later.",
                            new Vector2(visibleArea.X + visibleArea.Width / 2 - gameFont.MeasureString("Afterdeath can only be played with a controller. Keyboard will be added later.").X / 2, visibleArea.Y + 70),
                            Color.White
                        );
                }

                if (Global.displayThumbstick)
                {
                    // Knob drawn 30 pixels from the left and 620 from the top of the view, offset
                    // by knobOffset. Y is subtracted because screen y grows downward. The base is
                    // drawn at depth 0.0002, just behind the knob.
                    spriteBatch.Draw(thumbstick,
                        new Rectangle(
                            visibleArea.X + 30 + (int)knobOffset.X,
                            visibleArea.Y + 620 - (int)knobOffset.Y,
                            70,
                            71
                        ), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.0001f);
                    spriteBatch.Draw(thumbstickbase,
                        new Rectangle(
                            visibleArea.X + 30,
                            visibleArea.Y + 620,
                            70,
                            71
                        ), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.0002f);
                }

                // Cutscenes

                // Stick intro to World 0
                if (selectedWorld == 0)
                {
                    if (selectedLevel == 0)
                    {
                        if (intro)
                        {
                            // The lair backdrop is 1 pixel taller than its texture and sits at the
                            // very back of the cutscene stack.
                            if (backgroundList.TryGetValue("laira", out background))
                            {
                                spriteBatch.Draw(background,
                                    new Rectangle(
                                        visibleArea.X,
                                        visibleArea.Y,
                                        background.Bounds.Width,
                                        background.Bounds.Height + 1
                                    ),
                                    new Rectangle(
                                        0,
                                        0,
                                        background.Bounds.Width,
                                        background.Bounds.Height
                                    ),
                                    Color.White,
                                    0f,
                                    Vector2.Zero,
                                    SpriteEffects.None,
                                    0.00009f
                                );
                            }

                            // The scythe disappears at 7.69 seconds, when the walking figure turns
                            // back.
                            if (levelTimer < 7.69f)
                            {
                                if (backgroundList.TryGetValue("scythe", out background))
                                {
                                    spriteBatch.Draw(background,
                                        new Rectangle(
                                            visibleArea.X + visibleArea.Width / 2 + 33,
                                            visibleArea.Y + 224,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        new Rectangle(
                                            0,
                                            0,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        Color.White,
                                        0f,
                                        Vector2.Zero,
                                        SpriteEffects.None,
                                        0.00008f
                                   );
                                }
                            }

                            if (backgroundList.TryGetValue("throne", out background))
                            {
                                spriteBatch.Draw(background,
                                    new Rectangle(
                                        visibleArea.X + visibleArea.Width / 2 - 51,
                                        visibleArea.Y + 160,
                                        background.Bounds.Width,
                                        background.Bounds.Height
                                    ),
                                    new Rectangle(
                                        0,
                                        0,
                                        background.Bounds.Width,
                                        background.Bounds.Height
                                    ),
                                    Color.White,
                                    0f,
                                    Vector2.Zero,
                                    SpriteEffects.None,
                                    0.00007f
                                );
                            }

                            // Death stands centred in the view using deathTextures frame 0.
                            spriteBatch.Draw(
                                sheetCommon,
                                new Rectangle(
                                    visibleArea.X + visibleArea.Width / 2 - 16,
                                    visibleArea.Y + 234,
                                    32,
                                    96
                                ),
                                deathTextures[0],
                                Color.White,
                                0f,
                                Vector2.Zero,
                                SpriteEffects.None,
                                0.00006f
                            );

                            // From 4.9 seconds the second figure appears. Until 6 seconds it stays
                            // at x + 1130, alternating frames 6 and 7.
                            if (levelTimer > 4.9f)
                            {
                                if (levelTimer < 6.0f)
                                {
                                    // levelTimer % 0.5 above 0.25 selects one frame for the second
                                    // half of every half-second, giving a 2 Hz alternation.
                                    if ((levelTimer % 0.5) > 0.25)
                                    {
                                        spriteBatch.Draw(
                                            sheetCommon,
                                            new Rectangle(
                                                visibleArea.X + 1130,
                                                visibleArea.Y + 224,
                                                64,
                                                96
                                            ),
                                            buzzkillTextures[6],
                                            Color.White,
                                            0f,
                                            Vector2.Zero,
                                            SpriteEffects.None,
                                            0.00004f
                                        );
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(
                                            sheetCommon,
                                            new Rectangle(
                                                visibleArea.X + 1130,
                                                visibleArea.Y + 224,
                                                64,
                                                96
                                            ),
                                            buzzkillTextures[7],
                                            Color.White,
                                            0f,
                                            Vector2.Zero,
                                            SpriteEffects.None,
                                            0.00004f
                                        );
                                    }
                                    // The pinned spot is recorded here so the next phase starts
                                    // walking from it.
                                    introPosition = Vector2.UnitX * (visibleArea.X + 1130) + Vector2.UnitY * (visibleArea.Y + 224);
                                }
                                else if (levelTimer < 7.69f)
                                {
                                    // From 6 to 7.69 seconds it alternates frames 8 and 9 while
                                    // moving left.
                                    if ((levelTimer % 0.5) > 0.25)
                                    {
                                        spriteBatch.Draw(
                                            sheetCommon,
                                            new Rectangle(
                                                (int)introPosition.X,
                                                (int)introPosition.Y,
                                                64,
                                                96
                                            ),
                                            buzzkillTextures[8],
                                            Color.White,
                                            0f,
                                            Vector2.Zero,
                                            SpriteEffects.None,
                                            0.00004f
                                        );
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(
                                            sheetCommon,
                                            new Rectangle(
                                                (int)introPosition.X,
                                                (int)introPosition.Y,
                                                64,
                                                96
                                            ),
                                            buzzkillTextures[9],
                                            Color.White,
                                            0f,
                                            Vector2.Zero,
                                            SpriteEffects.None,
                                            0.00004f
                                        );
                                    }
                                    // Moves 4.5 pixels per Draw call, about 270 pixels per second
                                    // at 60 frames per second.
                                    introPosition.X -= 4.5f;
                                }
                                else
                                {
                                    // After 7.69 seconds it alternates frames 2 and 3 while moving
                                    // right at the same per-frame step.
                                    if ((levelTimer % 0.5) > 0.25)
                                    {
                                        spriteBatch.Draw(
                                            sheetCommon,
                                            new Rectangle(
                                                (int)introPosition.X,
                                                (int)introPosition.Y,
                                                64,
                                                96
                                            ),
                                            buzzkillTextures[2],
                                            Color.White,
                                            0f,
                                            Vector2.Zero,
                                            SpriteEffects.None,
                                            0.00004f
                                        );
                                    }
                                    else
                                    {
                                        spriteBatch.Draw(
                                            sheetCommon,
                                            new Rectangle(
                                                (int)introPosition.X,
                                                (int)introPosition.Y,
                                                64,
                                                96
                                            ),
                                            buzzkillTextures[3],
                                            Color.White,
                                            0f,
                                            Vector2.Zero,
                                            SpriteEffects.None,
                                            0.00004f
                                        );
                                    }
                                    introPosition.X += 4.5f;
                                }

                                // Exit door images appear with the figure from 4.9 seconds, at
                                // fixed offsets from the view.
                                if (backgroundList.TryGetValue("exit", out background))
                                {
                                    spriteBatch.Draw(background,
                                        new Rectangle(
                                            visibleArea.X + 1100,
                                            visibleArea.Y + 184,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        new Rectangle(
                                            0,
                                            0,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        Color.White,
                                        0f,
                                        Vector2.Zero,
                                        SpriteEffects.None,
                                        0.00005f
                                    );
                                }

                                if (backgroundList.TryGetValue("exit1", out background))
                                {
                                    spriteBatch.Draw(background,
                                        new Rectangle(
                                            visibleArea.X + 1164,
                                            visibleArea.Y + 160,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        new Rectangle(
                                            0,
                                            0,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        Color.White,
                                        0f,
                                        Vector2.Zero,
                                        SpriteEffects.None,
                                        0.000033f
                                    );
                                }
                            }

                            if (levelTimer > 4.7f && levelTimer < 5.0f)
                            {
                                // The explosion sound is played through the controller's buzzkill,
                                // so this needs the Character layer. The latch keeps it to one
                                // play.
                                if (!explosionSoundPlayed)
                                {
                                    explosionSoundPlayed = true;
                                    charController.buzzkill.buzzkillDeathSound.Play();
                                }
                                if (backgroundList.TryGetValue("explosion", out background))
                                {
                                    // Three blasts grow from zero, scaled by (t - 4.6) / 0.3, (t -
                                    // 4.7) / 0.35 and (t - 4.6) / 0.35. At t = 4.75 the first is
                                    // half size and the second about 0.14 size. Each rotates about
                                    // its centre.
                                    spriteBatch.Draw(background,
                                            new Rectangle(
                                                visibleArea.X + 1150,
                                                visibleArea.Y + 290,
                                                (int)(background.Bounds.Width * (levelTimer - 4.6f) / 0.3f),
                                                (int)(background.Bounds.Height * (levelTimer - 4.6f) / 0.3f)
                                            ),
                                        new Rectangle(
                                            0,
                                            0,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        Color.White,
                                        0f,
                                        Vector2.UnitX * background.Bounds.Width / 2.0f + Vector2.UnitY * background.Height / 2.0f,
                                        SpriteEffects.None,
                                        0.000010f
                                    );

                                    spriteBatch.Draw(background,
                                            new Rectangle(
                                                visibleArea.X + 1115,
                                                visibleArea.Y + 240,
                                                (int)(background.Bounds.Width * (levelTimer - 4.7f) / 0.35f),
                                                (int)(background.Bounds.Height * (levelTimer - 4.7f) / 0.35f)
                                            ),
                                        new Rectangle(
                                            0,
                                            0,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        Color.White,
                                        -0.9f,
                                        Vector2.UnitX * background.Bounds.Width / 2.0f + Vector2.UnitY * background.Height / 2.0f,
                                        SpriteEffects.None,
                                        0.000032f
                                    );
                                    
                                    spriteBatch.Draw(background,
                                            new Rectangle(
                                                visibleArea.X + 1165,
                                                visibleArea.Y + 235,
                                                (int)(background.Bounds.Width * (levelTimer - 4.6f) / 0.35f),
                                                (int)(background.Bounds.Height * (levelTimer - 4.6f) / 0.35f)
                                            ),
                                        new Rectangle(
                                            0,
                                            0,
                                            background.Bounds.Width,
                                            background.Bounds.Height
                                        ),
                                        Color.White,
                                        0.9f,
                                        Vector2.UnitX * background.Bounds.Width / 2.0f + Vector2.UnitY * background.Height / 2.0f,
                                        SpriteEffects.None,
                                        0.000031f
                                    );
                                }
                            }

                            if (backgroundList.TryGetValue("lairb", out background))
                            {
                                // The lower lair image is drawn 321 pixels down, in front of most
                                // of the cutscene's characters.
                                spriteBatch.Draw(background,
                                    new Rectangle(
                                        visibleArea.X,
                                        visibleArea.Y + 321,
                                        background.Bounds.Width,
                                        background.Bounds.Height
                                    ),
                                    new Rectangle(
                                        0,
                                        0,
                                        background.Bounds.Width,
                                        background.Bounds.Height
                                    ),
                                    Color.White,
                                    0f,
                                    Vector2.Zero,
                                    SpriteEffects.None,
                                    0.000015f
                                );
                            }

                            // At 13 seconds the intro hands over to play: the timer restarts, the
                            // title card is armed, and the music starts if nothing is playing.
                            if (levelTimer > 13.0f)
                            {
                                levelTimer = 0.0f;
                                intro = false;
                                firstRun = true;
                                if (MediaPlayer.State == MediaState.Stopped)
                                {
                                    Global.musicPlayer.LoopOgg(musicFilename);
                                }
                            }
                        }
                    }
                }
                spriteBatch.End();
            }
            else
            {
                // Draw debug visuals (physics, pathfinding, other important things)
                view = camera.getSimTransform(ScreenManager);
                debugView.RenderDebugData(ref projection, ref view);
            }

            // Runs every frame after the scene, in both modes.
            DebugDraw();

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0 || pauseAlpha > 0)
            {
                // The fade combines the screen transition with the pause. Fully transitioned on
                // and fully paused gives lerp(0, 1, 0.5) = 0.5.
                float alpha = MathHelper.Lerp(1f - TransitionAlpha, 1f, pauseAlpha / 2);

                ScreenManager.FadeBackBufferToBlack(alpha);
            }
            
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Scans every tile column by column. Tiles with properties are dispatched on tileType.
        /// Ground and springboard tiles contribute outline edges that become closed loops once the
        /// whole layer is scanned. Death tiles become sensor circles, and the other types spawn
        /// hazards or pads at the tile. A tile with properties must have a tileType key, or the
        /// indexer throws.
        /// </summary>
        private void BuildCollisionShapeFromLayer(TileLayer layer, string data)
        {
            Body collisionShape;
            List<EdgeShape> edgeList = new List<EdgeShape>();
            List<EdgeShape> testList = new List<EdgeShape>();
            List<Body> deathList = new List<Body>();
            List<EdgeShape> springboardEdges = new List<EdgeShape>();

            /* Tile Compiling algorithm. Discovers all adjacent ground tiles in
             * the four cardinal directions, choosing to not create edges where
             * there is another ground tile.
             * It doesn't create the entire perimeter, so the tiles are compiled
             * into a vectors to create a set of closed polygonal shapes.
             */
            for (int i = 0; i < map.Width; i++)
            {
                for (int j = 0; j < map.Height; j++)
                {
                    if ((layer.Tiles[i][j] != null) && (tileset[layer.Tiles[i][j].SourceID].Properties.Count > 0))
                    {
                        switch (tileset[layer.Tiles[i][j].SourceID].Properties["tileType"].Value)
                        {
                            case ("ground"):
                                CompileEdgeList(layer, edgeList, i, j, "ground");
                                break;
                            case ("death"):
                                // Death tiles become static sensor circles with a 12-pixel radius
                                // at the tile centre, tagged "death" so contacts can identify
                                // them. Tile (3, 5) with 32-pixel tiles sits at (112, 176) pixels,
                                // or (3.5, 5.5) units.
                                collisionShape = BodyFactory.CreateCircle(
                                    world,
                                    ConvertUnits.ToSimUnits(12),
                                    1.0f,
                                    new Vector2(ConvertUnits.ToSimUnits((i + 0.5f) * map.TileWidth), ConvertUnits.ToSimUnits((j + 0.5f) * map.TileHeight)),
                                    "death"
                                    );
                                collisionShape.BodyType = BodyType.Static;
                                collisionShape.IsSensor = true;
                                collisionShape.UserData = "death";
                                deathList.Add(collisionShape);
                                break;
                            case ("hand1"):
                                // hand1 and hand2 differ only in which three frames they take.
                                // Each gets a 14-pixel circular shadow hull at the tile centre,
                                // placed in pixels, whereas the hazard itself gets simulation
                                // units.
                                handHazard = new HandHazard(
                                    world,
                                    new Vector2(ConvertUnits.ToSimUnits((i + 0.5f) * map.TileWidth), ConvertUnits.ToSimUnits((j + 0.5f) * map.TileHeight)),
                                    handHazardTextures.GetRange(0, 3),
                                    layer.Tiles[i][j].Rotation,
                                    layer.Tiles[i][j].Effects,
                                    krypton,
                                    random,
                                    true
                                    );
                                handHazards.Add(handHazard);
                                ShadowHull handshadow1 = ShadowHull.CreateCircle(14f, 11);
                                handshadow1.Position = new Vector2((i+0.5f) * map.TileWidth, (j+0.5f) * map.TileHeight);
                                krypton.Hulls.Add(handshadow1);
                                break;
                            case ("hand2"):
                                handHazard = new HandHazard(
                                    world,
                                    new Vector2(ConvertUnits.ToSimUnits((i + 0.5f) * map.TileWidth), ConvertUnits.ToSimUnits((j + 0.5f) * map.TileHeight)),
                                    handHazardTextures.GetRange(3, 3),
                                    layer.Tiles[i][j].Rotation,
                                    layer.Tiles[i][j].Effects,
                                    krypton,
                                    random,
                                    true
                                    );
                                handHazards.Add(handHazard);
                                ShadowHull handshadow2 = ShadowHull.CreateCircle(14f, 11);
                                handshadow2.Position = new Vector2((i + 0.5f) * map.TileWidth, (j + 0.5f) * map.TileHeight);
                                krypton.Hulls.Add(handshadow2);
                                break;
                            case ("viking_duel1"):
                                // Viking duels are placed at the tile's top-left corner in pixels,
                                // not at its centre in simulation units.
                                vikingHazard = new VikingHazard(
                                    world,
                                    new Vector2(i * map.TileWidth, j * map.TileHeight),
                                    sheetWorld,
                                    textureLookup,
                                    layer.Tiles[i][j].Effects,
                                    krypton,
                                    random,
                                    soundEffectList
                                    );
                                vikingHazards.Add(vikingHazard);
                                break;
                            case("lavafall"):
                                // Lava falls reuse the hand hazard with the first three frames and
                                // the final false argument, and they add no shadow.
                                handHazard = new HandHazard(
                                    world,
                                    new Vector2(ConvertUnits.ToSimUnits((i + 0.5f) * map.TileWidth), ConvertUnits.ToSimUnits((j + 0.5f) * map.TileHeight)),
                                    handHazardTextures.GetRange(0, 3),
                                    layer.Tiles[i][j].Rotation,
                                    layer.Tiles[i][j].Effects,
                                    krypton,
                                    random,
                                    false
                                    );
                                handHazards.Add(handHazard);
                                break;
                            case ("springboard"):
                                // Springboard tiles are compiled like ground but into their own
                                // list, so they form separate loops and also record anchor sides.
                                CompileEdgeList(layer, springboardEdges, i, j, "springboard");
                                break;
                            case ("jumppad"):
                                // Jump pads, minotaurs and shamblers take the tile centre in
                                // pixels.
                                jumpPad = new ImpulseObject(world, new Vector2((i + 0.5f) * map.TileWidth, (j + 0.5f) * map.TileHeight), map.TileHeight, map.TileWidth, sheetCommon, textureLookup, jumppadSound);
                                impulseObjects.Add(jumpPad);
                                break;
                            case ("minotaur"):
                                minotaur = new Minotaur(world, new Vector2((i + 0.5f) * map.TileWidth, (j + 0.5f) * map.TileHeight), sheetWorld, textureLookup, cameraBoundMin, cameraBoundMax, krypton);
                                minotaurs.Add(minotaur);
                                break;
                            case ("shambler"):
                                shambler = new Shambler(world, new Vector2((i + 0.5f) * map.TileWidth, (j + 0.5f) * map.TileHeight), sheetWorld, textureLookup, layer.Tiles[i][j].Effects, random);
                                shamblers.Add(shambler);
                                break;
                        }
                    }
                }
            }

            // Loops are built only after the full scan, because a loop can only close once every
            // tile's edges exist.
            ShapeFromEdgeList(edgeList, "ground");
            ShapeFromEdgeList(springboardEdges, "springboard");

            Trace.WriteLine("Collision shapes complete");
        }

        /* compile the edges of a tile in that layer
         * determine whether it's next to another tile of the same type
         * exclude the other tile's side
         */
        private void CompileEdgeList(TileLayer layer, List<EdgeShape> edgeList, int i, int j, string tileType)
        {

            /* Left Edge */

            tileset[layer.Tiles[i][j].SourceID].Properties.TryGetValue("corner",out cornerPosition);

            // The top and bottom checks below read diagonalPlaced to avoid doubling the slope set
            // on the left or right side.
            diagonalPlaced = false;
            // Left side: an edge is needed at the map border, beside an empty cell, or beside a
            // tile of another type. Same-type neighbours share the side, so no edge is added
            // there.
            if (i == 0 ||
                (layer.Tiles[i - 1][j] == null) ||
                tileset[layer.Tiles[i - 1][j].SourceID].Properties["tileType"].Value != tileType)
            {
                if (cornerPosition.Value != null && cornerPosition.Value == "lowerright")
                {
                    // A lowerright slope runs from the tile's top-right to its bottom-left. The
                    // 2-1, 3-1, 1-2 and 1-3 variants stretch the same kind of slope across two or
                    // three tiles.
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "upperright")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }

                else if (cornerPosition.Value != null && cornerPosition.Value == "upperright2-1")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 2) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "upperright1-2")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 2) * map.TileHeight)))));
                    diagonalPlaced = true;
                }

                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerright2-1")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 2) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerright3-1")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 3) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerright1-2")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 2) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerright1-3")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 3) * map.TileHeight)))));
                    diagonalPlaced = true;
                }

                else if ((cornerPosition.Value == null) &&
                         (cornerPosition.Value != "uppernull") &&
                         (cornerPosition.Value != "lowernull"))
                {
                    // Only tiles without a corner get a vertical left edge. Any other corner value
                    // not listed above gets none.
                    if (i != 0 && j != map.Height - 1 &&
                            layer.Tiles[i - 1][j + 1] != null &&
                            tileset[layer.Tiles[i - 1][j + 1].SourceID].Properties["tileType"].Value == tileType)
                    {
                        tileset[layer.Tiles[i - 1][j + 1].SourceID].Properties.TryGetValue("corner", out testcorner);
                        if (testcorner.Value != "lowerright" && testcorner.Value != "lowernull")
                        {
                            // Bevel for a step: when the tile diagonally below-left is the same
                            // type and has no lower corner, this edge ends at (x + 2, bottom - 1).
                            // That is exactly where the top edge of the below-left tile starts, so
                            // ShapeFromEdgeList can join them at a short slanted corner.
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth + 2), (float)((j + 1) * map.TileHeight - 1)))));
                        }
                        else
                        {
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                        }
                    }
                    else
                    {
                        edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    }
                }

                // A springboard's left side is anchored when it touches the map edge or a ground
                // tile. Each anchor is queued for the springboard loop it belongs to.
                if (tileType == "springboard")
                {
                    if (i == 0 || (layer.Tiles[i - 1][j] != null && tileset[layer.Tiles[i - 1][j].SourceID].Properties["tileType"].Value == "ground"))
                    {
                        anchorList.Add("left");
                    }
                }
            }

            /* Right Edge */

            if (i == map.Width - 1 ||
                (layer.Tiles[i + 1][j] == null) ||
                tileset[layer.Tiles[i + 1][j].SourceID].Properties["tileType"].Value != tileType)
            {
                // Right side mirrors the left: upperleft and lowerleft slopes and their stretched
                // variants replace the vertical edge.
                if (cornerPosition.Value != null && cornerPosition.Value == "upperleft")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerleft")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }

                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerleft2-1")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i - 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerleft3-1")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i - 2) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerleft1-2")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 2) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerleft1-3")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 3) * map.TileHeight)))));
                    diagonalPlaced = true;
                }


                else if (cornerPosition.Value != null && cornerPosition.Value == "upperleft2-1")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i - 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "upperleft1-2")
                {
                    edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 2) * map.TileHeight)))));
                    diagonalPlaced = true;
                }
                else if ((cornerPosition.Value == null) &&
                         (cornerPosition.Value != "uppernull") &&
                         (cornerPosition.Value != "lowernull"))
                {
                    if (i != map.Width - 1 && j != map.Height - 1 &&
                            layer.Tiles[i + 1][j + 1] != null &&
                            tileset[layer.Tiles[i + 1][j + 1].SourceID].Properties["tileType"].Value == tileType)
                    {
                        tileset[layer.Tiles[i + 1][j + 1].SourceID].Properties.TryGetValue("corner", out testcorner);
                        if (testcorner.Value != "lowerleft" && testcorner.Value != "lowernull")
                        {
                            // Mirror bevel: with a same-type tile diagonally below-right, the edge
                            // starts at (right - 2, bottom - 1), matching the bevelled top edge of
                            // that tile.
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth - 2), (float)((j + 1) * map.TileHeight - 1))),
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight)))));
                        }
                        else
                        {
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight)))));
                        }
                    }
                    else
                    {
                        edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight)))));
                    }
                }
                if (tileType == "springboard")
                {
                    // A springboard's right side is anchored at the map's right edge or against
                    // ground.
                    if (i == map.Width - 1 || (layer.Tiles[i + 1][j] != null && tileset[layer.Tiles[i + 1][j].SourceID].Properties["tileType"].Value == "ground"))
                    {
                        anchorList.Add("right");
                    }
                }

            }

            /* Top Edge */

            if (j == 0 ||
               (layer.Tiles[i][j - 1] == null) ||
               tileset[layer.Tiles[i][j - 1].SourceID].Properties["tileType"].Value != tileType)
            {
                // The top side of a lowerright or lowerleft tile gets that tile's slope only if no
                // slope was placed from the side checks.
                if (cornerPosition.Value != null && cornerPosition.Value == "lowerright")
                {
                    if (!diagonalPlaced)
                    {
                        edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    }
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "lowerleft")
                {
                    if (!diagonalPlaced)
                    {
                        edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                    }
                }

                else if ((cornerPosition.Value == null) ||
                         (cornerPosition.Value != "lowernull") &&
                         (cornerPosition.Value != "lowerleft2-1") &&
                         (cornerPosition.Value != "lowerright2-1") &&
                         (cornerPosition.Value != "lowerleft3-1") &&
                         (cornerPosition.Value != "lowerright3-1") &&
                         (cornerPosition.Value != "lowerleft1-2") &&
                         (cornerPosition.Value != "lowerright1-2") &&
                         (cornerPosition.Value != "lowerleft1-3") &&
                         (cornerPosition.Value != "lowerright1-3"))
                {
                    // Because && binds tighter than ||, the flat top is added when there is no
                    // corner, or when the corner is not one of the lower-slope names. Its end is
                    // bevelled toward a same-type tile diagonally above-left, or failing that
                    // above-right, unless that tile's slope already meets the corner.
                    if (i != 0 && j != 0 &&
                           layer.Tiles[i - 1][j - 1] != null &&
                           tileset[layer.Tiles[i - 1][j - 1].SourceID].Properties["tileType"].Value == tileType)
                    {
                        tileset[layer.Tiles[i - 1][j - 1].SourceID].Properties.TryGetValue("corner", out testcorner);
                        if (testcorner.Value != "lowerleft" &&
                            testcorner.Value != "lowerleft2-1" &&
                            testcorner.Value != "lowerleft3-1" &&
                            testcorner.Value != "lowernull")
                        {
                            // The top edge ends at (left - 2, top - 1), the same point where the
                            // right edge of the upper-left tile begins its bevel.
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth - 2), (float)(j * map.TileHeight - 1)))));
                        }
                        else
                        {
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight)))));
                        }
                    }
                    else if (i != map.Width - 1 && j != 0 &&
                           layer.Tiles[i + 1][j - 1] != null &&
                           tileset[layer.Tiles[i + 1][j - 1].SourceID].Properties["tileType"].Value == tileType)
                    {
                        tileset[layer.Tiles[i + 1][j - 1].SourceID].Properties.TryGetValue("corner", out testcorner);
                        if (testcorner.Value != "lowerright" &&
                            testcorner.Value != "lowerright2-1" &&
                            testcorner.Value != "lowerright3-1" &&
                            testcorner.Value != "lowernull")
                        {
                            // The top edge starts at (right + 2, top - 1), the same point where
                            // the left edge of the upper-right tile ends its bevel.
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth + 2), (float)(j * map.TileHeight - 1))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight)))));
                        }
                        else
                        {
                            edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight)))));
                        }
                    }
                    else
                    {
                        edgeList.Add(new EdgeShape(
                                ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                                ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight)))));
                    }
                }
            }

            /* Bottom Edge */

            if (j == map.Height - 1 ||
                (layer.Tiles[i][j + 1] == null) ||
                tileset[layer.Tiles[i][j + 1].SourceID].Properties["tileType"].Value != tileType)
            {
                // The bottom side of an upperleft or upperright tile gets that tile's slope if the
                // side checks placed none. The return just ends the method early, since this is
                // the last check.
                if (cornerPosition.Value != null && cornerPosition.Value == "upperleft")
                {
                    if (!diagonalPlaced)
                    {
                        edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                        return;
                    }
                }
                else if (cornerPosition.Value != null && cornerPosition.Value == "upperright")
                {
                    if (!diagonalPlaced)
                    {
                        edgeList.Add(new EdgeShape(
                            ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)(j * map.TileHeight))),
                            ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                        return;
                    }
                }
                else if ((cornerPosition.Value == null) ||
                    (cornerPosition.Value != "uppernull") &&
                    (cornerPosition.Value != "upperleft2-1") &&
                    (cornerPosition.Value != "upperleft1-2") &&
                    (cornerPosition.Value != "upperright2-1") &&
                    (cornerPosition.Value != "upperright1-2"))
                {
                    // Flat bottom runs left to right. Edges run down on the left, right along the
                    // bottom, up on the right and left along the top, so adjacent tiles produce
                    // endpoints that chain into one loop.
                    edgeList.Add(new EdgeShape(
                           ConvertUnits.ToSimUnits(new Vector2((float)(i * map.TileWidth), (float)((j + 1) * map.TileHeight))),
                           ConvertUnits.ToSimUnits(new Vector2((float)((i + 1) * map.TileWidth), (float)((j + 1) * map.TileHeight)))));
                }
            }
        }

        /// <summary>
        /// Turns loose edges into closed loops. Each pass starts a chain from the first remaining
        /// edge and consumes edges whose endpoint matches the chain's end until the chain returns
        /// to its start. The loop is then simplified, split into convex pieces for shadow hulls,
        /// and registered as a physics loop or springboard. Edges must form closed loops with
        /// exactly equal endpoints.
        /// </summary>
        private void ShapeFromEdgeList(List<EdgeShape> edgeList, string data)
        {
            Trace.WriteLine("Form " + data.ToString() + " collision shapes");
            List<Vertices> verticeList = new List<Vertices>();

            /* find closed shapes from edges. close them, create polygon, and add it to collision manager.
             */
            while (edgeList.Count > 0)
            {
                // add edges in order until you reach back to the first one, then stop
                // add first two points
                Vertices outline = new Vertices();
                // The first edge seeds the chain with both of its vertices and is removed from the
                // pool.
                outline.Add(edgeList[0].Vertex1);
                outline.Add(edgeList[0].Vertex2);
                edgeList.RemoveAt(0);

                bool closed = false;
                int index = 0;
                // Scans the pool cyclically. Example: a lone 32-pixel tile gives left
                // (0,0)-(0,32), right (32,32)-(32,0), top (32,0)-(0,0) and bottom (0,32)-(32,32).
                // The chain grows (0,0), (0,32), (32,32), (32,0) and closes when the top edge
                // returns to (0,0). Vertices are compared exactly, which holds because shared
                // corners come from identical pixel products.
                while (!closed && (edgeList.Count > 0))
                {
                    // try to add an index to the end of list
                    if (outline[outline.Count - 1] == edgeList[index].Vertex1)
                    {
                        // An edge can match in either direction. Its far endpoint is appended
                        // unless that endpoint is the chain's start, which closes the loop instead
                        // of duplicating the vertex.
                        if (edgeList[index].Vertex2 == outline[0])
                        { // If we're back to the first vertex, end this loop
                            closed = true;
                        }
                        else
                        {
                            outline.Add(edgeList[index].Vertex2);
                        }
                        edgeList.RemoveAt(index);
                        // Removing an edge shifts later edges down one slot. The decrement,
                        // together with the increment below, re-tests the same slot.
                        index--;
                    }
                    else if (outline[outline.Count - 1] == edgeList[index].Vertex2)
                    {
                        if (edgeList[index].Vertex1 == outline[0])
                        { // If we're back to the first vertex, end this loop
                            closed = true;
                        }
                        else
                        {
                            outline.Add(edgeList[index].Vertex1);
                        }
                        edgeList.RemoveAt(index);
                        index--;
                    }
                    //capture index quickly. If at the end of the list, set index to 0.
                    if (!closed)
                    {
                        // Wraps to the start of the pool so edges earlier in the list are checked
                        // again after the chain has grown.
                        index++;
                        if (index == edgeList.Count)
                        {
                            index = 0;
                        }
                    }
                }

                // Drops vertices lying on a straight line between their neighbours. A floor three
                // tiles long contributes top points at x = 96, 64, 32 and 0, and only the two ends
                // remain.
                outline = FarseerPhysics.Common.PolygonManipulation.SimplifyTools.CollinearSimplify(outline);
                // Splits the possibly concave outline into convex pieces for the hulls. The
                // physics loop below still uses the whole outline.
                List<Vertices> _vertList = BayazitDecomposer.ConvexPartition(outline);
                Vector2[] _drawVert;
                for (int i = 0; i < _vertList.Count; i++)
                {
                    _drawVert = new Vector2[_vertList[i].Count];
                    for (int j = 0; j < _vertList[i].Count; j++)
                    {
                        // Hull vertices are converted back to pixels, the space the light engine
                        // and the view matrix use.
                        _drawVert[j] = ConvertUnits.ToDisplayUnits(Vector2.UnitX * _vertList[i][j].X + Vector2.UnitY * _vertList[i][j].Y);
                    }
                    switch (data)
                    {
                        case "ground":
                        case "death":
                            // Only ground and death loops cast shadows. Springboards do not.
                            ShadowHull shadow = ShadowHull.CreateConvex(ref _drawVert);
                            krypton.Hulls.Add(shadow);
                            break;
                    }
                }

                // create a polygon corresponding to the outline
                Trace.WriteLine("Creating loop: " + outline.ToString());
                switch (data)
                {
                    case ("ground"):
                        
                        // Ground becomes a single loop body around the whole outline.
                        loopObject = new LoopPhysicsObject(world, outline, data, 0.0f, 0.6f);
                        break;

                    case ("death"):
                        loopObject = new LoopPhysicsObject(world, outline, data, 0.0f, 0.6f);
                        loopObject.loopbody.UserData = "death";
                        break;
                    case ("springboard"):
                        // Each springboard loop takes the oldest queued anchor side. At least one
                        // anchor must be queued for each loop, or anchorList[0] throws.
                        springBoard = new SpringBoard(world, outline, blank, anchorList[0], 0.0f, 0.6f);
                        springboards.Add(springBoard);
                        anchorList.RemoveAt(0);
                        break;
                }
            }
        }

        #endregion

        #region Exported Methods and Character related stuff

        /// <summary>
        /// Restores the per-attempt state of the soul, objects, controller and camera, and restarts
        /// the timer. Characters are not touched here, so replayLevel follows this with the active
        /// character's own reset.
        /// </summary>
        public void resetLevel()
        {
            levelTimer = 0.0f;
            if (soulEnabled)
                soulObject.Reset();

            for (int i = 0; i < movingObjects.Count; i++)
            {
                movingObjects[i].Reset();
            }

            for (int i = 0; i < spawnObjects.Count; i++)
            {
                spawnObjects[i].Reset();
            }

            for (int i = 0; i < pendulums.Count; i++)
            {
                pendulums[i].Reset();
            }

            foreach (DirectedForceObject d in forceObjects)
            {
                // Force regions clear their queues rather than being rebuilt.
                d.clearQueue();
            }

            foreach (Minotaur m in minotaurs)
            {
                // Minotaurs are re-enabled rather than reset.
                m.enableCharacter();
            }

            for (int i = 0; i < shamblers.Count; i++)
            {
                shamblers[i].reset();
            }

            for (int i = 0; i < staticAnimations.Count; i++)
            {
                staticAnimations[i].reset();
            }

            if (charController != null)
            {
                charController.Reset();
            }

            camera.Reset();
        }

        /// <summary>
        /// Switches the playable character. The current character is disabled and its counters
        /// cleared, tutor hints are reset, and the chosen one is either re-enabled or constructed
        /// at the spawn point. Sinister Squirrel and Saccharine Saviors, for which no character is
        /// built, leave the current one in play. LoadContent calls this once, and the pause menu
        /// path can call it again.
        /// </summary>
        public void selectCharacter(int selection)
        {
            //right now creating a character needs to be done from within a method so the class can resolve arguments

            // No character is built for these values, so the playing one stays in play untouched.
            if ((Characters)selection == Characters.SinisterSquirrel || (Characters)selection == Characters.SaccharineSaviors)
            {
                return;
            }

            if (firstRun)
            {
                // Clearing this suppresses the title card after a switch, including the first call
                // from LoadContent.
                firstRun = false;
            }

            // Check to see whether the selected character has been instantiated before
            bool alreadyBuilt = false;
            // A true result means the object already exists and is re-enabled instead of
            // constructed.
            alreadyBuilt = checkActiveCharacterList(selection);

            // Deactivate the last playable character
            deactivateCharacter();
            
            // Reset tutor tutorify bool
            for (int i = 0; i < tutors.Count; i++)
            {
                // Tutor hints start hidden for the new character.
                tutors[i].tutorify = false;
            }

            switch((Characters)selection)
            { 
                case Characters.Death:
                    activeCharacter = Characters.Death;

                    if (alreadyBuilt)
                    {
                        death.enableCharacter();
                    }
                    else
                    {
                        death = new Death(world, this, cameraBoundMin, cameraBoundMax, spawn,
                            sheetCommon, deathTextures, deathSoundEffectList, textureLookup);
                        // Stores unlockedCharacterList[selection], which equals selection because
                        // that list holds 0 to n-1.
                        activeCharacterList.Add(unlockedCharacterList[selection]);
                    }
                    break;

                case Characters.AllSeeingEye:
                    activeCharacter = Characters.AllSeeingEye;
                    // The eye's beam is switched on at selection. HandleInput then controls it
                    // from stick deflection.
                    eyeLight.IsOn = true;

                    if (alreadyBuilt)
                    {
                        eye.enableCharacter();
                    }
                    else
                    {
                        eye = new AllSeeingEye(world, spawn, sheetCommon, eyeTextures, cameraBoundMin, cameraBoundMax, this, squish1);
                        activeCharacterList.Add(unlockedCharacterList[selection]);
                    }
                    break;

                case Characters.UndeadIcarus: 
                    activeCharacter = Characters.UndeadIcarus;

                    if (alreadyBuilt)
                    {
                        icarus.enableCharacter();
                    }
                    else
                    {
                        icarus = new DeadIcarus(world, this, cameraBoundMin, cameraBoundMax, spawn, sheetCommon, textureLookup);
                        activeCharacterList.Add(unlockedCharacterList[selection]);
                    }
                    break;

                case Characters.TheTraveler:
                    activeCharacter = Characters.TheTraveler;

                    if (alreadyBuilt)
                    {
                        traveler.enableCharacter();
                    }
                    else
                    {
                        traveler = new TheTraveler(world, this, cameraBoundMin, cameraBoundMax, spawn, sheetCommon, textureLookup);
                        activeCharacterList.Add(unlockedCharacterList[selection]);
                    }
                    break;

                case Characters.CaptainBuzzkill:
                    activeCharacter = Characters.CaptainBuzzkill;
               
                    if (alreadyBuilt)
                    {
                        buzzkill.enableCharacter();
                    }
                    else
                    {
                        buzzkill = new CaptainBuzzkill(world, this, cameraBoundMin, cameraBoundMax, spawn,
                            sheetCommon, buzzkillTextures, buzzkillSoundEffectList, textureLookup, false);
                        activeCharacterList.Add(unlockedCharacterList[selection]);
                    }
                    break;

                // No character is built or enabled for these values.
                case Characters.SinisterSquirrel:
                case Characters.SaccharineSaviors:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Disables the active character and clears its counters. The null checks cover the first
        /// call from LoadContent, when activeCharacter holds its default and no object exists yet.
        /// </summary>
        private void deactivateCharacter()
        {
            // Zeroing the timer restarts the HUD time, title timing and scripted walk-in on every
            // character switch.
            levelTimer = 0.0f;

            switch (activeCharacter)
            {
                case Characters.Death:
                    if (death != null)
                    {
                        death.disableCharacter();
                        death.resetCounters();
                    }
                    break;

                case Characters.AllSeeingEye:
                    if (eye != null)
                    {
                        eye.disableCharacter();
                        // The eye's beam is switched off together with the eye itself.
                        eyeLight.IsOn = false;
                        eye.resetCounters();
                    }
                    break;

                case Characters.UndeadIcarus:
                    if (icarus != null)
                    {
                        icarus.disableCharacter();
                        icarus.resetCounters();
                    }
                    break;

                case Characters.TheTraveler:
                    if (traveler != null)
                    {
                        traveler.disableCharacter();
                        traveler.resetCounters();
                    }
                    break;

                case Characters.CaptainBuzzkill:
                    if (buzzkill != null)
                    {
                        buzzkill.disableCharacter();
                        buzzkill.resetCounters();
                    }
                    break;

                case Characters.SinisterSquirrel:
                case Characters.SaccharineSaviors:
                    break;
            }
        }

        /// <summary>
        /// Scans activeCharacterList for the selection. A hit means selectCharacter re-enables the
        /// stored object.
        /// </summary>
        private bool checkActiveCharacterList(int selection)
        {
            bool alreadyBuilt = false;

            for (int i = 0; i < activeCharacterList.Count; i++)
            {
                if (activeCharacterList[i] == selection)
                {
                    alreadyBuilt = true;
                }
            }

            return alreadyBuilt;
        }

        /// <summary>
        /// Public callback that opens LevelCompleteScreen with the timer, the counts passed in, the
        /// active character index and the soul result.
        /// </summary>
        public void levelComplete(int deathCount, int jumpCount, string charName)
        {
            // The soul result is soulObject.Collected() when a soul exists, and -1 otherwise.
            // Clearing soulEnabled also stops the soul's Update, Draw and Reset from then on.
            if (soulEnabled == true)
            {
                soulEnabled = false;
                ScreenManager.AddScreen(new LevelCompleteScreen(this, levelTimer, deathCount, jumpCount, (int)activeCharacter, soulObject.Collected(), selectedWorld, selectedLevel, pointerList), ControllingPlayer);
            }
            else
            {
                ScreenManager.AddScreen(new LevelCompleteScreen(this, levelTimer, deathCount, jumpCount, (int)activeCharacter, -1, selectedWorld, selectedLevel, pointerList), ControllingPlayer);
            }

            // buzzkill recording
            if (activeCharacter == Characters.CaptainBuzzkill && charController != null)
            {
                // For CaptainBuzzkill, the controller's recorded input is written out when the
                // level is completed.
                charController.WriteInputToFile();
            }
        }

        /// <summary>
        /// Restarts the attempt. Level objects are reset first, then only the active character is
        /// reset, and the camera is snapped to that character with zero velocity so it does not
        /// lead into the old motion.
        /// </summary>
        public void replayLevel()
        {
            resetLevel();

            switch (activeCharacter)
            {
                case Characters.Death:
                    death.levelReset();
                    death.resetCounters();
                    camera.adjustCamera(ScreenManager, death.Position, Vector2.Zero);
                    break;

                case Characters.AllSeeingEye:
                    eye.levelReset();
                    eye.resetCounters();
                    camera.adjustCamera(ScreenManager, eye.Position, Vector2.Zero);
                    break;

                case Characters.UndeadIcarus:
                    icarus.levelReset();
                    icarus.resetCounters();
                    camera.adjustCamera(ScreenManager, icarus.Position, Vector2.Zero);
                    break;

                case Characters.TheTraveler:
                    traveler.levelReset();
                    traveler.resetCounters();
                    camera.adjustCamera(ScreenManager, traveler.Position, Vector2.Zero);
                    break;

                case Characters.CaptainBuzzkill:
                    buzzkill.levelReset();
                    buzzkill.resetCounters();
                    camera.adjustCamera(ScreenManager, buzzkill.Position, Vector2.Zero);
                    break;

                case Characters.SinisterSquirrel:
                case Characters.SaccharineSaviors:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs after every Draw. It reads the keyboard directly instead of through InputState, so
        /// any connected keyboard works. Holding H outlines every shadow hull, holding L outlines
        /// every light's bounds, and holding J sets debug for the following Draw.
        /// </summary>
        private void DebugDraw()
        {
            // Selects the engine's DebugDraw technique and a wireframe, no-cull rasterizer. A new
            // rasterizer state object is created on every call.
            krypton.RenderHelper.Effect.CurrentTechnique = krypton.RenderHelper.Effect.Techniques["DebugDraw"];
            ScreenManager.GraphicsDevice.RasterizerState = new RasterizerState { CullMode = CullMode.None, FillMode = FillMode.WireFrame };
            KeyboardState keyboardState = Keyboard.GetState();
            if (keyboardState.IsKeyDown(Keys.H))
            {
                // The engine's vertex and index buffers are cleared before being refilled, so only
                // this frame's hulls are drawn.
                krypton.RenderHelper.ShadowHullVertices.Clear();
                krypton.RenderHelper.ShadowHullIndicies.Clear();

                foreach (ShadowHull hull in krypton.Hulls)
                {
                    krypton.RenderHelper.BufferAddShadowHull(hull);
                }

                foreach (EffectPass pass in krypton.RenderHelper.Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    krypton.RenderHelper.BufferDraw();
                }
            }
            // Light outlines reuse the same buffers, cleared again so hull geometry from the H
            // branch is not drawn twice.
            if (Keyboard.GetState().IsKeyDown(Keys.L))
            {
                krypton.RenderHelper.ShadowHullVertices.Clear();
                krypton.RenderHelper.ShadowHullIndicies.Clear();

                foreach (Light2D light in krypton.Lights)
                {
                    krypton.RenderHelper.BufferAddBoundOutline(light.Bounds);
                }

                foreach (EffectPass pass in krypton.RenderHelper.Effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    krypton.RenderHelper.BufferDraw();
                }
            }
            // Debug mode lasts only while J is held.
            if (Keyboard.GetState().IsKeyDown(Keys.J))
            {
                debug = true;
            }
            else
                debug = false;
        }

        #endregion
    }
}
