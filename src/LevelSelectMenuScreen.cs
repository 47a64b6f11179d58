/*
 * Shows a world map on which the player moves a skull cursor between levels with the left
 * thumbstick, then starts the chosen level with the jump input. LoadContent reads the level layout
 * from an XML file into the static worlds field. ConstructMapNavigation then turns each level's
 * pointer links into screen angles, and ConstructMapProgress uses the saved completion flags to
 * decide which levels are shown, which links are drawn and which moves are allowed. HandleInput
 * matches the stick angle against those angles to pick the next level, and rebuilds both tables
 * whenever the shoulder buttons or triggers change the world. Draw renders the background, the
 * link lines through a round-line manager and the level markers over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FuncWorks.XNA.XTiled;
using EasyStorage;
using Nuclex.Input;
using System.Xml.Serialization;
using System.IO;

namespace Afterdeath
{
    /// <summary>
    /// The map menu screen is the brain of the second level where the level is selected via thumbstick
    /// </summary>
    class LevelSelectMenuScreen : MenuScreen
    {
        /// <summary>
        /// Created on the first LoadContent call and kept afterwards, so later calls reuse the same
        /// manager and its loaded assets.
        /// </summary>
        ContentManager content;
        SpriteFont gameFont;
        /// <summary>
        /// Index into worlds.WorldDatas; HandleInput keeps it between 0 and 3, which Draw relies on
        /// when it indexes worldNameColors and picks the arrow icons.
        /// </summary>
        int selectedWorld;
        /// <summary>
        /// Index into the current world's LevelDatas; it is reset to 0 whenever the world changes.
        /// </summary>
        int selectedLevel;
        /// <summary>
        /// Candidate destination during one stick poll; it starts as the current level, so the
        /// cursor stays put when no link falls inside the cone.
        /// </summary>
        int nextLevel;
        /// <summary>
        /// Seconds accumulated since the last stick poll; HandleInput resets it after 0.15 s, which
        /// limits cursor moves to about six or seven per second.
        /// </summary>
        float input_time = 0; // time overall
        RoundLineCode.RoundLineManager roundLineManager;
        float lineRadius = 4;
        /// <summary>
        /// Link segments drawn in white; both lists hold endpoints already flipped to a y-up
        /// 1280x720 space by ConstructMapProgress.
        /// </summary>
        List<RoundLineCode.RoundLine> whiteRoundLines = new List<RoundLineCode.RoundLine>();
        List<RoundLineCode.RoundLine> blueRoundLines = new List<RoundLineCode.RoundLine>();
        Texture2D background, skeletal, sheetCommon;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Indices of completed levels in the current world, filled by ConstructMapProgress and
        /// drawn with the complete marker.
        /// </summary>
        List<int> completeLevels = new List<int>();
        /// <summary>
        /// Indices of reachable but unfinished levels. A level linked from two completed levels
        /// appears here twice.
        /// </summary>
        List<int> incompleteLevels = new List<int>();
        //source, the integers in the list are the destinationss
        List<int>[] pointerList = new List<int>[35];
        //navigation, angle in coorelation with pointing direction
        List<float[]> mapAngles = new List<float[]>(35);
        //pointers parallel to mapAngles
        List<int[]> mapPointers= new List<int[]>(35);
        /// <summary>
        /// distance is the angular gap of the current candidate and sdistance the smallest gap
        /// found so far in the same poll.
        /// </summary>
        float distance, sdistance;
        /// <summary>
        /// Seeded in LoadContent and used only to pick a music track when a level starts.
        /// </summary>
        Random rand;
        Song titleMusic;
        /// <summary>
        /// Static, so the deserialized layout is shared by every instance of this screen and
        /// survives between visits.
        /// </summary>
        public static Worlds worlds;
        /// <summary>
        /// Source rectangles into the sheet_common texture for button icons and the two level
        /// marker states.
        /// </summary>
        Rectangle Arect = new Rectangle(0, 238, 32, 32);
        Rectangle Xrect = new Rectangle(34, 238, 32, 32);
        Rectangle Brect = new Rectangle(68, 238, 32, 32);
        Rectangle Yrect = new Rectangle(102, 238, 32, 32);
        Rectangle LBrect = new Rectangle(136, 238, 64, 32);
        Rectangle RBrect = new Rectangle(204, 238, 64, 32);
        Rectangle LTrect = new Rectangle(646, 238, 32, 64);
        Rectangle RTrect = new Rectangle(646, 306, 32, 64);
        Rectangle level_complete = new Rectangle(374, 204, 32, 32);
        Rectangle level_incomplete = new Rectangle(374, 170, 32, 32);
        int clicked = 0;
        /// <summary>
        /// Background asset suffixes indexed by selectedWorld; "worldmap_" + worldPathNames[0]
        /// gives "worldmap_despair".
        /// </summary>
        readonly List<string> worldPathNames = new List<string> { "despair", "valhalla", "shadows", "sucrose", "distortion", "helices" };
        /// <summary>
        /// Text colour for the level name, one per reachable world 0 to 3.
        /// </summary>
        readonly List<Color> worldNameColors = new List<Color> { Color.Black, Color.Goldenrod, Color.DarkRed, Color.Purple };

        /// <summary>
        /// Only stores the starting world and level; all content and tables are built later in
        /// LoadContent.
        /// </summary>
        public LevelSelectMenuScreen(int selectedWorld, int selectedLevel)  : base("Choose Destination")
        {
            this.selectedWorld = selectedWorld;
            this.selectedLevel = selectedLevel;
        }
        /// <summary>
        /// Loads graphics content for this screen.
        /// </summary>
        public override void LoadContent()
        {
            // The manager is created once per screen, so a repeated LoadContent call does not
            // create a second manager.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            background = content.Load<Texture2D>("worldmap_" + worldPathNames[selectedWorld]);
            skeletal = content.Load<Texture2D>("skull_final");
            gameFont = content.Load<SpriteFont>("gamefont");
            spriteBatch = ScreenManager.SpriteBatch;

            sheetCommon = content.Load<Texture2D>("sheet_common");

            MediaState state = MediaPlayer.State;

            // Must run before the arrays below are sized, because it replaces worlds with the
            // freshly deserialized layout.
            LoadWorldData(content.RootDirectory);
            // Resized to the current world's level count; ConstructMapProgress writes
            // pointerList[i] by level index and leaves unreachable levels null.
            pointerList = new List<int>[worlds.WorldDatas[selectedWorld].LevelDatas.Length];
            mapAngles = new List<float[]>(worlds.WorldDatas[selectedWorld].LevelDatas.Length);
            mapPointers = new List<int[]>(worlds.WorldDatas[selectedWorld].LevelDatas.Length);

            roundLineManager = new RoundLineCode.RoundLineManager();
            roundLineManager.Init(ScreenManager.GraphicsDevice, content);
            // Navigation comes first so mapAngles is in place before input is handled. The
            // progress pass then fills pointerList and the line lists that Draw uses.
            ConstructMapNavigation();
            ConstructMapProgress();

            // The seed is the stored time of the first high score of the starting level, truncated
            // to int, so the same stored time always gives the same sequence of music choices.
            rand = new Random((int)Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[selectedLevel].highScores[0].time);
        }
        /// <summary>
        /// Handle user input for player to switch worlds and select a level
        /// </summary>
        /// <param name="input"></param>
        /// <param name="gameTime"></param>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Frame time keeps adding up even while no gamepad is connected.
            input_time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The timer resets on every poll, even when the stick rests inside the dead zone, so a
            // fresh push can wait up to 0.15 s before it moves the cursor.
            if (input_time > 0.15f && input.IsGamepadConnected(ControllingPlayer))
            {
                input_time = 0;
                Vector2 leftThumbStick = input.getLeftStick(ControllingPlayer);
                // Dead zone: one axis must pass 0.25 before the stick counts as a direction.
                if (Math.Abs(leftThumbStick.X) > 0.25f || Math.Abs(leftThumbStick.Y) > 0.25f)
                {
                    // The stick reports Y as positive upward, so the angle uses the same y-up
                    // convention as the negated angles stored in mapAngles, in the range -π to π.
                    float mapAngle = (float)Math.Atan2((double)leftThumbStick.Y, (double)leftThumbStick.X);
                    // 4 exceeds the 1.4 half-width of the cone, so the first link inside the cone
                    // becomes the first candidate.
                    sdistance = 4;// initialize an extremely high distance so that everything is less than it
                    nextLevel = selectedLevel;

                    // mapAngles[selectedLevel][i] and the level's pointer[i] were built in the
                    // same order by ConstructMapNavigation, so index i names both the direction
                    // and its destination.
                    for (int i = 0; i < mapAngles[selectedLevel].Length; i++)
                    {
                        // The cone spans 1.4 radians on each side of the stick direction, about 80
                        // degrees.
                        float coneStart = mapAngle - 1.4f;
                        if (mapAngles[selectedLevel][i] > MathHelper.PiOver2 && coneStart <= -MathHelper.Pi)
                        {
                            // When the lower edge passes below -π and the link points into the
                            // upper-left half, the edge is moved up by a full turn.
                            coneStart = MathHelper.TwoPi + coneStart;
                        }
                        else if (mapAngles[selectedLevel][i] < -MathHelper.PiOver2 && mapAngle >= MathHelper.Pi - 1.4f)
                        {
                            // Mirror case: the stick is near +π and the link points into the lower
                            // half, so the lower edge is moved down by a full turn.
                            coneStart = -MathHelper.TwoPi + coneStart;
                        }

                        // The upper edge is treated the same way, with shifts chosen by the link's
                        // half of the circle and where the cone crosses ±π.
                        float coneEnd = mapAngle + 1.4f;
                        if (mapAngles[selectedLevel][i] < -MathHelper.PiOver2 && coneEnd >= MathHelper.Pi)
                        {
                            coneEnd = -MathHelper.TwoPi + coneEnd;
                        }
                        else if (mapAngles[selectedLevel][i] > MathHelper.PiOver2 && mapAngle <= -(MathHelper.Pi - 1.4f))
                        {
                            coneEnd = MathHelper.TwoPi + coneEnd;
                        }

                        // A link is eligible only if the destination is in pointerList for this
                        // level, which ConstructMapProgress fills only for unlocked links, and its
                        // angle lies strictly between the two cone edges.
                        if (pointerList[selectedLevel].Contains(worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].pointer[i]) && mapAngles[selectedLevel][i] > Math.Min(coneStart, coneEnd) && mapAngles[selectedLevel][i] < Math.Max(coneEnd, coneStart))
                        {
                            // Gap from the cone's midpoint. With no wrap shift the midpoint equals
                            // the stick angle, so with the stick at 0 and links at 0.3 and -1.0
                            // the gaps are 0.3 and 1.0, and the link at 0.3 wins.
                            distance = Math.Abs(mapAngles[selectedLevel][i] - (coneStart + coneEnd) / 2);
                            if (distance < sdistance)
                            {
                                sdistance = distance;
                                nextLevel = worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].pointer[i];
                            }
                        }
                    }
                    // Applied once after all links are checked, so only the closest link moves the
                    // cursor.
                    selectedLevel = nextLevel;
                }
            }

            // Handle getting keypress from user to load level
            if (input.IsInputNewJump(ControllingPlayer))
            {
                // ensure level exists
                try
                {
                    // Level assets are numbered from 1, so world 0, level index 4 loads
                    // "Levels\0\5". A load failure of any kind logs a message and stops handling
                    // input for this frame.
                    content.Load<Map>(@"Levels\" + selectedWorld + @"\" + (selectedLevel + 1));
                }
                catch
                {
                    // The logged number is the 1-based asset number, not the internal index.
                    System.Diagnostics.Trace.WriteLine("Level " + (selectedLevel + 1) + " does not exist");
                    return;
                }

                // load the music for the level we're going to
                string musicPath = Path.Combine(new string[]{Path.GetDirectoryName(typeof(Global).Assembly.Location) + "\\Content\\Music\\" + selectedWorld + "\\" + worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].music[rand.Next(worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].music.Length)] + ".ogg"}).Replace('\\', Path.DirectorySeparatorChar);

                // Levels at index 25 and above pass the world index as the last GameplayScreen
                // argument; earlier levels pass 0.
                if (selectedLevel < 25)
                {
                    // Each GameplayScreen receives the same pointerList array this screen built,
                    // together with the chosen music path and a spawn offset of (0, 64).
                    LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameScreen[] { new GameplayScreen(selectedWorld, selectedLevel, worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].name, @"Levels\" + selectedWorld + @"\" + (selectedLevel + 1), Global.worldColors[selectedWorld], new Vector2(0f, 64f), ScreenManager.krypton, pointerList, musicPath, 0) });
                }
                else
                {
                    LoadingScreen.Load(ScreenManager, true, ControllingPlayer, new GameScreen[] { new GameplayScreen(selectedWorld, selectedLevel, worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].name, @"Levels\" + selectedWorld + @"\" + (selectedLevel + 1), Global.worldColors[selectedWorld], new Vector2(0f, 64f), ScreenManager.krypton, pointerList, musicPath, selectedWorld) });
                }
                // Returning here skips the cancel and world-change checks on the same frame a
                // level starts.
                return;
            }
            // leave the screen if cancel is pressed
            ExtendedPlayerIndex player;
            // Cancel is checked only after jump, so jump wins when both arrive on one frame.
            if (input.IsMenuCancel(ControllingPlayer, out player))
            {
                ExitScreen();
                return;
            }

            // use of the shoulder buttons to increase and decrease the world we're on
            if (input.IsShoulderRight(ControllingPlayer) || input.IsTriggerRight(ControllingPlayer))
            {
                // World 3 is the highest one reachable here, even though worldPathNames has six
                // entries.
                if (selectedWorld < 3)
                {
                    selectedWorld++;
                    // Every world change starts the cursor on level 0, which ConstructMapProgress
                    // always makes visible.
                    selectedLevel = 0;

                    mapAngles.Clear();
                    whiteRoundLines.Clear();
                    blueRoundLines.Clear();
                    // Reloads the map image for the new world through the same ContentManager,
                    // which keeps earlier textures loaded.
                    background = content.Load<Texture2D>("worldmap_" + worldPathNames[selectedWorld]);
                    // Must be sized for the new world before ConstructMapProgress runs, because
                    // that method indexes pointerList by level numbers of the new world.
                    pointerList = new List<int>[worlds.WorldDatas[selectedWorld].LevelDatas.Length];
                    ConstructMapNavigation();
                    ConstructMapProgress();
                }
            }
            else if (input.IsShoulderLeft(ControllingPlayer) || input.IsTriggerLeft(ControllingPlayer))
            {
                // World 0 is the lowest; this branch mirrors the forward world change above.
                if (selectedWorld > 0)
                {
                    selectedWorld--;
                    selectedLevel = 0;

                    mapAngles.Clear();
                    whiteRoundLines.Clear();
                    blueRoundLines.Clear();
                    background = content.Load<Texture2D>("worldmap_" + worldPathNames[selectedWorld]);
                    pointerList = new List<int>[worlds.WorldDatas[selectedWorld].LevelDatas.Length];
                    ConstructMapNavigation();
                    ConstructMapProgress();
                }
            }
        }
        /// <summary>
        /// This is called when the menu screen is drawn - it can be overridden by derived classes
        /// to add custom drawing code that will fit in with the rest of the menu scren rendering
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // The base menu draws first, so the full-viewport map background drawn next lies over
            // it.
            base.Draw(gameTime);
            spriteBatch.Begin();

            // draw the world background
            spriteBatch.Draw(background, new Rectangle(0, 0, ScreenManager.GraphicsDevice.Viewport.Width, ScreenManager.GraphicsDevice.Viewport.Height), Color.White);

            // draw the first level's skull from the xml data
            spriteBatch.Draw(sheetCommon, new Rectangle((int)worlds.WorldDatas[selectedWorld].LevelDatas[0].positionX - 16, (int)worlds.WorldDatas[selectedWorld].LevelDatas[0].positionY - 16, 32, 32), level_complete, Color.White);
            // The sprite batch is closed here so the round lines, drawn by their own manager, go
            // between the background and the markers.
            spriteBatch.End();

            roundLineManager.NumLinesDrawn = 0;

            // Scaling z to 0 and setting the z translation M43 to 0.5 puts every line at depth
            // 0.5.
            Matrix additionalTransform = Matrix.CreateScale(1f, 1f, 0f);
            additionalTransform.M43 = 0.5f;
            // Maps 1280x720 pixel space to clip space: x' = (x - 640) / 640 and y' = (y - 360) /
            // 360. A point at (640, 360) lands at the centre (0, 0), and (1280, 720) lands at (1,
            // 1).
            Matrix worldViewProj = Matrix.CreateTranslation(-640, -360f, 0f) * Matrix.CreateScale(0.00156250f, 0.0027777778f, 1f) * additionalTransform;

            // The threshold depends on line radius, transform and viewport width, so it is
            // recomputed every frame in case the viewport changes.
            roundLineManager.BlurThreshold = roundLineManager.ComputeBlurThreshold(lineRadius, worldViewProj, ScreenManager.GraphicsDevice.Viewport.Width);

            float time = (float)gameTime.TotalGameTime.TotalSeconds;
            // Uses the technique at index 6 of the manager's technique list for both line colours.
            string techniqueName = roundLineManager.TechniqueNames[6];

            roundLineManager.Draw(whiteRoundLines, lineRadius, Color.White, worldViewProj, time, techniqueName);
            // Blue lines are drawn after white ones, so they end up on top where the two overlap.
            roundLineManager.Draw(blueRoundLines, lineRadius, Color.DarkBlue, worldViewProj, time, techniqueName);

            spriteBatch.Begin();
            // draw the completed skulls
            for (int i = 0; i < completeLevels.Count; i++)
            {
                // The last ten levels of a world are tinted dark blue. With 35 levels, indices 0
                // to 24 are white and 25 to 34 are blue.
                if (completeLevels[i] < worlds.WorldDatas[selectedWorld].LevelDatas.Length-10)
                {
                    spriteBatch.Draw(sheetCommon, new Rectangle((int)worlds.WorldDatas[selectedWorld].LevelDatas[completeLevels[i]].positionX - 15, (int)worlds.WorldDatas[selectedWorld].LevelDatas[completeLevels[i]].positionY - 15, 30, 30), level_complete, Color.White);
                }
                else
                {
                    spriteBatch.Draw(sheetCommon, new Rectangle((int)worlds.WorldDatas[selectedWorld].LevelDatas[completeLevels[i]].positionX - 15, (int)worlds.WorldDatas[selectedWorld].LevelDatas[completeLevels[i]].positionY - 15, 30, 30), level_complete, Color.DarkBlue);
                }
            }
            // draw the incompleted skulls
            for (int i = 0; i < incompleteLevels.Count; i++)
            {
                // Same split for unfinished markers, drawn after the completed ones.
                if (incompleteLevels[i] < worlds.WorldDatas[selectedWorld].LevelDatas.Length-10)
                {
                    spriteBatch.Draw(sheetCommon, new Rectangle((int)worlds.WorldDatas[selectedWorld].LevelDatas[incompleteLevels[i]].positionX - 15, (int)worlds.WorldDatas[selectedWorld].LevelDatas[incompleteLevels[i]].positionY - 15, 30, 30), level_incomplete, Color.White);
                }
                else
                {
                    spriteBatch.Draw(sheetCommon, new Rectangle((int)worlds.WorldDatas[selectedWorld].LevelDatas[incompleteLevels[i]].positionX - 15, (int)worlds.WorldDatas[selectedWorld].LevelDatas[incompleteLevels[i]].positionY - 15, 30, 30), level_incomplete, Color.DarkBlue);
                }
            }

            // The level name is centred horizontally on the world's positionX, not the level's,
            // and placed 18 pixels above the world's positionY, so every name shows in one fixed
            // spot per world.
            spriteBatch.DrawString(gameFont, worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].name, (Vector2.UnitY * (worlds.WorldDatas[selectedWorld].positionY - 18)) + (Vector2.UnitX * (worlds.WorldDatas[selectedWorld].positionX - gameFont.MeasureString(worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].name).X / 2)), worldNameColors[selectedWorld]);
            // The 40x40 skull cursor is offset by -20 and -18, which sits it 2 pixels below the
            // marker centre.
            spriteBatch.Draw(skeletal, new Rectangle((int)worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].positionX-20, (int)worlds.WorldDatas[selectedWorld].LevelDatas[selectedLevel].positionY-18,40,40), Color.White);

            // draw world change arrows if availible
            switch (selectedWorld)
            {
                case 0:
                    spriteBatch.Draw(sheetCommon, new Rectangle(790, 45, 64, 32), RBrect, Color.White);
                    break;
                case 1:
                    spriteBatch.Draw(sheetCommon, new Rectangle(440, 5, 64, 32), LBrect, Color.White);
                    spriteBatch.Draw(sheetCommon, new Rectangle(775, 5, 64, 32), RBrect, Color.White);
                    break;
                case 2:
                    spriteBatch.Draw(sheetCommon, new Rectangle(350, 20, 64, 32), LBrect, Color.White);
                    spriteBatch.Draw(sheetCommon, new Rectangle(870, 20, 64, 32), RBrect, Color.White);
                    break;
                case 3:
                    spriteBatch.Draw(sheetCommon, new Rectangle(5, 65, 64, 32), LBrect, Color.White);
                    break;
                // Unreachable while selectedWorld stays within 0 to 3.
                default:
                    break;
            }
            spriteBatch.End();
        }
        /// <summary>
        /// creates a navigation list
        /// </summary>
        void ConstructMapNavigation()
        {
            // clear all lists
            Global.mapPointers.Clear();
            // Global.mapPointers and Global.mapMusic are cleared and refilled together with
            // mapAngles, so all three stay aligned with the current world's level indices.
            Global.mapMusic.Clear();
            // Clearing first is what lets the Add calls below land at index i for level i.
            mapAngles.Clear();

            // These scratch lists are reused for every level. Their contents are copied into fresh
            // arrays each time, so the stored arrays do not share storage.
            List<float> tempAngle = new List<float>();
            List<int> tempPointers = new List<int>();
            List<int> tempMusic = new List<int>();
            for (int i = 0; i < worlds.WorldDatas[selectedWorld].LevelDatas.Length; i++)
            {
                tempAngle.Clear();
                tempPointers.Clear();
                tempMusic.Clear();
                if (worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer.Length > 0)
                {
                    for (int j = 0; j < worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer.Length; j++)
                    {
                        tempPointers.Add(worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]);
                        // Screen y grows downward, so the atan2 result is negated to match the
                        // stick's y-up convention. A destination straight above gives atan2(-dy,
                        // 0) = -π/2, negated to π/2, the angle of a stick pushed up.
                        tempAngle.Add(-(float)Math.Atan2(worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionY - worlds.WorldDatas[selectedWorld].LevelDatas[i].positionY, worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionX - worlds.WorldDatas[selectedWorld].LevelDatas[i].positionX));
                    }
                }
                if (worlds.WorldDatas[selectedWorld].LevelDatas[i].music.Length > 0)
                {
                    for (int j = 0; j < worlds.WorldDatas[selectedWorld].LevelDatas[i].music.Length; j++)
                    {
                        tempMusic.Add(worlds.WorldDatas[selectedWorld].LevelDatas[i].music[j]);
                    }
                }
                // Every level gets an entry, even one with no links, which keeps the list index
                // equal to the level index.
                Global.mapPointers.Add(new int[tempPointers.Count]);
                tempPointers.CopyTo(Global.mapPointers[i]);
                Global.mapMusic.Add(new int[tempMusic.Count]);
                tempMusic.CopyTo(Global.mapMusic[i]);
                mapAngles.Add(new float[tempAngle.Count]);
                tempAngle.CopyTo(mapAngles[i]);
            }
        }
        /// <summary>
        /// creates a display of what has been completed and what hasn't
        /// </summary>
        void ConstructMapProgress()
        {
            // Rebuilds all progress state from scratch. pointerList is not cleared here, so
            // callers allocate a new array before calling.
            whiteRoundLines.Clear();
            blueRoundLines.Clear();
            completeLevels.Clear();
            incompleteLevels.Clear();
            for (int i = 0; i < worlds.WorldDatas[selectedWorld].LevelDatas.Length; i++)
            {
                // Indexes playerProgress with the same world and level numbers as worlds, so the
                // saved progress needs at least as many levels as the layout.
                if (Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[i].completed)
                {
                    completeLevels.Add(i);
                    // A completed level may move to all of its linked destinations.
                    pointerList[i] = new List<int>(worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer.Length);
                    if (worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer.Length > 0)
                    {
                        for (int j = 0; j < worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer.Length; j++)
                        {
                            pointerList[i].Add(worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]);
                            // An unfinished destination becomes visible, and its only allowed link
                            // is back to this source. If two completed levels lead to it, the
                            // later source overwrites the earlier one.
                            if (!Global.playerProgress.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].completed)
                            {
                                incompleteLevels.Add(worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]);
                                pointerList[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]] = new List<int>(1);
                                pointerList[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].Add(i);
                            }
                            // Lines are drawn only from the lower index to the higher one, and
                            // only from completed levels.
                            if (worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j] > i)
                            {
                                // With 35 levels, sources below index 24 draw white lines except
                                // the link into level 25. Sources from index 24 upward always draw
                                // blue.
                                if(i < (worlds.WorldDatas[selectedWorld].LevelDatas.Length-11))
                                {
                                    if (worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j] == 25)
                                    {
                                        // The y values are flipped with 720 - y because the line
                                        // transform in Draw treats y as growing upward.
                                        blueRoundLines.Add(new RoundLineCode.RoundLine(worlds.WorldDatas[selectedWorld].LevelDatas[i].positionX, 720 - worlds.WorldDatas[selectedWorld].LevelDatas[i].positionY, worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionX, 720 - worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionY));
                                    }
                                    else
                                    {
                                        whiteRoundLines.Add(new RoundLineCode.RoundLine(worlds.WorldDatas[selectedWorld].LevelDatas[i].positionX, 720 - worlds.WorldDatas[selectedWorld].LevelDatas[i].positionY, worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionX, 720 - worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionY));
                                    }
                                }
                                else
                                {
                                    blueRoundLines.Add(new RoundLineCode.RoundLine(worlds.WorldDatas[selectedWorld].LevelDatas[i].positionX, 720 - worlds.WorldDatas[selectedWorld].LevelDatas[i].positionY, worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionX, 720 - worlds.WorldDatas[selectedWorld].LevelDatas[worlds.WorldDatas[selectedWorld].LevelDatas[i].pointer[j]].positionY));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Level 0 is always shown, even with no progress. Its empty pointerList stops
                    // the stick from leaving it until it is completed.
                    if (i == 0)
                    {
                        incompleteLevels.Add(i);
                        pointerList[i] = new List<int>(0);
                    }
                }                
            }
        }
        /// <summary>
        /// writes xml levels for loading
        /// </summary>
        static void WriteWorldData()
        {
            // Builds a 35-slot world in code, fills slots 0 to 9, and writes its XML form to the
            // console. Slots 10 and up stay as WorldData's constructor leaves them.
            WorldData data = new WorldData(35);

            data.LevelDatas[0] = new LevelData();
            data.LevelDatas[0].name = "A Single Step";
            // pointer holds indices of levels in the same array that this level links to, and
            // music holds track numbers used as file names under Content\Music\<world>.
            data.LevelDatas[0].positionX = 95; data.LevelDatas[0].positionY = 86; data.LevelDatas[0].pointer = new int[] { 2 }; data.LevelDatas[0].music = new int[] { 1 };
            data.LevelDatas[1] = new LevelData();
            data.LevelDatas[1].name = "Memories Lost";
            data.LevelDatas[1].positionX = 282; data.LevelDatas[1].positionY = 90; data.LevelDatas[1].pointer = new int[] { 3 }; data.LevelDatas[1].music = new int[] { 4 };
            data.LevelDatas[2] = new LevelData();
            data.LevelDatas[2].name = "";
            data.LevelDatas[2].positionX = 513; data.LevelDatas[2].positionY = 96; data.LevelDatas[2].pointer = new int[] { 4 }; data.LevelDatas[2].music = new int[] { 1 };
            data.LevelDatas[3] = new LevelData();
            data.LevelDatas[3].name = "Chasm";
            data.LevelDatas[3].positionX = 744; data.LevelDatas[3].positionY = 99; data.LevelDatas[3].pointer = new int[] { 5 }; data.LevelDatas[3].music = new int[] { 2, 3, 4 };
            data.LevelDatas[4] = new LevelData();
            data.LevelDatas[4].name = "Shaft";
            data.LevelDatas[4].positionX = 960; data.LevelDatas[4].positionY = 100; data.LevelDatas[4].pointer = new int[] { 6 }; data.LevelDatas[4].music = new int[] { 2 };
            data.LevelDatas[5] = new LevelData();
            data.LevelDatas[5].name = "Leap Year";
            // A level with two pointers, like this one linking to 7 and 19, gives the map a fork
            // the stick can choose between.
            data.LevelDatas[5].positionX = 1192; data.LevelDatas[5].positionY = 105; data.LevelDatas[5].pointer = new int[] { 7,19 }; data.LevelDatas[5].music = new int[] { 3 };
            data.LevelDatas[6] = new LevelData();
            data.LevelDatas[6].name = "Top Shelf";
            data.LevelDatas[6].positionX = 866; data.LevelDatas[6].positionY = 176; data.LevelDatas[6].pointer = new int[] { 8 }; data.LevelDatas[6].music = new int[] { 1 };
            data.LevelDatas[7] = new LevelData();
            data.LevelDatas[7].name = "Precipice";
            data.LevelDatas[7].positionX = 605; data.LevelDatas[7].positionY = 232; data.LevelDatas[7].pointer = new int[] { 9 }; data.LevelDatas[7].music = new int[] { 1 };
            data.LevelDatas[8] = new LevelData();
            data.LevelDatas[8].name = "";
            data.LevelDatas[8].positionX = 378; data.LevelDatas[8].positionY = 281; data.LevelDatas[8].pointer = new int[] { 10, 22 }; data.LevelDatas[8].music = new int[] { 1 };
            data.LevelDatas[9] = new LevelData();
            data.LevelDatas[9].name = "Soulpit";
            data.LevelDatas[9].positionX = 500; data.LevelDatas[9].positionY = 600; data.LevelDatas[9].pointer = new int[] { 11 }; data.LevelDatas[9].music = new int[] { 1 };

            XmlSerializer serializer = new XmlSerializer(data.GetType());
            // The XML goes to standard output, not to the level file that LoadWorldData reads.
            serializer.Serialize(Console.Out, data);
            Console.WriteLine();
        }
        /// <summary>
        /// loads levels from xml
        /// </summary>
        /// <param name="contentDirectory"></param>
        static void LoadWorldData(string contentDirectory)
        {
            // The path is the executable's folder plus Content\Levels\ and the configured file
            // name. Backslashes are then swapped for the platform's separator.
            string fullPath = Path.Combine(new string[] { Path.GetDirectoryName(typeof(Global).Assembly.Location) + "\\Content\\" + "Levels\\" + Global.fileName_levels }).Replace('\\', Path.DirectorySeparatorChar);
            // Removes an "Afterdeath.exe\" segment from the path if one appears.
            fullPath = fullPath.Replace("Afterdeath.exe\\", "");
            // if the XML doesn't exist, return
            if (!File.Exists(fullPath))
            {
                // When the file is missing, worlds keeps whatever it held before this call.
                return;
            }

            // open the XML
            FileStream fstream = File.Open(fullPath, FileMode.Open, FileAccess.Read);

            // wrap the stream in a XmlSerializer object so we can load it
            XmlSerializer serializer = new XmlSerializer(typeof(Worlds));
            // Replaces the whole static layout at once, so every later index into worlds refers to
            // the newly read data.
            worlds = (Worlds)serializer.Deserialize(fstream);
            fstream.Close();

            for (int i = 0; i < worlds.WorldDatas.Length; i++)
            {
                for (int j = 0; j < worlds.WorldDatas[i].LevelDatas.Length; j++)
                {
                    // Copies each level name into the saved progress at the same world and level
                    // indices, so playerProgress must be at least as large as the loaded layout.
                    Global.playerProgress.WorldDatas[i].LevelDatas[j].name = worlds.WorldDatas[i].LevelDatas[j].name;
                }
            }
        }
    }
}
