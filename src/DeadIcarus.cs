/*
 * Drives one player character through a state machine keyed on CharActivity, which Update advances
 * once per frame. Each frame, pingContacts first casts rays to refresh OnGround and the wall
 * flags. The current state then picks a sprite frame, calls the Handle methods for input, and
 * switches state when contacts or timers call for it. The collision callbacks run inside the
 * physics step and only set flags or the state (death, level exit, bounce pad), leaving the
 * follow-up work to the next Update. Draw reads the frame index, facing and offset that Update and
 * pingContacts leave behind, while jump, death, air and slide totals go to Global.playerProgress
 * as each state ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics;

using EasyStorage;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// Frame indices used across the class are 0-1 idle, 2-3 standing, 4-9 walk, 10-13 run, 14-15
    /// fast fall, 16-18 jump, 19-20 glide and 21-22 wall slide; they must match the order in which
    /// the constructor fills sourceTextureList.
    /// </summary>
    public class DeadIcarus : CompositeCharacter
    {
        #region Physics Members

        //The maximum duration of the jump.
        protected const float jumpMaxTime = 0.4f;
        //The press time after the first jump for gliding to be activated.
        protected const float glidePressMaxTime = 0.2f;

        //the forces applied to the end of the ladder when the player presses jump and in the air movement.
        protected Vector2 jumpForce = new Vector2(0, -850);

        //Speed limit.
        protected Vector2 speedLimit = new Vector2(10, 0);

        //Walking speed
        protected const float walkSpeed = 25f;
        //Running speed
        protected const float runSpeed = 45f;
        /// <summary>
        /// Horizontal force for air steering and gliding; HandleAir scales it by the glide
        /// direction or by the stick, so outside a glide a full right stick gives 1200 and a
        /// centred stick 600.
        /// </summary>
        protected Vector2 airForce = new Vector2(1200, 0);
        /// <summary>
        /// Base upward jump impulse; the Jump state subtracts its Y, so a jump with a centred stick
        /// and no charge gets an impulse of (0, -240).
        /// </summary>
        protected Vector2 jumpConstant = new Vector2(0f, 240f);
        /// <summary>
        /// X is the horizontal jump impulse for a full sideways stick, and Y is how much a vertical
        /// stick component takes away from it: stick (1, 0) gives 55, and stick (0.6, 0.8) gives
        /// 0.6 * (55 - 36) = 11.4.
        /// </summary>
        protected Vector2 jumpConstantX = new Vector2(55f, 45f);
        /// <summary>
        /// X cuts the upward jump impulse by 20 per unit of sideways stick, and Y turns the
        /// vertical stick into up to 100 of extra impulse.
        /// </summary>
        protected Vector2 jumpConstantY = new Vector2(20f, 100f);
        /// <summary>
        /// Wall jump base impulse; X is the push away from the wall, halved to 95 when the stick is
        /// centred, and Y 350 is the upward part before the stick's vertical term is added.
        /// </summary>
        protected Vector2 wallJumpConstant = new Vector2(190, 350);
        /// <summary>
        /// Per-unit stick scaling of the wall jump's horizontal push; only X is read.
        /// </summary>
        protected Vector2 wallJumpConstantX = new Vector2(120, 0);
        /// <summary>
        /// Per-unit stick scaling of the wall jump's vertical impulse; only Y is read, so a stick Y
        /// of 1 gives -350 - 190 = -540.
        /// </summary>
        protected Vector2 wallJumpConstantY = new Vector2(0, 190);
        /// <summary>
        /// Extra upward impulse per second of charge held in Prejump; charging stops once JumpTime
        /// passes 0.4, which adds roughly 390 * 0.4 = 156 at most.
        /// </summary>
        protected Vector2 glideJumpConstant = new Vector2(0, 390);

        //Physics controlled variables.
        protected float glidePressTime;
        protected float levelTime;

        #endregion

        #region R.Specific Memebers

        private SoundEffectInstance deathSound;

        /// <summary>
        /// True while the held-jump glide branch of HandleAir is active; the first frame without
        /// that branch halves horizontal speed and resets direction and glidePressTime.
        /// </summary>
        private bool gliding;
        /// <summary>
        /// Set when a jump starts or when the character walks or runs off a ledge. While it is
        /// true, holding jump does not glide; HandleAir clears it only on a fresh press after
        /// glidePressTime has passed glidePressMaxTime.
        /// </summary>
        private bool jumpPress;
        /// <summary>
        /// Set on landing from Fall with no direction held; it drives the landing frames in the
        /// None state and is cleared when that sequence ends or when the character walks or runs.
        /// </summary>
        private bool impact;
        /// <summary>
        /// Glide heading of -1, 0 or 1; it persists between frames while gliding, so letting go of
        /// the stick keeps the chosen heading until the glide ends and it returns to 0.
        /// </summary>
        private int direction;
        /// <summary>
        /// Horizontal pixel shift that Draw adds; Slide sets it to plus or minus 15, and every exit
        /// from sliding, a wall jump and a death put it back to 0.
        /// </summary>
        private float offset;
        private float rotation;

        //Textures
        Rectangle sourceTexture;
        /// <summary>
        /// Indexed by currentTexture, so the order of the Add calls below is the frame numbering
        /// the whole class relies on.
        /// </summary>
        List<Rectangle> sourceTextureList = new List<Rectangle>();

        #endregion

       /// <summary>
       /// Builds the frame list by looking up each named region in textureLookup. A missing name
       /// still adds an entry, because TryGetValue sets its out value to an empty Rectangle, so
       /// later indices stay aligned and only that frame comes out zero-sized.
       /// </summary>
       public DeadIcarus(World world, GameplayScreen gameScreen, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Vector2 position, Texture2D textureSheet, Dictionary<string, Rectangle> textureLookup)
           : base(world, gameScreen, cameraBoundMin, cameraBoundMax, position, 20, 64, 38, textureSheet, textureLookup)
        {
            CharActivity = Activity.Idle;

            //Level data
            this.world = world;
            this.gameScreen = gameScreen;
            // Widens the bounds that Update compares Position against: 40 beyond each side and the
            // bottom, and 120 past the minimum Y, so a minimum of (0, 0) becomes (-40, -120).
            this.cameraBoundMin = cameraBoundMin - new Vector2(40, 120);
            this.cameraBoundMax = cameraBoundMax + Vector2.One * 40;
            this.textureSheet = textureSheet;
            this.textureLookup = textureLookup;

            spawnPosition = position;
            JumpTime = 0;
            SepTime = 0;
            BrakeTime = 0;
            // Walk advances a frame each time animTime passes frameTime, so 0.15 gives about 6.7 frames
            // per second; Run compares against frameTime / 2.
            frameTime = 0.15f;

            //TEXTURES
            //0-standing1
            textureLookup.TryGetValue("icarus_standing1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //1-standing2
            textureLookup.TryGetValue("icarus_standing2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //2-standing3
            textureLookup.TryGetValue("icarus_standing3", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //3-standing4
            textureLookup.TryGetValue("icarus_standing4", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //4-walk1
            textureLookup.TryGetValue("icarus_walk1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //5-walk2
            textureLookup.TryGetValue("icarus_walk2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //6-walk3
            textureLookup.TryGetValue("icarus_walk3", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //7-walk4
            textureLookup.TryGetValue("icarus_walk4", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //8-walk5
            textureLookup.TryGetValue("icarus_walk5", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //9-walk6
            textureLookup.TryGetValue("icarus_walk6", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //10-run1
            textureLookup.TryGetValue("icarus_run1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //11-run2
            textureLookup.TryGetValue("icarus_run2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //12-run3
            textureLookup.TryGetValue("icarus_run3", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //13-run4
            textureLookup.TryGetValue("icarus_run4", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //14-fall1
            textureLookup.TryGetValue("icarus_fall1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //15-fall2
            textureLookup.TryGetValue("icarus_fall2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //16-jump1
            textureLookup.TryGetValue("icarus_jump1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //17-jump2
            textureLookup.TryGetValue("icarus_jump2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //18-jump3
            textureLookup.TryGetValue("icarus_jump3", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //19-glide1
            textureLookup.TryGetValue("icarus_glide1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //20-glide2
            textureLookup.TryGetValue("icarus_glide2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //21-slide1
            textureLookup.TryGetValue("icarus_slide1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            //22-slide2
            textureLookup.TryGetValue("icarus_slide2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
        }

        #region Collision calls

        /// <summary>
        /// Tags are tested in order. Death and exit are checked before the sensor test, so a sensor
        /// tagged either way still kills or ends the level, while a sensor tagged jumppad returns
        /// early and never bounces. Returning true keeps every contact active in Farseer.
        /// </summary>
        public override bool OnWheelCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                // Here the death only disables the character and sets the state; the counters and
                // the reset wait for the Death case in Update, where stateTime starting at 0 gives a 0.4 s
                // delay before levelReset.
                stateTime = 0;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("exit"))
            {
                // Hands this life's death and jump counts to the gameplay screen; the character's
                // own state is not changed here.
                gameScreen.levelComplete(DeathCount, JumpCount, "Undead Icarus'");
            }
            else if (fix2.IsSensor)
            {
                return true;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("jumppad"))
            {
                CharActivity = Activity.Fall;
                fallTime = 0;
                // Vertical speed is cleared before the impulse, so every bounce gets the same -700
                // kick whatever speed the character landed with.
                LinearVelocity = Vector2.UnitX * LinearVelocity.X;
                ApplyImpulse(Vector2.UnitY * -700);
            }
            else
            {
                // Any other solid contact restarts the airborne timer that Update compares with
                // 0.1.
                SepTime = 0;
            }

            return true;
        }

        /// <summary>
        /// Separation is ignored; leaving the ground is detected instead by the rays in
        /// pingContacts and by SepTime growing.
        /// </summary>
        public override void OnWheelSeparation(Fixture fix1, Fixture fix2)
        {
        }

        /// <summary>
        /// Only death contacts matter for this fixture; everything else, sensors included, returns
        /// true and collides normally.
        /// </summary>
        public override bool OnBodyCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }

            return true;
        }

        /// <summary>
        /// Works like OnWheelCollision without the exit or jump-pad cases; returning false on death
        /// cancels that contact in Farseer, so the hazard gets no collision response from this
        /// fixture.
        /// </summary>
        public override bool OnWheel2Collision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
                return false;
            }
            else if (fix2.IsSensor)
            {
                return true;
            }
            else
            {
                SepTime = 0;
            }
            return true;
        }
        
        #endregion

        #region Additional protected region

        /// <summary>
        /// Only a fresh press counts, and it zeroes stateTime, which also restarts the idle countdown. From
        /// Run the jump skips Prejump and goes straight to Jump with the motor still running, so
        /// there is no charge from holding the button. From the other grounded states the motor
        /// stops and Prejump lets a held button build up JumpTime.
        /// </summary>
        protected override void HandleJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer))
            {
                if (CharActivity == Activity.Run)
                {
                    stateTime = 0;
                    jumpPress = true;
                    JumpCount++;
                    Global.playerProgress.totalJumps++;
                    CharActivity = Activity.Jump;
                    return;
                }
                CharActivity = Activity.Prejump;
                stateTime = 0;
                jumpPress = true;
                setMotorSpeed(0);
                JumpCount++;
                Global.playerProgress.totalJumps++;
            }
        }

        /// <summary>
        /// Fires on a fresh press while in Slide, including the 0.1 s after leaving the wall, and
        /// switches straight to Fall. It zeroes glidePressTime and sets jumpPress, so holding the
        /// button afterwards does not glide at once. For the stick on a right wall, a centred stick
        /// gives X = -95; otherwise X = -190 - stickX * 120, so stick -1 gives -70 and stick +1
        /// gives -310. The left wall mirrors this, and Y = -350 - stickY * 190.
        /// </summary>
        protected override void HandleWallJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer))
            {
                calculateHorSpeedLimit();
                stateTime = 0;
                glidePressTime = 0;
                CharActivity = Activity.Fall;
                offset = 0;
                JumpCount++;
                Global.playerProgress.totalJumps++;
                jumpPress = true;
                JumpTime = 0;
                fallTime = 0;

                currentTexture = 17;

                Trace.WriteLine("ActivityWallJumping:    " + CharActivity.ToString());
                if (input.IsGamepadConnected(ControllingPlayer))
                {
                    Vector2 direction = input.getLeftStick(ControllingPlayer);
                    Trace.WriteLine(direction.ToString());
                    jumpImpulse.Y = -wallJumpConstant.Y - direction.Y * wallJumpConstantY.Y;
                    // The right wall is tested before the left. With neither flag set, as in the
                    // grace period after leaving a wall, the push follows the sign of the stick:
                    // stick X -0.5 gives -190 - 60 = -250.
                    if (onRightWall)
                    {
                        if (direction.X == 0)
                            jumpImpulse.X = -wallJumpConstant.X / 2;
                        else
                            jumpImpulse.X = -wallJumpConstant.X - direction.X * wallJumpConstantX.X;
                    }
                    else if (onLeftWall)
                    {
                        if (direction.X == 0)
                            jumpImpulse.X = wallJumpConstant.X / 2;
                        else
                            jumpImpulse.X = wallJumpConstant.X - direction.X * wallJumpConstantX.X;
                    }
                    else if (direction.X < 0)
                        jumpImpulse.X = -wallJumpConstant.X - Math.Abs(direction.X) * wallJumpConstantX.X;
                    else if (direction.X > 0)
                        jumpImpulse.X = wallJumpConstant.X + Math.Abs(direction.X) * wallJumpConstantX.X;
                }
                else
                {
                    Trace.WriteLine("Gamepad not connected.");
                }
                // Keeps horizontal speed and discards vertical speed, so the kick does not have to
                // overcome the downward slide.
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                Trace.WriteLine("WallImpulse: " + jumpImpulse.ToString());
                ApplyImpulse(jumpImpulse);
                // The slide ends here because the state becomes Fall, so its time is banked now
                // rather than by the Slide state's own exits.
                Global.playerProgress.slideTime += slideTime;
            }
        }

        /// <summary>
        /// Handles air control in three branches, checked in order: a fresh press re-arms gliding,
        /// a held button with jumpPress clear glides, and anything else steers with limited force.
        /// glidePressTime grows only in the third branch and gates the re-arm, so a new press
        /// counts only after more than 0.2 s spent there.
        /// </summary>
        protected override void HandleAir(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer) && !OnWall && glidePressTime > glidePressMaxTime)
            {
                // Clearing jumpPress lets the glide branch take over on the following frames while
                // the button stays down.
                jumpPress = false;
                // The glide starts from zero vertical speed instead of carrying the fall into it.
                LinearVelocity = Vector2.UnitX * LinearVelocity.X;
                
                if(!OnWall)
                    body.ApplyForce(jumpForce / 5);
            }
            else if (!jumpPress && input.IsInputJump(ControllingPlayer))
            {
                //Wing flapping animation
                if (gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                    currentTexture = 20;
                else
                    currentTexture = 19;

                //Handle lateral direction
                if (input.IsInputLeft(ControllingPlayer))
                {
                    direction = -1;
                    if (CharActivity != Activity.Slide)
                        drawLeft = true;
                }
                else if (input.IsInputRight(ControllingPlayer))
                {
                    direction = 1;
                    if (CharActivity != Activity.Slide)
                        drawLeft = false;
                }

                //Horizontal Acceleration & Gliding
                if (direction != 0)
                {
                    // While gliding with a heading, the full jumpForce (-850) acts as lift instead
                    // of the one fifth used elsewhere.
                    gliding = true;

                    if (!OnWall)
                        body.ApplyForce(jumpForce);

                    // Pressing into a touched wall adds only 40 toward it. Otherwise airForce
                    // (1200) is added only while horizontal speed is under 90, which caps glide
                    // speed.
                    if (onLeftWall && direction < 0)
                    {
                        body.ApplyForce(Vector2.UnitX * -40);
                    }
                    else if (onRightWall && direction > 0)
                    {
                        body.ApplyForce(Vector2.UnitX * 40);
                    }
                    else if (Math.Abs(LinearVelocity.X) < 90)
                    {
                        body.ApplyForce(airForce * direction);
                    }
                }
                //Horizontal deceleration
                else
                {
                    // Reached only when the glide began with no sideways input, because direction
                    // sticks once set. Above 5 in either direction, the force pushes along the
                    // current travel together with the small lift; between -5 and 5 nothing is
                    // applied and gliding is not set.
                    if (LinearVelocity.X < -5)
                    {
                        gliding = true;
                        body.ApplyForce(jumpForce / 5);
                        body.ApplyForce(-airForce);
                    }
                    else if (LinearVelocity.X > 5)
                    {
                        gliding = true;
                        body.ApplyForce(jumpForce / 5);
                        body.ApplyForce(airForce);
                    }
                }
            }
            else
            {
                //Stopping gliding
                if (gliding)
                {
                    // The first frame out of a glide halves horizontal speed, keeps vertical
                    // speed, and restarts the re-arm timer at 0.
                    gliding = false;
                    direction = 0;
                    glidePressTime = 0f;
                    LinearVelocity = Vector2.UnitX * LinearVelocity.X / 2 + Vector2.UnitY * LinearVelocity.Y;
                }
                //Lift animation timer
                glidePressTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                //Small lift
                if (!OnWall)
                    body.ApplyForce(jumpForce / 5);

                //Horizontal acceleration.
                if (input.IsInputRight(ControllingPlayer) && !onRightWall)
                {
                    if (CharActivity != Activity.Slide)
                        drawLeft = false;
                    // maxSpeed works as a ratcheting cap: force is applied only while speed is
                    // below it, and the cap then drops to the current speed if that is above
                    // speedLimit.X (10). For example, with a cap of 15 and a speed of 12, the cap
                    // becomes 12 and the force applies; at 13 on the next frame no force is
                    // applied.
                    if (body.LinearVelocity.X < maxSpeed)
                    {
                        if (body.LinearVelocity.X > speedLimit.X)
                            maxSpeed = body.LinearVelocity.X;
                        else
                            maxSpeed = speedLimit.X;
                        // Force scales with the stick: (1 + stickX) / 2 gives 1200 at full right,
                        // 900 at 0.5 and 600 when the stick reads centred.
                        body.ApplyForce(airForce * (1 + input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X) / 2, body.Position);
                        stateTime = 0;
                    }
                }
                else if (input.IsInputLeft(ControllingPlayer) && !onLeftWall)
                {
                    if (CharActivity != Activity.Slide)
                        drawLeft = true;
                    // Mirrors the right branch, with minSpeed as the cap and -speedLimit.X (-10)
                    // as its limit.
                    if (body.LinearVelocity.X > minSpeed)
                    {
                        if (body.LinearVelocity.X < -speedLimit.X)
                            minSpeed = body.LinearVelocity.X;
                        else
                            minSpeed = -speedLimit.X;
                        // (-1 + stickX) / 2 gives -1200 at full left and -600 when the stick reads
                        // centred.
                        body.ApplyForce(airForce * (-1 + input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X) / 2, body.Position);
                        stateTime = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the sign of the stick's X. Either direction drives the wheel motor unless
        /// that side has a wall, and a held run input picks runSpeed (45) over the scaled walk
        /// speed. activeTexture is set only on entering Walk or Run, so the animation is not
        /// restarted every frame.
        /// </summary>
        protected override void HandleRunning(InputState input, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X > 0 && !onRightWall)
            {
                // The brake that pingContacts turns on at each ground hit is released as soon as
                // there is sideways stick input.
                if (brakeEnabled)
                {
                    brakeTime = 1.1f;
                    disableBrake();
                }
                stateTime = 0;
                if (input.IsInputRun(ControllingPlayer))
                {
                    if (CharActivity != Activity.Run)
                    {
                        Trace.WriteLine("ActivityRunning:    Run");
                        MotorEnabled = true;
                        activeTexture = 10;
                        CharActivity = Activity.Run;
                    }
                    drawLeft = false;
                    setMotorSpeed(runSpeed);
                }
                else
                {
                    if (CharActivity != Activity.Walk)
                    {
                        Trace.WriteLine("ActivityRunning:    Walk");
                        MotorEnabled = true;
                        activeTexture = 4;
                        CharActivity = Activity.Walk;
                    }
                    drawLeft = false;
                    // Walk speed is walkSpeed times the stick plus 0.2, clamped below by 0.3
                    // and above by 1; a full stick gives 1.2, clamped to 1,
                    // for a speed of 25.
                    setMotorSpeed(walkSpeed * MathHelper.Clamp(input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X + 0.2f, 0.3f, 1));
                }
            }
            else if (input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X < 0 && !onLeftWall)
            {
                if (brakeEnabled)
                {
                    brakeTime = 1.1f;
                    disableBrake();
                }
                stateTime = 0;
                if (input.IsInputRun(ControllingPlayer))
                {
                    if (CharActivity != Activity.Run)
                    {
                        Trace.WriteLine("ActivityRunning:    Run");
                        MotorEnabled = true;
                        activeTexture = 10;
                        CharActivity = Activity.Run;
                    }
                    drawLeft = true;
                    setMotorSpeed(-runSpeed);
                }
                else
                {
                    if (CharActivity != Activity.Walk)
                    {
                        Trace.WriteLine("ActivityRunning:    Walk");
                        MotorEnabled = true;
                        activeTexture = 4;
                        CharActivity = Activity.Walk;
                    }
                    drawLeft = true;
                    // Left walk uses the stick minus 0.2 clamped to the range -1 to -0.3: stick
                    // -0.5 gives 25 * -0.7 = -17.5, stick -1 gives -25, and a light push of -0.05
                    // still gives the minimum of -7.5.
                    setMotorSpeed(walkSpeed * MathHelper.Clamp(input.CurrentGamePadStates[(int)ControllingPlayer].ThumbSticks.Left.X - 0.2f, -1, -0.3f));
                }
            }
            else
            {
                setMotorSpeed(0);
                // With the stick centred, only grounded moving states fall back to None; Idle and
                // None keep their own timers, and airborne states are left to Update.
                if (OnGround && CharActivity != Activity.Idle && CharActivity != Activity.None)
                {
                    CharActivity = Activity.None;
                    Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// The order of steps matters. Contacts are refreshed before anything reads OnGround or the
        /// wall flags, the respawn pause returns before any input is read, and the bounds check
        /// runs before the state switch, so a death is processed in the same frame.
        /// </summary>
        public override void Update(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            pingContacts(world, wheelRadius + ConvertUnits.ToSimUnits(4));

            // For 0.4 s after a death (Death sets respawnTime to 0) nothing else runs, so input
            // and timers are frozen while contacts keep being refreshed.
            if (respawnTime < 0.4f)
            {
                respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                return;
            }

            //Being in the air variable
            if (!OnGround && !OnWall)
                SepTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            //Brake timer.
            if (brakeEnabled)
            {
                BrakeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                disableBrake();
            }

            //Stopping character if he gets stuck while going straight.
            if (!OnGround && MotorEnabled && SepTime > 0.1f)
            {
                // After 0.1 s off the ground the wheel motor is switched off so it stops driving
                // in the air; pingContacts turns it back on at the next ground hit.
                Trace.WriteLine("motor disabled: downSensor Separation");
                setMotorSpeed(0);
                MotorEnabled = false;
            }

            //Reset the level/death
            if (input.IsReset(ControllingPlayer) || Position.X < cameraBoundMin.X || Position.X > cameraBoundMax.X ||
                Position.Y < cameraBoundMin.Y || Position.Y > cameraBoundMax.Y)
            {
                // stateTime starts at 0.5 here instead of 0, so the Death case passes its 0.4 threshold on
                // its first run and resets the level in that same frame, while collision deaths
                // wait 0.4 s.
                stateTime = 0.5f;
                CharActivity = Activity.Death;
                updateDeathCount = true;
            }

            //Movement state
            switch (CharActivity)
            {
                #region Movement updates

                // None is the grounded rest state between moves; the 0.1 s SepTime allowance keeps
                // short gaps under the wheels from turning into a fall.
                case Activity.None:
                    if (!OnGround && SepTime > 0.1f)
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
                    }
                    else
                    {
                        //Standing animation
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // Traced landing from a fall frame at stateTime = 0.02: the first check sets 18
                        // and the second sets 17 in the same pass. On the next pass, 17 moves stateTime up
                        // to 0.1, frame 17 holds until stateTime reaches 0.2, frame 16 shows until 0.25,
                        // and then impact clears so frames 2 and 3 resume.
                        if (impact)
                        {
                            if (stateTime < 0.1f)
                            {
                                if (currentTexture > 3 && currentTexture != 17)
                                    currentTexture = 18;
                                else if (currentTexture == 17)
                                    stateTime = 0.1f;
                            }

                            if (stateTime < 0.2f)
                            {
                                if (currentTexture != 16)
                                    currentTexture = 17;
                                else if (currentTexture == 16)
                                    stateTime = 0.2f;
                            }
                            else if (stateTime < 0.25f)
                                currentTexture = 16;
                            else
                                impact = false;
                        }
                        else
                        {
                            // Frames alternate every 0.25 s of total game time, not time in the
                            // state, so all the two-frame loops share one phase.
                            if (gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                                currentTexture = 2;
                            else
                                currentTexture = 3;
                        }

                        body.Rotation = 0;

                        // Input is handled after the frame is chosen, so a state change made here
                        // takes effect on the next frame.
                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);

                        //Idle call time:
                        if (stateTime > idleMaxTime)
                        {
                            // Every move or jump press zeroes stateTime, so Idle is reached only after
                            // idleMaxTime seconds without input.
                            CharActivity = Activity.Idle;
                        }
                    }
                    break;

                // Idle loops frames 0 and 1 until HandleRunning or HandleJumping changes the
                // state; with no stick input, HandleRunning leaves Idle alone.
                case Activity.Idle:
                    //Idle animation
                    if (gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                        currentTexture = 0;
                    else
                        currentTexture = 1;

                    HandleRunning(input, ControllingPlayer);
                    HandleJumping(input, gameTime, ControllingPlayer);
                    break;

                // Walking off a ledge sets jumpPress, so a glide needs a fresh press; walking into
                // a wall drops to None, which shows the standing frames.
                case Activity.Walk:
                    if (!OnGround && SepTime > 0.1f)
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
                            jumpPress = true;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                        }
                    }
                    else
                    {
                        if (OnWall)
                        {
                            // Wall animation
                            if (gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                                currentTexture = 2;
                            else
                                currentTexture = 3;
                            CharActivity = Activity.None;
                        }
                        else
                        {
                            // walk animation
                            body.Rotation = 0;
                            // Each time animTime passes frameTime (0.15), the frame steps through 4 to 9
                            // and wraps, a little over 0.9 s per six-frame cycle.
                            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (animTime > frameTime)
                            {
                                animTime = 0;
                                activeTexture++;
                                if (activeTexture > 9)
                                    activeTexture = 4;
                                currentTexture = activeTexture;
                            }
                        }

                        // Walking or running straight after a landing cancels the landing frames.
                        if (impact)
                        {
                            impact = false;
                        }

                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);
                    }

                    break;

                case Activity.Run:
                    if (!OnGround && SepTime > 0.1f)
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
                            jumpPress = true;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                        }
                    }
                    else
                    {
                        if (OnWall)
                        {
                            //Wall animation
                            if (gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                                currentTexture = 2;
                            else
                                currentTexture = 3;
                            CharActivity = Activity.None;
                        }
                        else
                        {
                            //Run animation
                            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            // Run steps through frames 10 to 13 every frameTime / 2 = 0.075 s, about 0.3
                            // s per cycle.
                            if (animTime > frameTime / 2)
                            {
                                animTime = 0;
                                activeTexture++;
                                if (activeTexture > 13)
                                    activeTexture = 10;
                                currentTexture = activeTexture;
                            }
                        }
                        if (impact)
                        {
                            impact = false;
                        }

                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);
                    }

                    break;

                // While jump stays held and JumpTime is at most 0.4, a small lift of jumpForce / 5
                // = (0, -170) is applied each frame. The crouch frames 16, 17 and 18 show in
                // thirds: under 0.133, under 0.267, then the rest. Releasing or timing out moves
                // to Jump, which turns JumpTime into extra impulse.
                case Activity.Prejump:
                    //Pre-jump animation
                    if (input.IsInputJump(ControllingPlayer) && JumpTime <= jumpMaxTime)
                    {
                        if (JumpTime < jumpMaxTime / 3)
                            currentTexture = 16;
                        else if (JumpTime < jumpMaxTime * 2 / 3)
                            currentTexture = 17;
                        else
                            currentTexture = 18;

                        JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        body.ApplyForce(jumpForce / 5);
                    }
                    else
                    {
                        CharActivity = Activity.Jump;
                    }
                    break;

                // Jump lasts one pass. It drops the launch if the character is already on a wall
                // or has been airborne for over 0.1 s; otherwise it launches and moves straight to
                // Fall.
                case Activity.Jump:

                    if (OnWall && !OnGround)
                    {
                        CharActivity = Activity.Slide;
                        slideTime = 0;
                        Trace.WriteLine("Activityj:    " + CharActivity.ToString());

                    }
                    else if (SepTime > 0.1f && !OnGround)
                    {
                        calculateHorSpeedLimit();
                        CharActivity = Activity.Fall;
                        fallTime = 0;
                        Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                    }
                    else
                    {
                        calculateHorSpeedLimit();
                        CharActivity = Activity.Fall;

                        //Jump impact:
                        Trace.WriteLine("Activityj:    " + CharActivity.ToString());

                        // Stick (1, 0) with JumpTime 0.2 gives Y = 20 - 0 - 240 - 78 = -298 and X
                        // = 1 * (55 - 0) = 55; a centred stick with no charge gives (0, -240).
                        // Beside a wall, the stick's Y is replaced by 1, which adds -100.
                        if (input.IsGamepadConnected(ControllingPlayer))
                        {
                            Vector2 direction = input.getLeftStick(ControllingPlayer);
                            Trace.WriteLine(direction.ToString());
                            if (onRightWall || onLeftWall)
                                direction = Vector2.UnitX * direction.X + Vector2.UnitY;
                            jumpImpulse.Y = Math.Abs(direction.X) * jumpConstantY.X - direction.Y * jumpConstantY.Y - jumpConstant.Y - glideJumpConstant.Y * JumpTime;
                            jumpImpulse.X = direction.X * (jumpConstantX.X - jumpConstantX.Y * Math.Abs(direction.Y));
                        }
                        Trace.WriteLine("Impulse1: " + jumpImpulse.ToString());

                        // An impulse pointing into the touched wall, or straight up beside it,
                        // loses its horizontal part so the launch does not push into the wall.
                        if ((onLeftWall && jumpImpulse.X <= 0) || (onRightWall && jumpImpulse.X >= 0))
                        {
                            Trace.WriteLine("wall imposition");
                            jumpImpulse.X = 0;
                            Trace.WriteLine("Impulse2: " + jumpImpulse.ToString());
                        }

                        // Vertical velocity is cleared so the launch height does not depend on
                        // whether the body was settling or bouncing.
                        LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                        body.ApplyLinearImpulse(jumpImpulse, body.Position);

                        JumpTime = 0;
                        fallTime = 0;
                    }
                    break;

                // Landing with a direction held goes straight to Walk or Run and skips the landing
                // frames; otherwise the state becomes None with impact set. Either way, the
                // airborne time is banked and the glide re-arm timer restarts.
                case Activity.Fall:
                    if (OnGround)
                    {
                        if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
                        {
                            if (input.IsInputRun(ControllingPlayer))
                                CharActivity = Activity.Run;
                            else
                                CharActivity = Activity.Walk;
                        }
                        else
                        {
                            CharActivity = Activity.None;
                            impact = true;
                        }
                        Global.playerProgress.airTime += fallTime;
                        glidePressTime = 0;
                        Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                    }
                    else if (OnWall)
                    {
                        CharActivity = Activity.Slide;
                        slideTime = 0;
                        glidePressTime = 0;
                        Trace.WriteLine("Activityf:    " + CharActivity.ToString());

                    }
                    else
                    {
                        // Frame choice is 17 for the first 0.1 s and 16 until 0.2 s, then by
                        // vertical speed: rising alternates 2 and 3, under 4 shows 16, under 24
                        // shows 17, and faster falls alternate 14 and 15.
                        fallTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (fallTime < 0.1f)
                        {
                            currentTexture = 17;
                        }
                        else if (fallTime < 0.2f)
                        {
                            currentTexture = 16;
                        }
                        else
                        {
                            if (LinearVelocity.Y < 0 && gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                                currentTexture = 2;
                            else
                            {
                                if (LinearVelocity.Y < 0)
                                    currentTexture = 3;
                                else if (LinearVelocity.Y < 4)
                                    currentTexture = 16;
                                else if (LinearVelocity.Y < 24)
                                    currentTexture = 17;
                                else
                                {
                                    if (gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                                        currentTexture = 14;
                                    else
                                        currentTexture = 15;
                                }
                            }
                        }
                        // HandleAir runs after the frame is picked, so its glide frames 19 and 20
                        // replace the fall frames while gliding.
                        HandleAir(input, gameTime, ControllingPlayer);
                    }
                    break;

                // Landing from a slide goes to Run, not Walk, when a direction is held. Leaving
                // the wall for more than 0.1 s falls with glide frame 20, and both exits bank
                // slideTime.
                case Activity.Slide:
                    if (OnGround)
                    {
                        if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
                        {
                            CharActivity = Activity.Run;
                        }
                        else
                        {
                            CharActivity = Activity.None;

                        }
                        // offset returns to 0 so the landed sprite is no longer shifted from the
                        // wall position.
                        offset = 0;
                        currentTexture = 16;
                        Global.playerProgress.slideTime += slideTime;
                        Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                    }
                    else if (!OnWall && SepTime > 0.1f)
                    {
                        calculateHorSpeedLimit();
                        CharActivity = Activity.Fall;
                        fallTime = 0;
                        offset = 0;
                        currentTexture = 20;

                        Global.playerProgress.slideTime += slideTime;
                        Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                    }
                    else
                    {
                        if (OnWall)
                        {
                            slideTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (gameTime.TotalGameTime.TotalSeconds % 0.5 > 0.25)
                                currentTexture = 21;
                            else
                                currentTexture = 22;

                            // Shifts the drawn sprite 15 pixels away from the touched wall:
                            // positive for a left wall, negative for a right wall.
                            if (onLeftWall)
                            {
                                offset = 15;
                            }
                            else if (onRightWall)
                            {
                                offset = -15;
                            }

                            // On the wall, HandleAir runs first; its re-arm branch is blocked by
                            // OnWall, so a fresh press goes to the wall jump.
                            HandleAir(input, gameTime, ControllingPlayer);
                            //wall jump
                            HandleWallJumping(input, gameTime, ControllingPlayer);
                        }
                        else
                        {
                            // In the 0.1 s off-wall allowance the wall jump runs first; when it
                            // fires, it sets jumpPress and zeroes glidePressTime, so HandleAir in
                            // the same pass only steers.
                            HandleWallJumping(input, gameTime, ControllingPlayer);
                            HandleAir(input, gameTime, ControllingPlayer);
                        }
                    }
                    break;

                // The bookkeeping runs once per death, guarded by updateDeathCount: the counters
                // advance, JumpCount and the local flags reset, and respawnTime at 0 starts the
                // 0.4 s freeze in Update. levelReset follows once stateTime passes 0.4.
                case Activity.Death:
                    if (updateDeathCount)
                    {
                        DeathCount++;
                        Global.playerProgress.totalDeaths++;
                        JumpCount = 0;
                        updateDeathCount = false;
                        death = true;
                        respawnTime = 0;
                        levelTime = 0;

                        offset = 0;
                        impact = false;
                        gliding = false;
                        jumpPress = false;
                    }

                    stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (stateTime > 0.4f)
                        levelReset();
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Frames are drawn unflipped when facing left and flipped otherwise; idle frames 0 and 1
        /// are never flipped, on a right wall the sprite is always unflipped, and on a left wall it
        /// is flipped. The destination is centred on the body through the frame's centre origin,
        /// raised 14 pixels, shifted by offset, and always 96 pixels tall whatever the frame's own
        /// height.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (currentTexture < 2 || (drawLeft && !(onLeftWall && OnWall)) || (onRightWall && OnWall))
            {
                spriteBatch.Draw(textureSheet, new Rectangle(
                (int)(ConvertUnits.ToDisplayUnits(body.Position.X) + offset),
                (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 14,
                sourceTextureList[currentTexture].Width, 96),
                sourceTextureList[currentTexture], Color.White, rotation,
                Vector2.UnitX * sourceTextureList[currentTexture].Width / 2 + Vector2.UnitY * sourceTextureList[currentTexture].Height / 2,
                SpriteEffects.None, 0.74f);
            }
            else
            {
                spriteBatch.Draw(textureSheet, new Rectangle(
                    (int)(ConvertUnits.ToDisplayUnits(body.Position.X) + offset),
                    (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 14,
                    sourceTextureList[currentTexture].Width, 96),
                    sourceTextureList[currentTexture], Color.White, rotation,
                    Vector2.UnitX * sourceTextureList[currentTexture].Width / 2 + Vector2.UnitY * sourceTextureList[currentTexture].Height / 2,
                    SpriteEffects.FlipHorizontally, 0.74f);
            }
        }

        #region Helper methods

        /// <summary>
        /// Casts rays from a point offset by upperBodyHeight / 2 along Y from Position: sideways to
        /// the right and then the left for walls, and two along Y, 0.1 apart sideways, for the
        /// ground, each range long. A right-wall hit wins when both sides hit. A wall hit sets the
        /// facing, restarts SepTime and stops the motor.
        /// </summary>
        public override void pingContacts(World world, float range)
        {
            //sides ping
            float horDist = 0.1f;
            if (castRay(world, ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2),
                ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2) + Vector2.UnitX * range))
            {
                OnWall = true;
                onRightWall = true;
                onLeftWall = false;
                drawLeft = true;
                SepTime = 0;
                setMotorSpeed(0);
            }
            else if (castRay(world, ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2),
                ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2) - Vector2.UnitX * range))
            {
                OnWall = true;
                onLeftWall = true;
                onRightWall = false;
                drawLeft = false;
                SepTime = 0;
                setMotorSpeed(0);
            }
            else
            {
                // Clearing the wall flags here is what lets Slide exit once SepTime passes 0.1;
                // slide frames 21 and 22 drop back to 20.
                OnWall = false;
                onLeftWall = false;
                onRightWall = false;
                if (currentTexture > 20)
                    currentTexture = 20;
            }

            //ground ping
            if (castRay(world, ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2) - Vector2.UnitX * horDist,
                ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2) - Vector2.UnitX * horDist + Vector2.UnitY * range)
                ||
                castRay(world, ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2) + Vector2.UnitX * horDist,
                ConvertUnits.ToSimUnits(Position + Vector2.UnitY * upperBodyHeight / 2) + Vector2.UnitX * horDist + Vector2.UnitY * range))
            {
                // Either ground ray counts, so the character stays grounded at an edge with only
                // one ray over the surface; a hit also re-enables the motor and the brake.
                OnGround = true;
                SepTime = 0;
                MotorEnabled = true;
                enableBrake();
            }
            else
                OnGround = false;
        }

        #endregion
    }
}
