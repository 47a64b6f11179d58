/*
 * Runs the playable Death character on top of CompositeCharacter. Update is a per-frame state
 * machine: it reads input, advances animation frames and moves CharActivity between its states.
 * Each state passes movement to HandleRunning, HandleJumping, HandleWallJumping or HandleAir,
 * which set the motor speed or apply impulses and forces to the physics body. Farseer collision
 * callbacks share state with Update through flags and timers such as SepTime, JumpTime, stateTime
 * and updateDeathCount. A death plays three death frames, calls levelReset, then plays the same
 * frames in reverse as a respawn before input is read again, and Draw picks the sprite from
 * currentTexture or deathAnimation.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

using Nuclex.Input;
using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using System.Diagnostics;
using Microsoft.Xna.Framework.Audio;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics.Contacts;


#endregion

namespace Afterdeath {
    /// <summary>
    /// Player character whose state lives in CharActivity; the collision callbacks only set flags
    /// and timers, and Update acts on them during the next step.
    /// </summary>
    public class Death : CompositeCharacter {
        /// <summary>
        /// Motor speed targets passed to setMotorSpeed; walking scales walkSpeed by stick tilt, and
        /// the wall jump also subtracts walkSpeed from the vertical impulse.
        /// </summary>
        protected const float walkSpeed = 25f;
        protected const float runSpeed = 45f;

        /// <summary>
        /// Continuous force applied every step in the Jump state while the jump input is held, so a
        /// longer press gives a higher jump.
        /// </summary>
        protected Vector2 jumpForce = new Vector2(0, -500f);

        protected Vector2 speedLimit = new Vector2(10f, 0);
        protected Vector2 airForce = new Vector2(1000f, 0);
        /// <summary>
        /// jumpConstant.Y is the base vertical jump impulse, and jumpConstantX and jumpConstantY
        /// scale how stick tilt changes it, as traced in HandleJumping.
        /// </summary>
        protected Vector2 jumpConstant = new Vector2(0f, 250f);
        protected Vector2 jumpConstantX = new Vector2(45f, 45f);
        protected Vector2 jumpConstantY = new Vector2(75f, 75f);

        /// <summary>
        /// Base wall-jump impulse, with X pushing away from the wall and Y lifting;
        /// wallJumpConstantX and wallJumpConstantY add the stick-dependent part.
        /// </summary>
        protected Vector2 wallJumpConstant = new Vector2(155f, 325f);
        protected Vector2 wallJumpConstantX = new Vector2(35f, 0);
        protected Vector2 wallJumpConstantY = new Vector2(0f, 125f);
        protected ExtendedPlayerIndex playerIndex;

        /// <summary>
        /// Source rectangles on textureSheet: indices 0 to 17 are body frames picked through
        /// currentTexture, and 18 to 20 are the death and respawn frames picked through
        /// deathAnimation.
        /// </summary>
        protected List<Rectangle> deathTextures;
        private SoundEffectInstance deathSound;
        private SoundEffectInstance deathJumpLow;
        private SoundEffectInstance deathJumpMid;
        private SoundEffectInstance deathJumpHigh;


        public Death(World world, GameplayScreen gameScreen, Vector2 cameraBoundMin, Vector2 cameraBoundMax,
                     Vector2 position, Texture2D textureSheet, List<Rectangle> deathTextures, 
                     List<SoundEffect> deathSoundEffects, Dictionary<string, Rectangle> textureLookup)
            : base(world, gameScreen, cameraBoundMin, cameraBoundMax, position, 20f, 92f, 30f,
                   textureSheet, textureLookup) {
            // Rejects any shape whose width exceeds its height, so the constructor throws before
            // any state is set.
            if (width > height) {
                throw new Exception("Error width > height: can't make character because wheel would stick out of body");
            }
            CharActivity = Activity.Idle;
            this.world = world;
            this.gameScreen = gameScreen;
            // Widens the camera bounds by 40 on every side and by a further 80 at the top; Update
            // treats leaving these bounds like a death.
            this.cameraBoundMin = cameraBoundMin - new Vector2(40, 120);
            this.cameraBoundMax = cameraBoundMax + Vector2.One * 40;
            spawnPosition = position;
            this.textureSheet = textureSheet;
            this.deathTextures = deathTextures;
            this.textureLookup = textureLookup;
            // Seconds per walk frame; running advances frames at 0.8 times this, so every 0.072 s.
            frameTime = 0.09f;
            currentTexture = 0;

            // deathSoundEffects must hold at least one element, because index 0 is read without a
            // check.
            deathSound = deathSoundEffects[0].CreateInstance();
            deathSound.Volume = Global.effectsVolume;

            // Starting in the undeath state makes the first Updates after spawning play the
            // respawn frames before any input is read.
            undeath = true;
        }


        /// <summary>
        /// Farseer calls this for contacts of the wheel fixture; returning true keeps the contact.
        /// A "death" body starts the Death state and an "exit" body reports completion with this
        /// life's jump count.
        /// </summary>
        public override bool OnWheelCollision(Fixture fix1, Fixture fix2, Contact contact) {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death")) {
                stateTime = 0f;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            } else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("exit")) {
                gameScreen.levelComplete(DeathCount, JumpCount,"Death's");
            } else {
                // Sensor contacts are let through without resetting SepTime, so they never count
                // as ground.
                if (fix2.IsSensor) {
                    return true;
                }
                // A jump pad clears vertical velocity and then applies a 600 impulse along
                // negative Y, the same direction jump impulses use, so each bounce has the same
                // height whatever the landing speed.
                if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("jumppad")) {
                    CharActivity = Activity.Fall;
                    fallTime = 0f;
                    LinearVelocity = Vector2.UnitX * LinearVelocity.X;
                    ApplyImpulse(Vector2.UnitY * -600f);
                } else {
                    // Any other solid contact zeroes SepTime, the time since the last contact,
                    // which Update adds to only while OnGround and OnWall are both false.
                    SepTime = 0f;
                }
            }
            return true;
        }
        /// <summary>
        /// Only body contacts with a "death" body matter; every body contact is kept.
        /// </summary>
        public override bool OnBodyCollision(Fixture fix1, Fixture fix2, Contact contact) {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death")) {
                stateTime = 0f;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }
            return true;
        }
        /// <summary>
        /// Returning false on a "death" contact makes Farseer ignore that contact while the Death
        /// state starts.
        /// </summary>
        public override bool OnWheel2Collision(Fixture fix1, Fixture fix2, Contact contact) {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death")) {
                stateTime = 0f;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
                return false;
            } else {
                if (fix2.IsSensor) {
                    return true;
                }
                SepTime = 0f;
                // Setting JumpTime to jumpMaxTime ends the held-jump window of the Jump state
                // after at most one more step, because that check uses <=.
                JumpTime = jumpMaxTime;
                return true;
            }
        }


        /// <summary>
        /// Starts a ground jump on a fresh jump press only: it counts the jump, starts the
        /// held-jump timer and sets jumpImpulse from the sticks or from defaults.
        /// </summary>
        protected override void HandleJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer) {
            
            
            if (input.IsInputNewJump(ControllingPlayer)) {
                CharActivity = Activity.Jump;
                stateTime = 0f;

                JumpCount++;
                Global.playerProgress.totalJumps++;

                calculateHorSpeedLimit();
                JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (input.IsGamepadConnected(ControllingPlayer)) {
                    var inputStickLeft = input.getLeftStick(ControllingPlayer);
                    var inputStickRight = input.getRightStick(ControllingPlayer);
                    if (onLeftWall || onRightWall) {
                        // Against a wall the left stick's Y is forced to 1, so the jump takes the
                        // strongest vertical value the formula gives whatever the stick's vertical
                        // tilt.
                        inputStickLeft = Vector2.UnitX * inputStickLeft.X + Vector2.UnitY;
                    }
                    Trace.WriteLine(inputStickLeft.ToString());

                    // The right stick takes priority once |X|+|Y| exceeds 0.5; for example (0.3,
                    // 0.3) gives 0.6 and is used over the left stick.
                    if (Math.Abs(inputStickRight.X) + Math.Abs(inputStickRight.Y) > .5f) {
                        jumpImpulse.Y = ((Math.Abs(inputStickRight.X) * jumpConstantY.X) - (inputStickRight.Y * jumpConstantY.Y) - jumpConstant.Y);
                        jumpImpulse.X = inputStickRight.X * ((jumpConstantX.X) - jumpConstantX.Y * Math.Abs(inputStickRight.Y));

                    } else {
                        // With the left stick at (1, 0): Y = 1*75 - 0 - 250 = -175 and X = 1*(45 -
                        // 0) = 45. At (0, 1): Y = 0 - 75 - 250 = -325 and X = 0.
                        jumpImpulse.Y = ((Math.Abs(inputStickLeft.X) * jumpConstantY.X) - (inputStickLeft.Y * jumpConstantY.Y) - jumpConstant.Y);
                        jumpImpulse.X = inputStickLeft.X * ((jumpConstantX.X) - jumpConstantX.Y * Math.Abs(inputStickLeft.Y));

                    }

                } else {
                    // Without a gamepad the jump is always (0, -250).
                    jumpImpulse = -jumpConstant;
                }
                Trace.WriteLine("Impulse1: " + jumpImpulse.ToString());
                // A jump that does not point away from the wall it touches becomes straight
                // vertical and 25% stronger; the keyboard jump (0, -250) on a left wall becomes
                // (0, -312.5).
                if ((onLeftWall && jumpImpulse.X <= 0) || (onRightWall && jumpImpulse.X >= 0)) {
                    Trace.WriteLine("wall imposition");
                    jumpImpulse.X = 0;
                    jumpImpulse.Y *= 1.25f;
                    Trace.WriteLine("Impulse2: " + jumpImpulse.ToString());
                }
                Trace.WriteLine("ActivityJumping:    " + CharActivity.ToString());
                // Clearing vertical velocity first makes the jump height independent of the speed
                // the character had when the jump was pressed.
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                ApplyImpulse(jumpImpulse);
            }
            
        }
        /// <summary>
        /// Wall jump from the Slide state on a fresh jump press; the impulse always points away
        /// from the wall the character touches, and the stick sets how far and how high.
        /// </summary>
        protected override void HandleWallJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer) {
            if (input.IsInputNewJump(ControllingPlayer)) {
                calculateHorSpeedLimit();
                stateTime = 0f;

                JumpCount++;
                Global.playerProgress.totalJumps++;

                CharActivity = Activity.Jump;
                Trace.WriteLine("ActivityWallJumping:    " + CharActivity.ToString());

                if (input.IsGamepadConnected(ControllingPlayer)) {
                    var inputStickLeft = input.getLeftStick(ControllingPlayer);
                    var inputStickRight = input.getRightStick(ControllingPlayer);
                    Trace.WriteLine(inputStickLeft.ToString());

                    // The right-stick branch uses fixed magnitudes: on a right wall with right
                    // stick (0.6, 0), Y = -600 and X = -350 - 0.6*150 = -440.
                    if (Math.Abs(inputStickRight.X) + Math.Abs(inputStickRight.Y) > .5f) {
                        jumpImpulse.Y = -600f - inputStickRight.Y * 150;
                        if (onRightWall) {
                            jumpImpulse.X = -350f - Math.Abs(inputStickRight.X) * 150;
                        } else if (onLeftWall) {
                            jumpImpulse.X = 350f + Math.Abs(inputStickRight.X) * 150;
                        } else {
                            if (inputStickRight.X < 0) {
                                jumpImpulse.X = -350f + inputStickRight.X * 150;
                            }
                            if(inputStickRight.X > 0) {
                                jumpImpulse.X = 350f + inputStickRight.X * 150;
                            }
                        }
                    } else {
                        // On the left stick, Y = -325 - stickY*125. On a right wall, a stick
                        // pushing away gives the full sideways bonus, for example X = -1 gives
                        // -155 - 35 = -190. A stick pushing toward the wall gives only a quarter
                        // of the bonus, for example 0.5 gives -155 + 4.375 = -150.625.
                        jumpImpulse.Y = -wallJumpConstant.Y - inputStickLeft.Y * wallJumpConstantY.Y;
                        if (onRightWall) {
                            if(inputStickLeft.X < 0) {
                                jumpImpulse.X = -wallJumpConstant.X + inputStickLeft.X * wallJumpConstantX.X;
                            } else if(inputStickLeft.X == 0) {
                                // A neutral stick halves the sideways push to -77.5 and adds
                                // walkSpeed (25) of extra lift.
                                jumpImpulse.X = -wallJumpConstant.X / 2f;
                                jumpImpulse.Y -= walkSpeed;
                            } else {
                                jumpImpulse.X = -wallJumpConstant.X + inputStickLeft.X * wallJumpConstantX.X / 4f;
                            }
                        } else if (onLeftWall) {
                            if(inputStickLeft.X > 0) {
                                jumpImpulse.X = wallJumpConstant.X + inputStickLeft.X * wallJumpConstantX.X;
                            } else if (inputStickLeft.X == 0){
                                jumpImpulse.X = wallJumpConstant.X / 2f;
                                jumpImpulse.Y -= walkSpeed;
                            } else {
                                jumpImpulse.X = wallJumpConstant.X + inputStickLeft.X * wallJumpConstantX.X / 4f;
                            }
                        } else if (inputStickLeft.X < 0) {
                            jumpImpulse.X = -wallJumpConstant.X - Math.Abs(inputStickLeft.X) * wallJumpConstantX.X;
                        } else if (inputStickLeft.X > 0) {
                            jumpImpulse.X = wallJumpConstant.X + Math.Abs(inputStickLeft.X) * wallJumpConstantX.X;
                        }
                    }
                } else {
                    Trace.WriteLine("Gamepad not connected.");
                    // Without a gamepad the wall jump is always (±77.5, -350), pointing away from
                    // the right wall when onRightWall is set and to the right otherwise.
                    jumpImpulse.Y = -wallJumpConstant.Y - walkSpeed;
                    jumpImpulse.X = onRightWall ? -wallJumpConstant.X / 2f : wallJumpConstant.X / 2f;
                }
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                Trace.WriteLine("WallImpulse: " + jumpImpulse.ToString());
                ApplyImpulse(jumpImpulse);
                // Time spent sliding before this jump is added to the player's total slide
                // statistic.
                Global.playerProgress.slideTime += slideTime;

                JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }
        /// <summary>
        /// Sets facing, motor speed and the Walk or Run state from left/right input. Pressing
        /// toward a wall the character touches leaves motor speed and activity unchanged.
        /// </summary>
        protected override void HandleRunning(InputState input, ExtendedPlayerIndex? ControllingPlayer) {
            if (input.IsInputRight(ControllingPlayer)) {
                if (brakeEnabled) {
                    brakeTime = 1.1f;
                    disableBrake();
                }
                // Any left/right input resets stateTime, so the None state moves to Idle only
                // after idleMaxTime with no direction held.
                stateTime = 0f;

                if (!onRightWall) {
                    if (input.IsInputRun(ControllingPlayer)) {
                        if (CharActivity != Activity.Run) {
                            Trace.WriteLine("ActivityRunning:    Run");
                            MotorEnabled = true;
                            // Entering Run or Walk restarts its animation cycle at its first frame
                            // (13 for run, 5 for walk).
                            activeTexture = 13;
                            CharActivity = Activity.Run;
                        }
                        drawLeft = false;
                        setMotorSpeed(runSpeed);
                    } else {
                        if (CharActivity != Activity.Walk) {
                            Trace.WriteLine("ActivityRunning:    Walk");
                            MotorEnabled = true;
                            activeTexture = 5;
                            CharActivity = Activity.Walk;
                        }
                        drawLeft = false;
                        // Walk speed follows stick tilt plus 0.2, clamped to 0.3 to 1: a stick X
                        // of 0.5 gives 25*0.7 = 17.5, and a stick X of 0 gives the minimum 25*0.3
                        // = 7.5.
                        setMotorSpeed(walkSpeed * MathHelper.Clamp(input.getLeftStick(ControllingPlayer).X + .2f, .3f, 1));
                    }
                }
            } else if (input.IsInputLeft(ControllingPlayer)) {
                if (brakeEnabled) {
                    brakeTime = 1.1f;
                    disableBrake();
                }
                stateTime = 0f;

                if (!onLeftWall) {
                    if (input.IsInputRun(ControllingPlayer)) {
                        if (CharActivity != Activity.Run) {
                            Trace.WriteLine("ActivityRunning:    Run");
                            MotorEnabled = true;
                            activeTexture = 13;
                            CharActivity = Activity.Run;
                        }
                        drawLeft = true;
                        setMotorSpeed(-runSpeed);
                    } else {
                        if (CharActivity != Activity.Walk) {
                            Trace.WriteLine("ActivityRunning:    Walk");
                            MotorEnabled = true;
                            activeTexture = 5;
                            CharActivity = Activity.Walk;
                        }
                        drawLeft = true;
                        // Mirror of the right-hand case: a stick X of -0.5 gives 25*-0.7 = -17.5,
                        // and a stick X of 0 still gives -7.5.
                        setMotorSpeed(walkSpeed * MathHelper.Clamp(input.getLeftStick(ControllingPlayer).X - .2f, -1, -.3f));
                    }
                }
            } else {
                // With no direction held the motor target is zero; a grounded character that is
                // walking, running or jumping drops to None, from which Idle follows.
                setMotorSpeed(0f);
                if (OnGround && CharActivity != Activity.Idle && CharActivity != Activity.None) {
                    CharActivity = Activity.None;
                    Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                }
            }
        }


        // Update character animation and status
        public override void Update(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer) {

            // Contact probing runs first every step, including respawn steps, before OnGround and
            // OnWall are read below.
            pingContacts(world, wheelRadius + ConvertUnits.ToSimUnits(sensorLength));

            // play the respawn animation after resetting
            if (undeath) {
                // Respawn plays frames 20, 19, 18 for 0.12 s each, the reverse of the death
                // sequence. Each branch returns early, so for about 0.36 s no timers, input or
                // state changes run.
                if(respawnTime < .12f) {
                    deathAnimation = 20;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                } else if(respawnTime < .24f) {
                    deathAnimation = 19;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;

                } else if (respawnTime < .36f) {
                    deathAnimation = 18;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;

                } else {
                    undeath = false;
                }
            }

            // SepTime grows only while airborne and off any wall; the collision callbacks set it
            // back to zero.
            if (!OnGround && !OnWall) {
                SepTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if (brakeEnabled) {
                brakeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                disableBrake();
            }
            if (!OnGround) {
                // After sepMaxTime without contact the motor is stopped so the wheel cannot drive
                // the character through the air.
                if (MotorEnabled && SepTime > sepMaxTime) {
                    Trace.WriteLine("motor disabled: downSensor Separation");

                    setMotorSpeed(0f);
                    MotorEnabled = false;
                }
            }

                // restart on input
            if (input.IsReset(ControllingPlayer) || Position.X < cameraBoundMin.X || Position.X > cameraBoundMax.X || Position.Y < cameraBoundMin.Y || Position.Y > cameraBoundMax.Y) {
                // Reset input or leaving the widened camera bounds starts Death with stateTime
                // already at 0.5. That is past every frame threshold, so the first Death step
                // skips the animation and resets straight away.
                stateTime = 0.5f;
                CharActivity = Activity.Death;
                updateDeathCount = true;
            }


            switch (CharActivity) {
                case Activity.None:
                    // The None, Walk and Run states share this rule: once airborne past
                    // sepMaxTime, touching a wall leads to Slide and otherwise to Fall.
                    if (!OnGround && SepTime > sepMaxTime) {
                        if (OnWall) {
                            CharActivity = Activity.Slide;
                            slideTime = 0f;
                            Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                        } else {
                            calculateHorSpeedLimit();
                            CharActivity = Activity.Fall;
                            fallTime = 0f;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                        }
                    } else {
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        currentTexture = 5;
                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);
                        // Idle is reached only when stateTime keeps growing, which HandleRunning
                        // prevents while a direction is held.
                        if (stateTime > idleMaxTime) {
                            // set Idle animation
                            CharActivity = Activity.Idle;
                        }
                    }
                    break;
                case Activity.Idle:
                    currentTexture = 0;
                    HandleRunning(input, ControllingPlayer);
                    HandleJumping(input, gameTime, ControllingPlayer);
                    break;
                case Activity.Walk:
                    if (!OnGround && SepTime > sepMaxTime) {
                        if (OnWall) {
                            CharActivity = Activity.Slide;
                            slideTime = 0f;
                            Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                        } else {
                            calculateHorSpeedLimit();
                            CharActivity = Activity.Fall;
                            fallTime = 0f;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                        }
                    } else {
                        // Walking into a wall returns to None with the standing frame, which stops
                        // the walk cycle from advancing against the wall.
                        if (OnWall) {
                            currentTexture = 5;
                            CharActivity = Activity.None;
                        } else {
                            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (animTime > frameTime) {
                                animTime = 0f;
                                activeTexture = activeTexture + 1;
                                // The walk cycle loops through frames 5 to 12, eight frames at
                                // 0.09 s, so 0.72 s per loop.
                                if (activeTexture > 12) {
                                    activeTexture = 5;
                                }
                                currentTexture = activeTexture;
                            }
                        }
                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);
                    }
                    break;
                case Activity.Run:
                    if (!OnGround && SepTime > sepMaxTime) {
                        if (OnWall) {
                            CharActivity = Activity.Slide;
                            slideTime = 0f;
                            Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                        } else {
                            calculateHorSpeedLimit();
                            CharActivity = Activity.Fall;
                            fallTime = 0f;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                        }
                    } else {
                        if (OnWall) {
                            currentTexture = 5;
                            CharActivity = Activity.None;
                        } else {
                            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            if (animTime > frameTime * .8f) {
                                animTime = 0f;
                                activeTexture = activeTexture + 1;
                                // The run cycle loops through frames 13 to 17 at 0.072 s per
                                // frame.
                                if (activeTexture > 17) {
                                    activeTexture = 13;
                                }
                                currentTexture = activeTexture;
                            }
                        }
                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);
                    }
                    break;
                case Activity.Jump:
                    if (OnWall && !OnGround) {
                        CharActivity = Activity.Slide;
                        slideTime = 0f;
                        Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                    } else {
                        // While jump is held, JumpTime has not passed jumpMaxTime and the
                        // character is airborne, jumpForce keeps pushing every step on top of the
                        // initial impulse.
                        if (input.IsInputJump(ControllingPlayer) && JumpTime <= jumpMaxTime && !OnGround) {
                            JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            currentTexture = 1;
                            body.ApplyForce(jumpForce, body.Position);
                            HandleAir(input, gameTime, ControllingPlayer);
                        } else {
                            if (SepTime > sepMaxTime && !OnGround) {
                                calculateHorSpeedLimit();
                                CharActivity = Activity.Fall;
                                fallTime = 0f;
                                Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                            } else {
                                // Landing ends the jump only when a contact has just set SepTime
                                // to exactly zero and OnGround holds.
                                if (SepTime == 0 && OnGround) {
                                    CharActivity = Activity.None;
                                    Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                                }
                            }
                        }
                    }
                    break;
                case Activity.Fall:
                    // On landing the next state follows the input held at that moment, and this
                    // fall's duration is added to the air-time statistic.
                    if (OnGround) {
                        if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer)) {
                            if (input.IsInputRun(ControllingPlayer)) {
                                CharActivity = Activity.Run;
                            } else {
                                CharActivity = Activity.Walk;
                            }
                        } else {
                            CharActivity = Activity.None;
                        }
                        Global.playerProgress.airTime += fallTime;
                        Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                    } else if (OnWall) {
                        CharActivity = Activity.Slide;
                        slideTime = 0f;
                        Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                    } else {
                        fallTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // The fall frame follows vertical velocity: frame 1 while it is negative,
                        // 2 below 15, and 3 from 15 on.
                        if (LinearVelocity.Y < 0) {
                            currentTexture = 1;
                        } else if (LinearVelocity.Y < 15) {
                            currentTexture = 2;
                        } else {
                            currentTexture = 3;
                        }
                        HandleAir(input, gameTime, ControllingPlayer);
                    }
                    break;
                case Activity.Slide:
                    if (OnGround) {
                        if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer)) {
                            // Landing from a slide with a direction held goes to Run even when the
                            // run input is not held.
                            CharActivity = Activity.Run;
                        } else {
                            CharActivity = Activity.None;
                        }
                        Global.playerProgress.slideTime += slideTime;
                        Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                    } else if (!OnWall && SepTime > .15f) {
                        calculateHorSpeedLimit();
                        CharActivity = Activity.Fall;
                        fallTime = 0f;
                        Global.playerProgress.slideTime += slideTime;
                        Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                    } else {
                        slideTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        currentTexture = 4;
                        // A wall jump is checked before air control in the same step, so HandleAir
                        // acts on the state the jump has just set.
                        HandleWallJumping(input, gameTime, ControllingPlayer);
                        HandleAir(input, gameTime, ControllingPlayer);

                    }
                    break;
                case Activity.Death:
                    // The flag makes the death bookkeeping run in the first Death step after a
                    // callback or the reset check sets it. JumpCount restarts here, so
                    // levelComplete reports jumps since the last death.
                    if (updateDeathCount) {
                        DeathCount++;

                        Global.playerProgress.totalDeaths++;

                        JumpCount = 0;
                        updateDeathCount = false;
                        death = true;
                        respawnTime = 0f;
                        // Stopping before playing restarts the death sound from its beginning if
                        // it is still playing.
                        deathSound.Stop();
                        deathSound.Play();
                    }
                    // Death frames 18, 19, 20 show for 0.12 s each. Once stateTime passes 0.36 s,
                    // levelReset runs and undeath starts the reverse respawn sequence in Update.
                    if (stateTime < .12f) {
                        deathAnimation = 18;
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    } else if (stateTime < .24f) {
                        deathAnimation = 19;
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    } else if (stateTime < .36f) {
                        deathAnimation = 20;
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    } else {
                        undeath = true;
                        death = false;
                        levelReset();
                    }
                    break;
                case Activity.Prejump:
                default:
                    break;
            }
        }

        // Draws the animated character.
        public override void Draw(SpriteBatch spriteBatch) {
            // During death or respawn the death frame is drawn at 32 wide with its own height. Its
            // origin is the frame centre, and it is moved down by 48 minus half that height, which
            // lines its bottom up with the bottom of the 96-high body sprite.
            if (death || undeath) {
                spriteBatch.Draw(textureSheet, new Rectangle(
                        (int)ConvertUnits.ToDisplayUnits(body.Position.X),
                        (int)ConvertUnits.ToDisplayUnits(body.Position.Y)
                            + (48 - deathTextures[deathAnimation].Height / 2),
                        32, deathTextures[deathAnimation].Height), deathTextures[deathAnimation],
                        Color.White, 0, Vector2.UnitX * deathTextures[deathAnimation].Width / 2
                        + Vector2.UnitY * deathTextures[deathAnimation].Height / 2,
                        SpriteEffects.None, 0.738f);
            }
            // The body sprite is drawn 32x96 at the body position with the body's rotation; facing
            // left or clinging to a left wall draws the frame unflipped.
            if (drawLeft || (onLeftWall && OnWall)) {
                spriteBatch.Draw(textureSheet,
                    new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X),
                           (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 96), deathTextures[currentTexture],
                    Color.White, body.Rotation, Vector2.UnitX * deathTextures[currentTexture].Width / 2
                        + Vector2.UnitY * deathTextures[currentTexture].Height / 2,
                    SpriteEffects.None, 0.74f);
            } else if (!drawLeft || (onRightWall && OnWall)) {
                spriteBatch.Draw(textureSheet,
                    new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X),
                           (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 96), deathTextures[currentTexture],
                    Color.White, body.Rotation, Vector2.UnitX * deathTextures[currentTexture].Width / 2
                        + Vector2.UnitY * deathTextures[currentTexture].Height / 2,
                    SpriteEffects.FlipHorizontally, 0.74f);
            } 
        }
        /// <summary>
        /// Passes the same "Death's" label that the exit contact in OnWheelCollision sends to
        /// gameScreen.levelComplete.
        /// </summary>
        public virtual void levelComplete() {
            base.levelComplete("Death's");
        }
    }
}
