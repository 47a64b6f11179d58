/*
 * Drives a physics-based player character (or, with the puppet flag, a copy that cannot die or
 * finish the level) through a per-frame state machine. Each Update probes contacts, runs any
 * respawn animation, advances airborne and brake timers, checks for reset, then switches on
 * CharActivity to animate and to call the running, jumping, wall-jumping and air-control handlers.
 * Collision callbacks from the physics world change the shared state between frames: they reset
 * the air timer and jump counter on landing, start death or level completion, and launch the body
 * off jump pads. Draw then picks a sprite frame and flips it to match the facing direction.
 * Defining TRACE keeps the Trace.WriteLine logging calls compiled in.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// Player character built on CompositeCharacter. State is carried in inherited fields such as
    /// CharActivity, SepTime, stateTime and the wall and ground flags, which the collision
    /// callbacks and Update both read and write.
    /// </summary>
    public class CaptainBuzzkill : CompositeCharacter
    {
        /// <summary>
        /// Motor speed used while walking with the stick fully over. HandleRunning scales it by
        /// stick deflection and uses its sign for direction.
        /// </summary>
        protected const float walkSpeed = 25f;
        /// <summary>
        /// Motor speed while the run input is held. Its sign gives the direction, and the mid-air
        /// tilt code in the Jump state divides by it.
        /// </summary>
        protected const float runSpeed = 45f;
        /// <summary>
        /// Declared here. The methods in this class take the controlling player as a parameter
        /// instead.
        /// </summary>
        protected ExtendedPlayerIndex playerIndex;
        /// <summary>
        /// Source rectangles on textureSheet, indexed by currentTexture. Frames 0–1 are idle, 2–3
        /// are the moving, fall and slide cycle, and 4–5 are the jump cycle.
        /// </summary>
        protected List<Rectangle> buzzkillTextures;
        /// <summary>
        /// Only the death sound is created in the constructor. It plays once per death from the
        /// Death state.
        /// </summary>
        public SoundEffectInstance buzzkillDeathSound, buzzkillJetSound;
        /// <summary>
        /// When true, death contacts are ignored, and touching the exit disables this character
        /// instead of completing the level.
        /// </summary>
        private bool puppet = false;

        /// <summary>
        /// Upper bound on JumpTime for the held-button upward force in the Jump state.
        /// OnWheel2Collision sets JumpTime straight to this value on contact.
        /// </summary>
        private float jumpMaxTime = 0.7f;
        /// <summary>
        /// Jumps left before landing. It starts at 2, each jump handler takes one, and a
        /// non-sensor, non-special wheel contact restores it to 2. Fall and Jump only allow another
        /// jump while it is above 0.
        /// </summary>
        private int doubleJump = 2;
        private float idlemaxtime = 0.8f;

        /// <summary>
        /// Force applied every frame while A is held in the Jump state. Negative Y is upward,
        /// matching the negative impulses used for jumps.
        /// </summary>
        protected Vector2 jumpForce = new Vector2(0, -800f);
        protected Vector2 speedLimit = new Vector2(10, 0);
        protected Vector2 airForce = new Vector2(1000f, 0);
        /// <summary>
        /// Only the Y component is read. It is the base upward part of a left-stick jump impulse.
        /// </summary>
        protected Vector2 jumpConstant = new Vector2(0, 400);
        /// <summary>
        /// X is the horizontal impulse per unit of left-stick X. Y is how much of that is removed
        /// as the stick also points vertically. At |stick.Y| = 1, no horizontal impulse remains.
        /// </summary>
        protected Vector2 jumpConstantX = new Vector2(50f, 50f);
        /// <summary>
        /// X adds downward impulse per unit of horizontal stick, so sideways jumps are lower. Y
        /// adds upward impulse per unit of upward stick.
        /// </summary>
        protected Vector2 jumpConstantY = new Vector2(75f, 125f);
        /// <summary>
        /// Base wall-jump impulse: X is the horizontal push away from the wall (250) and Y the
        /// upward push (500).
        /// </summary>
        protected Vector2 wallJumpConstant = new Vector2(250,500);
        /// <summary>
        /// X is the extra horizontal wall-jump impulse per unit of stick X. It is quartered when
        /// the stick points toward the wall.
        /// </summary>
        protected Vector2 wallJumpConstantX = new Vector2(40,0);
        /// <summary>
        /// Y is the extra upward wall-jump impulse per unit of upward stick.
        /// </summary>
        protected Vector2 wallJumpConstantY = new Vector2(0,150);


        public CaptainBuzzkill(
            FarseerPhysics.Dynamics.World world, GameplayScreen gameScreen,
            Vector2 cameraBoundMin, Vector2 cameraBoundMax,
            Vector2 position, Texture2D textureSheet, List<Rectangle> buzzkillTextures, List<SoundEffect> buzzkillSoundEffects,
            Dictionary<string, Rectangle> textureLookup, bool puppet)
            : base(world, gameScreen, cameraBoundMin, cameraBoundMax,
                position, 34f, 92f, 18f,
                textureSheet, textureLookup)
        {
            // The base class is given the fixed size values above. The wheel must fit inside the
            // body, so a wider-than-tall shape is rejected before any other setup.
            if (width > height)
            {
                throw new Exception("Error width > height: can't make character because wheel would stick out of body");
            }

            CharActivity = Activity.Idle;
            this.world = world;
            this.gameScreen = gameScreen;

            // Widens the camera bounds into reset bounds. The left and top edges move out by 40
            // and 120, the right and bottom by 40. A bound of (0,0)–(800,600) becomes
            // (-40,-120)–(840,640). Update sends the character to Death when its position leaves
            // this box.
            this.cameraBoundMin = cameraBoundMin - new Vector2(40f, 120f);
            this.cameraBoundMax = cameraBoundMax + Vector2.One * 40f;
            spawnPosition = position;
            this.textureSheet = textureSheet;
            this.buzzkillTextures = buzzkillTextures;
            this.textureLookup = textureLookup;
            // Seconds per animation frame. The state machine below picks frames from total game
            // time rather than from this value.
            frameTime = 0.09f;
            currentTexture = 0;

            //sounds
            buzzkillDeathSound = buzzkillSoundEffects[0].CreateInstance();
            buzzkillDeathSound.Volume = Global.effectsVolume;

            this.puppet = puppet;
            // A puppet is passed straight to Deathable(true) at construction.
            if (puppet) Deathable(true);
        }

        /// <summary>
        /// Wheel contact handler. Every path returns true, so the contact always stays active in
        /// the physics step. Death and exit bodies are recognized by the string stored in the other
        /// body's UserData.
        /// </summary>
        public override bool OnWheelCollision(FarseerPhysics.Dynamics.Fixture fix1, FarseerPhysics.Dynamics.Fixture fix2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            //if Buzzkill touches an object with userdata "death" or z "death" ignore the movement limit
            if (!puppet && fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                // stateTime 0 makes the Death state play all three death frames (18, 19, 20) from
                // the start.
                stateTime = 0;
                disableCharacter();
                // Tells the Death case to count this death, play the sound and reset timers
                // exactly once.
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("exit"))
            {
                if (puppet)
                {
                    disableCharacter();
                }
                else
                {
                    // Hands the current death and jump counts to the screen. The counts are not
                    // reset here.
                    gameScreen.levelComplete(DeathCount, JumpCount, "Captain Buzzkill's");
                }
            }
            else
            {
                // Sensor contacts are not ground, so they must not reset the air timer or refill
                // jumps.
                if (fix2.IsSensor)
                {
                    return true;
                }
                if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("jumppad"))
                {
                    // Jump pad: forces the Fall state and restarts its timer, so the launch is
                    // treated as airborne at once.
                    CharActivity = Activity.Fall;
                    fallTime = 0;
                    // Keeps only horizontal velocity. The upward impulse then gives the same
                    // launch height however fast the character was falling.
                    LinearVelocity = Vector2.UnitX * LinearVelocity.X;
                    ApplyImpulse(Vector2.UnitY * -700f);
                    return true;
                }
                else
                {
                    // Any other solid contact counts as landing. It zeroes the air timer that the
                    // state machine compares with sepMaxTime and refills both jumps.
                    SepTime = 0;
                    doubleJump = 2;
                }
            }
            return true;
        }

        /// <summary>
        /// Body contact handler. It only checks for death bodies and otherwise leaves the contact
        /// active.
        /// </summary>
        public override bool OnBodyCollision(FarseerPhysics.Dynamics.Fixture fix1, FarseerPhysics.Dynamics.Fixture fix2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            if (!puppet && fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }
            return true;
        }

        /// <summary>
        /// Second wheel's contact handler. Returning false on a death body disables that contact
        /// for this step, after the character has already been put into Death.
        /// </summary>
        public override bool OnWheel2Collision(FarseerPhysics.Dynamics.Fixture fix1, FarseerPhysics.Dynamics.Fixture fix2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            if (!puppet && fix2.Body.UserData!=null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
                return false;
            }
            if (fix2.IsSensor)
            {
                return true;
            }
            // A solid contact here also zeroes the air timer. The Jump state checks SepTime == 0
            // with OnGround to leave the jump.
            sepTime = 0;
            // Straightens the tilt left over from jumping, falling or sliding.
            body.Rotation = 0;
            // Stops further held-jump force. The Jump state requires JumpTime <= jumpMaxTime, so
            // adding one more frame's time pushes it past the limit.
            JumpTime = jumpMaxTime;
            return true;
        }

        /// <summary>
        /// Starts a jump on the frame A goes from released to pressed. Holding A does not repeat
        /// it, and only the Jump state's held-force branch uses the held button. The impulse is
        /// built from a stick and applied after vertical velocity is cleared.
        /// </summary>
        protected override void HandleJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.CurrentGamePadStates[(int)ControllingPlayer].Buttons.A == ButtonState.Pressed)
            {
                if (input.LastGamePadStates[(int)ControllingPlayer].Buttons.A == ButtonState.Released)
                {

                    CharActivity = Activity.Jump;
                    stateTime = 0;
                    JumpCount++;
                    Global.playerProgress.totalJumps++;
                    // Uses up one of the two jumps. The Fall and Jump states stop calling this
                    // once the count reaches 0.
                    doubleJump--;
                    jumpTime = 0;

                    calculateHorSpeedLimit();
                    // Starts the held-jump clock with this frame's elapsed time.
                    JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // With no gamepad connected, jumpImpulse is not recomputed and keeps the value
                    // from the previous jump.
                    if (input.IsGamepadConnected(ControllingPlayer))
                    {
                        Vector2 leftStick = input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left;
                        Vector2 rightStick = input.getRightStick(ControllingPlayer);

                        //left disabled
                        if (onLeftWall || onRightWall)
                        {
                            // Against a wall, the left stick's vertical part is forced to 1 (fully
                            // up). A wall jump from the ground always gets the full upward term.
                            leftStick = Vector2.UnitX * leftStick.X + Vector2.UnitY;
                        }
                        Trace.WriteLine(leftStick.ToString());

                        //right enabled
                        if (Math.Abs(rightStick.X) + Math.Abs(rightStick.Y) > 0.5f)
                        {
                            jumpImpulse.Y = Math.Abs(rightStick.X) * 75f - rightStick.Y * 75f - 500f;
                            jumpImpulse.X = rightStick.X * (75f - 50f * Math.Abs(rightStick.Y));
                        }
                        else
                        {
                            // Stick Y is positive up while the physics Y is positive down, so
                            // upward stick subtracts. With left stick (0,1): Y = 0 - 125 - 400 =
                            // -525 and X = 0. With (1,0): Y = 75 - 400 = -325 and X = 50 * (1 - 0)
                            // = 50.
                            jumpImpulse.Y = Math.Abs(leftStick.X) * jumpConstantY.X - leftStick.Y * jumpConstantY.Y - jumpConstant.Y;
                            jumpImpulse.X = leftStick.X * (jumpConstantX.X - jumpConstantX.Y * Math.Abs(leftStick.Y));
                        }
                    }

                    Trace.WriteLine("Impulse1: " + jumpImpulse.ToString());


                    //impose no up down jump against the wall
                    if ((onLeftWall && jumpImpulse.X <= 0) || (onRightWall && jumpImpulse.X >= 0))
                    {
                        Trace.WriteLine("wall imposition");
                        jumpImpulse.X = 0;
                        jumpImpulse.Y *= 1.25f;
                        Trace.WriteLine("Impulse2: " + jumpImpulse.ToString());
                    }
                    Trace.WriteLine("ActivityJumping:    " + CharActivity.ToString());

                    // Clears vertical velocity before the impulse, so jump height does not depend
                    // on current fall speed.
                    LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                    ApplyImpulse(jumpImpulse);
                }
            }
        }

        /// <summary>
        /// Jump from the Slide state, also on the rising edge of A. The push is always away from
        /// the wall, with the stick adding extra distance or trimming it.
        /// </summary>
        protected override void HandleWallJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.CurrentGamePadStates[(int)ControllingPlayer].Buttons.A == ButtonState.Pressed)
            {
                if (input.LastGamePadStates[(int)ControllingPlayer].Buttons.A == ButtonState.Released)
                {

                    calculateHorSpeedLimit();
                    stateTime = 0;
                    JumpCount++;
                    Global.playerProgress.totalJumps++;
                    CharActivity = Activity.Jump;
                    // Shares the two-jump budget with normal jumps.
                    doubleJump--;
                    jumpTime = 0;

                    Trace.WriteLine("ActivityWallJumping:    " + CharActivity.ToString());

                    if (input.IsGamepadConnected(ControllingPlayer))
                    {
                        Vector2 leftStick = input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left;
                        Trace.WriteLine(leftStick.ToString());

                        // Upward impulse is the 500 base plus 150 per unit of upward stick. Stick
                        // (0,1) gives -650 and stick (0,-1) gives -350.
                        jumpImpulse.Y = -wallJumpConstant.Y - leftStick.Y * wallJumpConstantY.Y;

                        // On a right wall the push is leftward. The stick pointing away (left, X <
                        // 0) adds the full 40 per unit: (-1,0) gives X = -290. Pointing toward the
                        // wall only adds a quarter, 10 per unit: (1,0) gives X = -240.
                        if (onRightWall)
                        {
                            if (leftStick.X < 0)
                                jumpImpulse.X = -wallJumpConstant.X + leftStick.X * wallJumpConstantX.X;
                            else
                                jumpImpulse.X = -wallJumpConstant.X + leftStick.X * wallJumpConstantX.X/4;

                        }
                        else if (onLeftWall)
                        {
                            // Mirror of the right-wall case. Stick (1,0) gives X = 290 and stick
                            // (-1,0) gives X = 240.
                            if (leftStick.X > 0)
                                jumpImpulse.X = wallJumpConstant.X + leftStick.X * wallJumpConstantX.X;
                            else
                                jumpImpulse.X = wallJumpConstant.X + leftStick.X * wallJumpConstantX.X/4;
                        }
                        else
                        {
                            // Neither wall flag is set. The direction follows the stick, and a
                            // centered stick leaves jumpImpulse.X unchanged from before.
                            if (leftStick.X < 0)
                                jumpImpulse.X = -wallJumpConstant.X - Math.Abs(leftStick.X) * wallJumpConstantX.X;
                            else if (leftStick.X > 0)
                                jumpImpulse.X = wallJumpConstant.X + Math.Abs(leftStick.X) * wallJumpConstantX.X;
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Gamepad not connected.");
                    }
                    // Clears vertical velocity first, as in HandleJumping, so the wall jump height
                    // is consistent.
                    LinearVelocity = Vector2.UnitX * body.LinearVelocity.X; ;
                    Trace.WriteLine("WallImpulse: " + jumpImpulse.ToString());
                    ApplyImpulse(jumpImpulse);

                    // Time spent on the wall counts toward progress when jumping off. Leaving the
                    // slide by landing adds it in the Slide state instead.
                    Global.playerProgress.slideTime += slideTime;

                    JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Sets the wheel motor from the left stick's X. Any stick deflection resets stateTime,
        /// which keeps the None state from timing out into Idle. A centered stick stops the motor.
        /// </summary>
        protected override void HandleRunning(InputState input, ExtendedPlayerIndex? ControllingPlayer)
        {

            if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X > 0f)
            {
                // Stick input ends an active brake by setting brakeTime to 1.1 before calling
                // disableBrake, the same call Update makes as brakeTime accumulates.
                if (brakeEnabled) 
                { 
                    brakeTime = 1.1f;
                    disableBrake();
                }
                stateTime = 0;
                // No rightward drive while pressed against a right wall. The motor keeps whatever
                // speed it had.
                if (!onRightWall)
                {
                    //run
                    if (input.IsInputRun(ControllingPlayer))
                    {
                        // The motor, texture index and activity are only set on a change of state.
                        // The facing and motor speed are set every frame.
                        if (CharActivity != Activity.Run)
                        {
                            Trace.WriteLine("ActivityRunning:    Run");
                            MotorEnabled = true;
                            activeTexture = 13;
                            CharActivity = Activity.Run;
                        }
                        drawLeft = false;
                        setMotorSpeed(runSpeed);
                    }
                    //walk
                    else
                    {
                        if (CharActivity != Activity.Walk)
                        {
                            Trace.WriteLine("ActivityRunning:    Walk");
                            MotorEnabled = true;
                            activeTexture = 5;
                            CharActivity = Activity.Walk;
                        }
                        drawLeft = false;
                        // Walk speed scales with deflection and has a floor. Stick 0.1 gives
                        // clamp(0.3) = 0.3, so speed is 7.5. Stick 0.5 gives 0.7, so 17.5. Any
                        // stick from 0.8 up gives the full 25.
                        setMotorSpeed(walkSpeed * MathHelper.Clamp(input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X + 0.2f, 0.3f, 1f));
                    }
                }
            }
            else if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X < 0f)
            {
                if(brakeEnabled) 
                { 
                    brakeTime = 1.1f;
                    disableBrake();
                }
                stateTime = 0;
                // No leftward drive while pressed against a left wall.
                if (!onLeftWall)
                {
                    //runleft
                    if (input.IsInputRun(ControllingPlayer))
                    {
                        if (CharActivity != Activity.Run)
                        {
                            Trace.WriteLine("ActivityRunning:    Run");
                            MotorEnabled = true;

                            activeTexture = 13;
                            CharActivity = Activity.Run;
                        }
                        drawLeft = true;
                        setMotorSpeed(-runSpeed);
                    }
                    //walkleft
                    else
                    {
                        if (CharActivity != Activity.Walk)
                        {
                            Trace.WriteLine("ActivityRunning:    Walk");
                            MotorEnabled = true;

                            activeTexture = 5;
                            CharActivity = Activity.Walk;
                        }

                        drawLeft = true;
                        // Mirror of the right walk. Stick -0.5 gives clamp(-0.7), so walkSpeed *
                        // -0.7 = -17.5. Any stick between 0 and -0.1 gives -7.5.
                        setMotorSpeed(walkSpeed * MathHelper.Clamp(input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X - 0.2f, -1f, -0.3f));
                    }
                }
            }
            else
            {
                // A centered stick stops the motor. On the ground, any non-idle activity drops to
                // None, which then counts up to Idle.
                setMotorSpeed(0f);
                if (OnGround && CharActivity != Activity.Idle && CharActivity != Activity.None)
                {
                    CharActivity = Activity.None;
                    Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                }
            }
        }

        /// <summary>
        /// One frame of the character. Respawn frames block everything else. After that come the
        /// timers, motor cutoff and reset check, then one state's handler runs. Some transitions
        /// return early, so nothing else happens that frame.
        /// </summary>
        public override void Update(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            // Refreshes the ground and wall contact flags. It probes to the wheel radius plus the
            // sensor length, converted to simulation units.
            pingContacts(world, wheelRadius + ConvertUnits.ToSimUnits(sensorLength));
            
            // After a death the death frames are played in reverse (20, 19, 18), 0.12 s each. Each
            // return skips input, physics handling and state changes until 0.36 s have passed.
            if (undeath)
            {
                if (respawnTime < 0.12f)
                {
                    deathAnimation = 20;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else if (respawnTime < 0.24f)
                {
                    deathAnimation = 19;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else if (respawnTime < 0.36f)
                {
                    deathAnimation = 18;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else
                {
                    undeath = false;
                }
            }
            //number of seconds since last contact with the ground or walls
            if (!OnGround && !OnWall)
            {
                SepTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            // Brake time accumulates each frame, and disableBrake is called every frame while the
            // brake is on.
            if (brakeEnabled)
            {
                brakeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                disableBrake();
            }

            //turn off motor at the adacency of the platform's end
            if (!OnGround && MotorEnabled && SepTime > sepMaxTime)
            {
                Trace.WriteLine("motor disabled: downSensor Separation");
                setMotorSpeed(0);
                MotorEnabled = false;
            }

            //reset conditions
            if (input.IsReset(ControllingPlayer) || Position.X<cameraBoundMin.X || Position.X>cameraBoundMax.X || Position.Y<cameraBoundMin.Y || Position.Y>cameraBoundMax.Y)
            {
                stateTime = 0.5f;
                CharActivity = Activity.Death;
                updateDeathCount = true;
            }
            switch (CharActivity)
            {
                //// Case: None
                case Activity.None:
                    {
                        // Grace period over while airborne: touching a wall starts a slide,
                        // otherwise a fall. The early return skips input for this frame.
                        if (!OnGround && SepTime > sepMaxTime)
                        {
                            if (OnWall)
                            {
                                CharActivity = Activity.Slide;
                                slideTime = 0;
                                Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                            }
                            else
                            {
                                calculateHorSpeedLimit();
                                CharActivity = Activity.Fall;
                                fallTime = 0;
                                Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                            }
                            return;
                        }

                        //play idle animation at the right moment
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // Alternates between two frames every 0.25 s of total game time: the first
                        // half of each 0.5 s period shows 3, the second half 2.
                        if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                        {
                            currentTexture = 2;
                        }
                        else
                        {
                            currentTexture = 3;
                        }

                        //turn off rotation on flat surface
                        body.Rotation = 0;

                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);

                        // Standing still longer than idleMaxTime switches to the idle animation.
                        if (stateTime > idleMaxTime)
                        {
                            CharActivity = Activity.Idle;
                        }
                        break;
                    }
                    // // Case: Idle
                case Activity.Idle:
                    {
                        //play idle animation
                        if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                        {
                            // Idle cycles frames 0 and 1. Draw never flips these two frames.
                            currentTexture = 0;
                        }
                        else
                        {
                            currentTexture = 1;
                        }

                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);

                        break;
                    }
                    // Case: Walk
                case Activity.Walk:
                    {
                        // Same airborne check as in None: after the grace period, slide if on a
                        // wall, otherwise fall.
                        if (!OnGround && SepTime > sepMaxTime)
                        {
                            if (OnWall)
                            {
                                CharActivity = Activity.Slide;
                                slideTime = 0;
                                Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                            }
                            else
                            {
                                calculateHorSpeedLimit();
                                CharActivity = Activity.Fall;
                                fallTime = 0;
                                Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                            }
                            return;
                        }

                        //turn off rotation on flat surface
                        body.Rotation = 0;

                        //play walk animation
                        if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                        {
                            currentTexture = 2;
                        }
                        else
                        {
                            currentTexture = 3;
                        }

                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);

                        break;
                    }
                    // Case: Run
                case Activity.Run:
                    {
                        // Running off an edge onto a wall starts a slide. The body is tilted 0.35
                        // rad, with the sign depending on which wall it touches.
                        if (!OnGround && SepTime > sepMaxTime)
                        {
                            if (OnWall)
                            {
                                CharActivity = Activity.Slide;
                                slideTime = 0;
                                Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                                if (onLeftWall)
                                {
                                    body.Rotation = 0.35f;
                                }
                                else if (onRightWall)
                                {
                                    body.Rotation = -0.35f;
                                }
                            }
                            else
                            {
                                calculateHorSpeedLimit();
                                CharActivity = Activity.Fall;
                                fallTime = 0;
                                Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                            }
                            return;
                        }

                        // Running into a wall holds a single frame and stays upright.
                        if (OnWall)
                        {
                            //turn off rotation on flat surface
                            currentTexture = 2;
                            body.Rotation = 0;
                        }
                        else
                        {

                            // Leans 0.1 rad in the stick's direction while running freely. A
                            // centered stick keeps the last lean.
                            if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X < 0f)
                            {
                                body.Rotation = -0.1f;
                            }
                            else if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X > 0f)
                            {
                                body.Rotation = 0.1f;
                            }

                            //play run animation
                            if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                            {
                                currentTexture = 2;
                            }
                            else
                            {
                                currentTexture = 3;
                            }
                        }
                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);

                        break;
                    }
                    // Case: Jump
                case Activity.Jump:
                    {
                        // Touching a wall while airborne in a jump turns it into a slide and tilts
                        // toward the wall side.
                        if (OnWall && !OnGround)
                        {
                            CharActivity = Activity.Slide;
                            slideTime = 0;
                            if (onLeftWall)
                            {
                                body.Rotation = 0.35f;
                            }
                            else if (onRightWall)
                            {
                                body.Rotation = -0.35f;
                            }

                            if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                            {
                                currentTexture = 4;
                            }
                            else
                            {
                                currentTexture = 5;
                            }
                            Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                        }
                        else if (input.CurrentGamePadStates[(int)ControllingPlayer].Buttons.A == ButtonState.Pressed &&
                            JumpTime <= jumpMaxTime && !OnGround)
                        {
                            JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            //play jump animation

                            if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                            {
                                currentTexture = 4;
                            }
                            else
                            {
                                currentTexture = 5;
                            }
                            body.ApplyForce(jumpForce, body.Position);

                            //quick hack to make jumping easier on uphill walks
                            if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X < 0f)
                            {
                                // Rotates 0.01 rad per frame toward a target of stickX * 0.1 plus
                                // 0.15 times the fraction of run speed. With stick 1 and velocity
                                // X 45, the target is 0.1 + 0.15 = 0.25. Steps only toward the
                                // target and never overshoot it by more than one step.
                                if (body.Rotation > input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X * 0.1f + body.LinearVelocity.X * 0.15f / runSpeed)
                                    body.Rotation -= 0.01f;
                            }
                            else if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X > 0f)
                            {
                                if (body.Rotation < input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X * 0.1f + body.LinearVelocity.X * 0.15f / runSpeed)
                                    body.Rotation += 0.01f;
                            }

                            // Air control runs every frame of the held boost.
                            HandleAir(input, gameTime, ControllingPlayer);
                        }
                        else if (SepTime > sepMaxTime && !OnGround)
                        {
                            calculateHorSpeedLimit();
                            CharActivity = Activity.Fall;
                            fallTime = 0;
                            Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                            if (doubleJump > 0)
                            {
                                HandleJumping(input, gameTime, ControllingPlayer);
                            }
                        }
                        else if (SepTime == 0 && OnGround)
                        {
                            CharActivity = Activity.None;
                            Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                        }
                        break;
                    }
                    // Case: Fall
                case Activity.Fall:
                    {
                        // Landing picks the next state from the stick: centered gives None,
                        // deflected gives Run or Walk depending on the run input. Fall time is
                        // credited to air time.
                        if (OnGround)
                        {
                            if (!(input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X < 0f) && !(input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X > 0f))
                            {
                                CharActivity = Activity.None;
                            }
                            else if (input.IsInputRun(ControllingPlayer))
                            {
                                CharActivity = Activity.Run;
                            }
                            else
                            {
                                CharActivity = Activity.Walk;
                            }
                            Global.playerProgress.airTime += fallTime;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());

                        }
                        else
                        {
                            // Reaching a wall mid-fall starts a slide with the same 0.35 rad wall
                            // tilt as from Run and Jump.
                            if (OnWall)
                            {
                                CharActivity = Activity.Slide;
                                slideTime = 0;
                                if (onLeftWall)
                                {
                                    body.Rotation = 0.35f;
                                }
                                else if (onRightWall)
                                {
                                    body.Rotation = -0.35f;
                                }
                                Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                            }
                            else
                            {
                                fallTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                //play fall animation
                                if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                                {
                                    currentTexture = 2;
                                }
                                else
                                {
                                    currentTexture = 3;
                                }
                                // While moving with the stick (or with it centered), the body
                                // tilts toward clamp(-velX / 40, -1, 1) * 0.3 by 0.01 rad per
                                // frame. Velocity X -20 gives a target of 0.15. Velocity X 40 or
                                // more gives -0.3.
                                if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X <= 0 && LinearVelocity.X < 0)
                                {
                                    if (body.Rotation < MathHelper.Clamp(-LinearVelocity.X / 40f, -1, 1) * 0.3f)
                                    {
                                        body.Rotation += 0.01f;
                                    }
                                }
                                else if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X >= 0 && LinearVelocity.X > 0)
                                {
                                    if (body.Rotation > MathHelper.Clamp(-LinearVelocity.X / 40f, -1, 1) * 0.3f)
                                    {
                                        body.Rotation -= 0.01f;
                                    }
                                }
                                // A second jump is allowed while falling if any remain. A fall
                                // straight off a ledge still has both, because the count only
                                // drops when a jump is made.
                                if (doubleJump > 0)
                                {
                                    HandleJumping(input, gameTime, ControllingPlayer);
                                }
                                HandleAir(input, gameTime, ControllingPlayer);
                            }
                        }
                        break;
                    }
                    // Case: Slide
                case Activity.Slide:
                    {
                        // Landing from a slide: any left or right input goes to Run, otherwise to
                        // None. The wall time is added to progress here.
                        if (OnGround)
                        {
                            if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer)) {
                                CharActivity = Activity.Run;
                            }
                            else
                            {
                                CharActivity = Activity.None;
                            }
                            
                            Global.playerProgress.slideTime += slideTime;
                            Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                        }
                        else if (!OnWall && SepTime > 0.15f)
                        {
                            calculateHorSpeedLimit();
                            CharActivity = Activity.Fall;
                            fallTime = 0;
                            Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                        }
                        else
                        {
                            slideTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                            //play slide animation
                            if (gameTime.TotalGameTime.TotalSeconds % 0.5f > 0.25)
                            {
                                currentTexture = 2;
                            }
                            else
                            {
                                currentTexture = 3;
                            }

                            // While sliding, the rising edge of A makes a wall jump and air
                            // control still applies.
                            HandleWallJumping(input, gameTime, ControllingPlayer);
                            HandleAir(input, gameTime, ControllingPlayer);
                        }
                        break;
                    }
                // Case: Death
                case Activity.Death:
                    {
                        //coolly waltz to the other side after ded
                        if (updateDeathCount)
                        {
                            DeathCount++;
                            Global.playerProgress.totalDeaths++;
                            JumpCount = 0;
                            updateDeathCount = false;
                            death = true;
                            respawnTime = 0;
                            buzzkillDeathSound.Play();
                        }

                        // Death frames 18, 19, 20 are shown for 0.12 s each. A death from a
                        // collision starts at stateTime 0 and plays all three. A reset starts at
                        // 0.5 and skips them.
                        if (stateTime < 0.12f)
                        {
                            deathAnimation = 18;
                            stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        else if (stateTime < 0.24f)
                        {
                            deathAnimation = 19;
                            stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        else if (stateTime < 0.36f)
                        {
                            deathAnimation = 20;
                            stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        else
                        {
                            // Hands over to the reverse respawn animation at the top of Update.
                            // The tilt is cleared before levelReset.
                            undeath = true;
                            death = false;
                            body.Rotation = 0;
                            levelReset();
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Draws the current frame at the body's position in display units, sized 64 by 96,
        /// centered on the frame's middle. Any nonzero rotation is drawn 0.05 rad further in the
        /// same direction.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (Enabled)
            {
                // Idle frames (0, 1), facing left, or touching a left wall draw the sheet as is.
                // Every other case is drawn mirrored, so the sheet's moving frames face left and
                // are flipped to face right.
                if (currentTexture < 2 || drawLeft || ((onLeftWall) && OnWall))
                {
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X),
                            (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 64, 96), buzzkillTextures[currentTexture], Color.White,
                            Math.Abs(body.Rotation) > 0 ? body.Rotation + (Math.Sign(body.Rotation) * 0.05f) : 0, Vector2.UnitX * buzzkillTextures[currentTexture].Width / 2 + Vector2.UnitY * buzzkillTextures[currentTexture].Height / 2,
                            SpriteEffects.None, 0.74f);
                    // Returning here makes sure one sprite is drawn per frame.
                    return;
                }
                else if (!(drawLeft) || ((onRightWall) && OnWall))
                {
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X),
                            (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 64, 96), buzzkillTextures[currentTexture], Color.White,
                            Math.Abs(body.Rotation) > 0 ? body.Rotation + (Math.Sign(body.Rotation) * 0.05f) : 0, Vector2.UnitX * buzzkillTextures[currentTexture].Width / 2 + Vector2.UnitY * buzzkillTextures[currentTexture].Height / 2,
                            SpriteEffects.FlipHorizontally, 0.74f);
                }
            }
        }
    }
}
