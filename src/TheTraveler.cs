/*
 * Runs one player character as a timed state machine over a Farseer physics body with a wheel. It
 * turns controller input into motor speeds, jump impulses and held forces, and draws the sprite
 * with timed overlay effects. Each frame, Update probes contacts, advances its timers, handles the
 * respawn freeze and out-of-bounds deaths, then switches on CharActivity; the cases call
 * HandleRunning, HandleJumping, HandleAir and HandleWallJumping to change velocity, motor and
 * activity. The collision overrides share state with Update through SepTime, JumpTime, stateTime,
 * updateDeathCount and CharActivity, so a death or landing they flag is acted on by Update. Draw
 * reads what Update left in currentTexture, slideTime, levelTime and jumpRot.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision;
using FarseerPhysics;
using Microsoft.Xna.Framework.Content;
using System.Diagnostics;

using Nuclex;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// Player character on top of CompositeCharacter. The contact flags (OnGround, OnWall,
    /// onLeftWall, onRightWall) and most of the timers read here are inherited members that this
    /// class only reads and writes.
    /// </summary>
    public class TheTraveler : CompositeCharacter
    {
        /// <summary>
        /// Ceiling on JumpTime for the held-jump force in the Jump case. Draw also divides by it to
        /// fade the jump indicator: jumpTime 0 gives full opacity, 0.2 gives half and 0.4 gives
        /// none.
        /// </summary>
        protected const float jumpMaxTime = 0.4f;
        /// <summary>
        /// Grace period, in seconds, that SepTime must exceed before a character off the ground
        /// counts as falling or as separated from the motor. HandleWallJumping also uses it as the
        /// starting JumpTime.
        /// </summary>
        protected const float sepMaxTime = 0.2f;
        /// <summary>
        /// Motor speed passed to setMotorSpeed; the sign picks the direction. Walking scales it by
        /// the stick, so it ranges from 7.2 to 24.
        /// </summary>
        protected const float walkSpeed = 24f;
        /// <summary>
        /// Running uses the full value, ±36, with no stick scaling.
        /// </summary>
        protected const float runSpeed = 36f;

        /// <summary>
        /// Continuous force applied each frame that the jump button is held in the Jump case.
        /// Negative Y is the direction every jump impulse in this class pushes.
        /// </summary>
        protected Vector2 jumpForce = new Vector2(0, -550);
        protected Vector2 speedLimit = new Vector2(10, 0);
        protected Vector2 airForce = new Vector2(1000, 0);
        /// <summary>
        /// Base vertical part of a ground jump impulse, subtracted in HandleJumping, so with a
        /// centred stick the impulse is (0, -245).
        /// </summary>
        protected Vector2 jumpConstant = new Vector2(0, 245);
        /// <summary>
        /// Horizontal jump term: X = stickX * (55 - 40*|stickY|), so a purely sideways stick gives
        /// 55 and a diagonal with |y| = 1 gives only 15 per unit of x.
        /// </summary>
        protected Vector2 jumpConstantX = new Vector2(55, 40);
        /// <summary>
        /// Vertical jump terms: Y = |stickX|*20 - stickY*120 - 245. For stick (1,0), Y = -225, so a
        /// sideways jump is slightly lower than a straight one.
        /// </summary>
        protected Vector2 jumpConstantY = new Vector2(20, 120);
        /// <summary>
        /// Base wall jump impulse: 150 horizontally away from the wall and 300 vertically, before
        /// the stick and slide terms are added.
        /// </summary>
        protected Vector2 wallJumpConstant = new Vector2(150, 300);
        /// <summary>
        /// Adds stickX*50 to the horizontal wall jump impulse, with the sign arranged in
        /// HandleWallJumping so that it never points into the wall.
        /// </summary>
        protected Vector2 wallJumpConstantX = new Vector2(50, 0);
        /// <summary>
        /// Adds stickY*180 to the vertical wall jump impulse, on the same side as the 300 base when
        /// stickY is positive.
        /// </summary>
        protected Vector2 wallJumpConstantY = new Vector2(0, 180);
        /// <summary>
        /// Bonus per second of slideTime added to a wall jump: slideTime*600 horizontally and
        /// slideTime*500 vertically. On a wall, the horizontal bonus applies only when the stick
        /// points away from it. With slideTime near its 2 s cap this adds about (1200, 1000).
        /// </summary>
        protected Vector2 slideJumpConstant = new Vector2(600, 500);

        /// <summary>
        /// Extra probe reach beyond the wheel radius, in display units; Update converts it with
        /// ConvertUnits.ToSimUnits before passing it to pingContacts.
        /// </summary>
        private float sensorLength = 4f;
        /// <summary>
        /// Keeps accumulating during the respawn freeze too, because Update adds to it before the
        /// early returns. Draw takes it modulo 2, 0.9 and 0.6 to time the looping overlays.
        /// </summary>
        private float levelTime; //in seconds

        private SoundEffectInstance deathSound;
        private Rectangle sourceTexture;
        /// <summary>
        /// Source rectangles on textureSheet, addressed by position: currentTexture, activeTexture
        /// and the overlay indices 14 to 19 in Draw all index this list, so the order of the Add
        /// calls is the contract.
        /// </summary>
        private List <Rectangle> sourceTextureList = new List<Rectangle>();

        /// <summary>
        /// Rotation of the jump indicator drawn in Draw. HandleJumping sets it from the left stick;
        /// on a wall, HandleWallJumping sets it and mirrors it by wall side.
        /// </summary>
        private float jumpRot;

        /// <summary>
        /// Forwards the fixed numbers 20, 61 and 45 to the base constructor, then widens the death
        /// bounds and builds the texture index table.
        /// </summary>
        public TheTraveler(World world, GameplayScreen gameScreen, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Vector2 position, Texture2D textureSheet, Dictionary<string, Rectangle> textureLookup)
            : base(world, gameScreen, cameraBoundMin, cameraBoundMax, position, 20, 61, 45, textureSheet, textureLookup)
        {
            CharActivity = Activity.Idle;
            // Widens the bounds Update uses for out-of-bounds deaths: the minimum moves 40 in X
            // and 120 in Y, the maximum 40 in both. Example: a given min of (0,0) becomes
            // (-40,-120), so the character can go farther past the top edge than past the sides.
            this.cameraBoundMin = cameraBoundMin - new Vector2(40, 120);
            this.cameraBoundMax = cameraBoundMax + Vector2.One * 40;
            this.gameScreen = gameScreen;
            this.textureSheet = textureSheet;
            this.textureLookup = textureLookup;
            // Stored so the respawn path has the starting position.
            spawnPosition = position;

            // All three timers start at zero, so the first held jump gets the full 0.4 s window in
            // the Jump case.
            JumpTime = 0;
            SepTime = 0;
            BrakeTime = 0;
            // Seconds per walk frame; the Run case uses 0.8 times this, 0.12 s per frame.
            frameTime = (float).15;

            //full texture
            textureLookup.TryGetValue("traveler_stand", out sourceTexture);
            // When a name is missing, TryGetValue writes a default empty Rectangle into
            // sourceTexture and the Add still runs, so every name keeps its slot and the later
            // indices stay aligned.
            sourceTextureList.Add(sourceTexture);//0 traveler_stand
            textureLookup.TryGetValue("traveler_stand2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//1 traveler_stand2
            textureLookup.TryGetValue("traveler_walk1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//2 traveler_walk1
            textureLookup.TryGetValue("traveler_walk2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//3 traveler_walk2
            textureLookup.TryGetValue("traveler_walk3", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//4 traveler_walk3
            textureLookup.TryGetValue("traveler_walk4", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//5 traveler_walk4
            textureLookup.TryGetValue("traveler_walk5", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//6 traveler_walk5
            textureLookup.TryGetValue("traveler_walk6", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//7 traveler_walk6
            textureLookup.TryGetValue("traveler_run1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//8 traveler_run1
            textureLookup.TryGetValue("traveler_run2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//9 traveler_run2
            textureLookup.TryGetValue("traveler_run3", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//10 traveler_run3
            textureLookup.TryGetValue("traveler_run4", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//11 traveler_run4
            textureLookup.TryGetValue("traveler_slide", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//12 traveler_slide
            textureLookup.TryGetValue("traveler_jump", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//13 traveler_jump
            textureLookup.TryGetValue("volt1a", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//14 volt1a
            textureLookup.TryGetValue("volt1b", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//15 volt1b
            textureLookup.TryGetValue("volt2a", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//16 volt2a
            textureLookup.TryGetValue("volt2b", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//17 volt2b
            // volt3b is added before volt3a on purpose: Draw refers to index 18 and index 19
            // directly, so swapping these lines changes which image each draws.
            textureLookup.TryGetValue("volt3b", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//18 volt3b
            textureLookup.TryGetValue("volt3a", out sourceTexture);
            sourceTextureList.Add(sourceTexture);//19 volt3a
            //////////////////////////////////////////////
        }

        /// <summary>
        /// Handles contacts on the wheel fixture. The checks run in a fixed order, so a fixture
        /// tagged "death" or "exit" acts even if it is a sensor, while any other sensor returns
        /// before the jumppad and SepTime logic.
        /// </summary>
        public override bool OnWheelCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            // Death starts with stateTime 0, so the Death case in Update waits its full 0.36 s
            // before respawning. updateDeathCount makes that case count the death once.
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0f;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("exit"))
            {
                // Reports the current DeathCount and JumpCount to the gameplay screen. The contact
                // is still kept, and no activity change happens here.
                gameScreen.levelComplete(DeathCount, JumpCount, "The Traveler's");
            }
            else if (fix2.IsSensor)
            {
                // Sensors other than the tagged ones are ignored completely, so passing through
                // one does not count as touching ground and leaves SepTime running.
                return true;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("jumppad"))
            {
                // Jump pad: vertical velocity is zeroed first and horizontal velocity kept, so the
                // -700 impulse gives the same lift however fast the character was falling. Setting
                // Fall with fallTime 0 lets air control take over at once.
                CharActivity = Activity.Fall;
                fallTime = 0;
                LinearVelocity = Vector2.UnitX * LinearVelocity.X;
                ApplyImpulse(Vector2.UnitY * -700);
            }
            else
            {
                // Any other solid wheel contact resets SepTime, which keeps the sepMaxTime grace
                // from expiring and lets the Jump case see SepTime == 0 on landing.
                SepTime = 0;
            }

            // Returning true keeps the Farseer contact enabled, so the wheel still collides
            // physically with everything it reports here.
            return true;
        }

        /// <summary>
        /// Separation needs no handling; leaving ground is detected through SepTime, which grows in
        /// Update while neither OnGround nor OnWall holds.
        /// </summary>
        public override void OnWheelSeparation(Fixture fix1, Fixture fix2)
        {
        }

        /// <summary>
        /// Contacts on the main body only matter for death, with the same bookkeeping as the wheel
        /// handler; every other contact is kept with no state change.
        /// </summary>
        public override bool OnBodyCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0f;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }
            return true;
        }

        /// <summary>
        /// Second wheel fixture. The death check does not return, so a solid death contact also
        /// falls through to the SepTime and JumpTime updates below.
        /// </summary>
        public override bool OnWheel2Collision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0f;
                disableCharacter();
                updateDeathCount = true;
                CharActivity = Activity.Death;
            }
            if (fix2.IsSensor)
            {
                return true;
            }
            // SepTime is reset as for the main wheel. JumpTime moves to jumpMaxTime, so at most
            // one more frame of held-jump force follows, because the Jump case tests JumpTime <=
            // jumpMaxTime before adding the frame time.
            SepTime = 0;
            JumpTime = jumpMaxTime;
            return true;
        }

        /// <summary>
        /// Starts a ground jump on a fresh press. It records the jump, derives jumpRot and
        /// jumpImpulse from the sticks, clears vertical velocity and applies the impulse once; the
        /// Jump case in Update then adds the held force.
        /// </summary>
        protected override void HandleJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            // Only a new press counts, so holding the button does not retrigger; holding is
            // handled by the Jump case.
            if (input.IsInputNewJump(ControllingPlayer))
            {
                CharActivity = Activity.Jump;
                stateTime = 0f;
                JumpCount++;
                Global.playerProgress.totalJumps++;
                // Called before the activity becomes airborne-driven, so HandleAir can use a
                // horizontal limit computed at take-off.
                calculateHorSpeedLimit();

                // Adds the frame time to JumpTime instead of resetting it, so JumpTime carries its
                // current value into the Jump case.
                JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                Vector2 direction;

                // jumpImpulse and jumpRot are recomputed only with a gamepad connected; otherwise
                // the ApplyImpulse below uses whatever jumpImpulse last held.
                if (input.IsGamepadConnected(ControllingPlayer))
                {
                    direction = input.getLeftStick(ControllingPlayer);
                    if (direction.X > 0)
                    {
                        // For stick X > 0: PiOver2 minus atan(|Y|/X), clamped to [0,1]. Stick
                        // (0.5, -0.5) gives 1.571 - 0.785 = 0.785; stick (1, 0) gives 1.571,
                        // clamped to 1.
                        jumpRot = MathHelper.Clamp(MathHelper.PiOver2 - (float)Math.Atan(Math.Abs(direction.Y) / direction.X), 0, 1);
                    }
                    else if (direction.X < 0)
                    {
                        // Mirror case: X is negative, so atan(|Y|/X) is negative. Stick (-0.5,
                        // -0.5) gives -1.571 + 0.785 = -0.785, clamped into [-1, 0].
                        jumpRot = MathHelper.Clamp(-MathHelper.PiOver2 - (float)Math.Atan(Math.Abs(direction.Y) / direction.X), -1, 0);
                    }
                    else
                    {
                        jumpRot = 0;
                    }

                    // The right stick, when pushed far enough, replaces the left stick for the
                    // impulse, which lets aiming differ from the direction used for jumpRot.
                    Vector2 rightStick = input.getRightStick(ControllingPlayer);
                    // On a wall the left stick's Y is forced to 1, so the vertical term always
                    // adds the full -120. Example, stick X = 1: Y = 20 - 120 - 245 = -345, X = 1 *
                    // (55 - 40) = 15. The right-stick branch ignores this override.
                    if (onLeftWall || onRightWall)
                    {
                        direction = Vector2.UnitX * direction.X + Vector2.UnitY ;
                    }
                    Trace.WriteLine(direction.ToString());
                    // The deflection test uses the sum |x| + |y|, so (0.3, 0.3) counts as pushed
                    // (0.6) even though each axis alone is below 0.5.
                    if (Math.Abs(rightStick.X) + Math.Abs(rightStick.Y) > 0.5f)
                    {
                        // Same formula as the left-stick branch below, fed by the right stick.
                        // Example (0, 1): Y = -120 - 245 = -365, X = 0.
                        jumpImpulse.Y = Math.Abs(rightStick.X) * jumpConstantY.X - rightStick.Y * jumpConstantY.Y - jumpConstant.Y;
                        jumpImpulse.X = rightStick.X * (jumpConstantX.X - jumpConstantX.Y * Math.Abs(rightStick.Y));
                    }
                    else
                    {
                        // Centred stick: Y = -245, X = 0. Stick (1, 0): Y = 20 - 245 = -225, X =
                        // 55.
                        jumpImpulse.Y = Math.Abs(direction.X) * jumpConstantY.X - direction.Y * jumpConstantY.Y - jumpConstant.Y;
                        jumpImpulse.X = direction.X * (jumpConstantX.X - jumpConstantX.Y * Math.Abs(direction.Y));
                    }
                }
                Trace.WriteLine("Impulse1: " + jumpImpulse.ToString());
                
                Trace.WriteLine("ActivityJumping:    " + CharActivity.ToString());
                // Keeps horizontal velocity but zeroes vertical velocity before the impulse, so
                // jump height does not depend on the vertical speed at the moment of the press.
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                // Shows the jump frame at once; the Jump case switches to frame 8 while the button
                // is held in the air.
                currentTexture = 13;
                ApplyImpulse(jumpImpulse);
                
            }
        }

        /// <summary>
        /// Jumps off a wall during Slide. The impulse always points away from the touched wall,
        /// grows with slideTime, and leaves a shorter held-jump window than a ground jump.
        /// </summary>
        protected override void HandleWallJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer))
            {
                // Reset before the impulse, as in HandleJumping, so air control after the wall
                // jump uses a fresh horizontal limit.
                calculateHorSpeedLimit();
                stateTime = 0f;
                CharActivity = Activity.Jump;
                JumpCount++;
                Global.playerProgress.totalJumps++;
                // Uses the first run frame as the wall jump pose.
                currentTexture = 8;
                Trace.WriteLine("ActivityWallJumping:    " + CharActivity.ToString());

                if (input.IsGamepadConnected(ControllingPlayer))
                {
                    Vector2 direction = input.getLeftStick(ControllingPlayer);
                    Trace.WriteLine(direction.ToString());
                    Trace.WriteLine("slideTime: " + slideTime.ToString());
                    // Vertical impulse: -300 - stickY*180 - slideTime*500. Example, stick Y = 0
                    // and slideTime 0.5: -300 - 0 - 250 = -550.
                    jumpImpulse.Y = -wallJumpConstant.Y - direction.Y * wallJumpConstantY.Y - slideTime * slideJumpConstant.Y;

                    // On the right wall the horizontal impulse is always negative, away from the
                    // wall.
                    if (onRightWall)
                    {
                        if (direction.X < 0)
                        {
                            // Stick pointing away (X < 0): the stick term and the slide bonus both
                            // add to the push. Example X = -1, slideTime 0.5: -150 - 50 - 300 =
                            // -500.
                            jumpImpulse.X = -wallJumpConstant.X + direction.X * wallJumpConstantX.X - slideTime * slideJumpConstant.X;
                        }
                        else
                        {
                            // Stick neutral or toward the wall: -150 - X*50, so pushing toward the
                            // wall makes the jump stronger away from it but earns no slide bonus;
                            // X = 1 gives -200.
                            jumpImpulse.X = -wallJumpConstant.X - direction.X * wallJumpConstantX.X;
                        }
                        if (direction.Y > 0)
                        {
                            // Stick Y > 0 keeps the angle in [0.3, PiOver2], then negates it for
                            // the right wall. Example (1, 1): 1.571 - 0.785 = 0.785, giving
                            // jumpRot -0.785.
                            jumpRot = -MathHelper.Clamp(MathHelper.PiOver2 - (float)Math.Atan(direction.Y / Math.Abs(direction.X)), 0.3f, MathHelper.PiOver2);
                        }
                        else
                        {
                            // Otherwise the clamp range is [PiOver2, Pi - 0.5]. Example (1, 0):
                            // atan(0) = 0, so 1.571 stays at 1.571; (0, -1) gives atan(-inf) =
                            // -PiOver2, so Pi is clamped to 2.642.
                            jumpRot = -MathHelper.Clamp(MathHelper.PiOver2 - (float)Math.Atan(direction.Y / Math.Abs(direction.X)), MathHelper.PiOver2, MathHelper.Pi - 0.5f);
                        }
                    }
                    else if (onLeftWall)
                    {
                        // The left-wall branch mirrors the right wall with positive X. Example X =
                        // 1, slideTime 2: 150 + 50 + 1200 = 1400.
                        if (direction.X > 0)
                        {
                            jumpImpulse.X = wallJumpConstant.X + direction.X * wallJumpConstantX.X + slideTime * slideJumpConstant.X;
                        }
                        else
                        {
                            jumpImpulse.X = wallJumpConstant.X - direction.X * wallJumpConstantX.X;
                        }
                        if (direction.Y > 0)
                        {
                            jumpRot = MathHelper.Clamp(MathHelper.PiOver2 - (float)Math.Atan(direction.Y / Math.Abs(direction.X)), 0.3f, MathHelper.PiOver2);
                        }
                        else
                        {
                            jumpRot = MathHelper.Clamp(MathHelper.PiOver2 - (float)Math.Atan(direction.Y / Math.Abs(direction.X)), MathHelper.PiOver2, MathHelper.Pi - 0.5f);
                        }
                    }
                    else
                    {
                        // With neither wall flag set, horizontal impulse depends only on the
                        // stick's sign. A stick with X exactly 0 assigns nothing, leaving
                        // jumpImpulse.X at its previous value, and jumpRot is not touched in this
                        // branch.
                        if (direction.X < 0)
                        {
                            jumpImpulse.X = -wallJumpConstant.X + direction.X * wallJumpConstantX.X - slideTime * slideJumpConstant.X;
                        }
                        if (direction.X > 0)
                        {
                            jumpImpulse.X = wallJumpConstant.X + direction.X * wallJumpConstantX.X + slideTime * slideJumpConstant.X;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("Gamepad not connected.");
                }
                // Vertical velocity is cleared before the impulse, as in HandleJumping, so the
                // slide descent speed does not eat into the jump.
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                Trace.WriteLine("WallImpulse: " + jumpImpulse.ToString());
                ApplyImpulse(jumpImpulse);
                // Adds the slide time that led to this wall jump to the global total. slideTime
                // itself is left as is; entering Slide resets it.
                Global.playerProgress.slideTime += slideTime;
                // Starting JumpTime at 0.2 means the Jump case, which applies force while JumpTime
                // <= 0.4, gives about 0.2 s of held force instead of the ground jump's 0.4 s.
                JumpTime = sepMaxTime;
            }
        }

        /// <summary>
        /// Sets motor speed, facing and Walk/Run activity from horizontal input. It is called from
        /// most ground states, and on release it hands the character back to None.
        /// </summary>
        protected override void HandleRunning(InputState input, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputRight(ControllingPlayer))
            {
                // Any horizontal input cancels an active brake, setting brakeTime to 1.1 first.
                if (brakeEnabled)
                {
                    brakeTime = 1.1f;
                    disableBrake();
                }
                // Holding a direction keeps stateTime at zero, so the None case only times out to
                // Idle after idleMaxTime with no horizontal input.
                stateTime = 0f;
                // Pressing into a wall the character touches changes neither motor nor activity,
                // so the wheel is not driven into the wall.
                if (!onRightWall)
                {
                    if (input.IsInputRun(ControllingPlayer))
                    {
                        // Motor and activeTexture are only set when switching activity.
                        // activeTexture 6 means the Run case's first advance shows frame 7, then
                        // cycles 8 to 11.
                        if (CharActivity != Activity.Run)
                        {
                            Trace.WriteLine("ActivityRunning:    Run");
                            MotorEnabled = true;
                            activeTexture = 6;
                            CharActivity = Activity.Run;
                        }
                        drawLeft = false;
                        setMotorSpeed(runSpeed);
                    }
                    else
                    {//walk right
                        // activeTexture 5 means the Walk case's first advance shows frame 6, then
                        // cycles 7, 2, 3 … 7.
                        if (CharActivity != Activity.Walk)
                        {
                            Trace.WriteLine("ActivityRunning:    Walk");
                            MotorEnabled = true;
                            activeTexture = 5;
                            CharActivity = Activity.Walk;
                        }
                        drawLeft = false;
                        // Walk speed follows the stick: factor clamp(X + 0.2, 0.3, 1). X = 0.5
                        // gives 0.7 × 24 = 16.8; X = 0 gives the floor of 0.3, that is 7.2; X = 1
                        // gives 24.
                        setMotorSpeed(walkSpeed * MathHelper.Clamp(input.getLeftStick(ControllingPlayer).X + 0.2f, 0.3f, 1f));
                    }
                }
            }
            else if (input.IsInputLeft(ControllingPlayer))
            {
                if (brakeEnabled)
                {
                    brakeTime = 1.1f;
                    disableBrake();
                }
                stateTime = 0f;
                if (!onLeftWall)
                {
                    if (input.IsInputRun(ControllingPlayer))
                    {//run left
                        if (CharActivity != Activity.Run)
                        {
                            Trace.WriteLine("ActivityRunning:    Run");
                            MotorEnabled = true;
                            activeTexture = 6;
                            CharActivity = Activity.Run;
                        }
                        drawLeft = true;
                        // Running left uses the negated speed and sets drawLeft, which Draw reads
                        // to choose the unflipped sprite.
                        setMotorSpeed(-runSpeed);
                    }
                    else
                    {//walk left
                        if (CharActivity != Activity.Walk)
                        {
                            Trace.WriteLine("ActivityRunning:    Walk");
                            MotorEnabled = true;
                            activeTexture = 5;
                            CharActivity = Activity.Walk;
                        }
                        drawLeft = true;
                        // Mirror of walking right: clamp(X - 0.2, -1, -0.3). X = -0.5 gives -0.7 ×
                        // 24 = -16.8.
                        setMotorSpeed(walkSpeed * MathHelper.Clamp(input.getLeftStick(ControllingPlayer).X - 0.2f, -1, -0.3f));
                    }
                }
            }
            else
            {
                // With no horizontal input the motor target is zero, but MotorEnabled is left on,
                // so a grounded wheel is held toward a stop.
                setMotorSpeed(0);
                // Only a grounded character returns to None; Idle and Prejump are left alone so
                // the idle timer and any prejump in progress are not cut short.
                if (OnGround && CharActivity != Activity.Idle && CharActivity != Activity.Prejump)
                {
                    CharActivity = Activity.None;
                    Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                }
            }
        }

        /// <summary>
        /// Per-frame update. Its order matters: contacts are probed first, then timers, the respawn
        /// freeze, the airborne motor cutoff and the death check, and only then the activity
        /// switch, so each case sees this frame's flags.
        /// </summary>
        public override void Update(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            // Runs before anything reads the ground and wall flags, with a reach of wheelRadius
            // plus the 4 display units of sensorLength converted to simulation units.
            pingContacts(world, wheelRadius + ConvertUnits.ToSimUnits(sensorLength));

            // Advances before the respawn early return, so Draw's cycles keep running during the
            // freeze.
            levelTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // After a respawn, Update returns early for about 0.36 s (three 0.12 s steps that do
            // the same thing), freezing input and state changes while respawnTime counts up from
            // the 0 set in the Death case.
            if (undeath)
            {
                if (respawnTime < 0.12f)
                {
                    deathAnimation = 0;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else if (respawnTime < 0.24f)
                {
                    deathAnimation = 0;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else if (respawnTime < 0.36f)
                {
                    deathAnimation = 0;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else
                {//respawn
                    // When the freeze ends, this same frame carries on into the normal update.
                    undeath = false;
                }
            }


            // SepTime only grows while touching neither ground nor wall; the solid-contact
            // callbacks reset it, so it measures time since the last landing.
            if (!OnGround && !OnWall)
            {
                SepTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            // While braking, BrakeTime accumulates and disableBrake is called on every such frame.
            if (brakeEnabled)
            {
                BrakeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                disableBrake();
            }
            // In the air, touching a wall or being separated longer than 0.2 s turns the motor
            // off, so only air forces act. The grace period keeps the motor driving across small
            // bumps.
            if (!OnGround)
            {
                if (OnWall || SepTime > sepMaxTime)
                {
                    if (MotorEnabled)
                    {
                        Trace.WriteLine("motor disabled: downSensor Separation");
                        setMotorSpeed(0);
                        MotorEnabled = false;
                    }
                }
            }



            // A reset input or leaving the widened bounds counts as a death. Example: with a
            // maximum bound X of 1000 + 40, a Position.X of 1041 triggers it.
            if (input.IsReset(ControllingPlayer) || Position.X < cameraBoundMin.X || Position.X > cameraBoundMax.X || Position.Y < cameraBoundMin.Y || Position.Y > cameraBoundMax.Y)
            {
                // stateTime 0.5 is already past the Death case's 0.36 s wait, so this death skips
                // the wait and respawns in this same frame's switch, unlike collision deaths,
                // which start at 0.
                stateTime = 0.5f;
                CharActivity = Activity.Death;
                updateDeathCount = true;
            }


            // Each case reads the contact flags and timers updated above and may change
            // CharActivity; the new activity's case runs on the next Update.
            switch (CharActivity)
            {
                // None is the neutral ground state. It turns into Slide or Fall once airborne past
                // the grace period, and otherwise counts toward Idle while passing input to
                // running and jumping.
                case Activity.None:
                    {
                        //if on ground and not falling down
                        //can start running, walking, or preparing to jump

                        //if falling down
                        if (!OnGround)
                        {
                            if (SepTime > sepMaxTime)
                            {
                                if (OnWall)
                                {
                                    CharActivity = Activity.Slide;
                                    slideTime = 0;
                                    Trace.WriteLine("Activityr:    " + CharActivity.ToString());
                                }
                                else
                                {
                                    // The horizontal limit is recomputed just before every change
                                    // to Fall, so air control in the Fall case uses a limit
                                    // matching the current speed.
                                    calculateHorSpeedLimit();
                                    CharActivity = Activity.Fall;
                                    fallTime = 0;
                                    Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                                }
                            }
                            else
                            {
                                // Within the grace period the character still behaves as grounded,
                                // so a jump can still start just after stepping off an edge.
                                stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                currentTexture = 1;
                                HandleRunning(input, ControllingPlayer);
                                HandleJumping(input, gameTime, ControllingPlayer);
                                // HandleRunning and HandleJumping reset stateTime on input, so
                                // Idle is reached only after idleMaxTime without horizontal or
                                // jump input. HandleJumping runs second, so a jump press wins over
                                // the activity HandleRunning just set.
                                if (stateTime > idleMaxTime)
                                {
                                    CharActivity = Activity.Idle;
                                }
                            }
                        }
                        else
                        {
                            //possible states: running, walk, idle, prepreparing to jump
                            stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            currentTexture = 1;
                            HandleRunning(input, ControllingPlayer);
                            HandleJumping(input, gameTime, ControllingPlayer);
                            if (stateTime > idleMaxTime)
                            {
                                CharActivity = Activity.Idle;
                            }
                        }
                    }
                    break;
                // Idle only leaves through HandleRunning or HandleJumping; it has no airborne
                // check of its own.
                case Activity.Idle:
                    {
                        //can start running or walking
                        currentTexture = 0;
                        HandleRunning(input, ControllingPlayer);
                        HandleJumping(input, gameTime, ControllingPlayer);
                        break;
                    }
                // Walk goes airborne the same way as None. Touching a wall drops back to None with
                // the standing frame, so the walk cycle does not play against a wall.
                case Activity.Walk:
                    {
                        //if on ground and not falling down
                        //can keep walking, start running, jumping or preparing to fall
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
                        }
                        else
                        {
                            if (OnWall)
                            {
                                currentTexture = 1;
                                CharActivity = Activity.None;
                            }
                            else
                            {
                                // Walk frames advance every 0.15 s and wrap from 7 back to 2,
                                // giving a six-frame cycle over indices 2 to 7.
                                animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                if (animTime > frameTime)
                                {
                                    animTime = 0;
                                    activeTexture++;
                                    if (activeTexture > 7)
                                    {
                                        activeTexture = 2;
                                    }
                                    currentTexture = activeTexture;
                                }
                            }
                            HandleRunning(input, ControllingPlayer);
                            HandleJumping(input, gameTime, ControllingPlayer);
                        }
                        break;
                    }
                // Run mirrors Walk but steps faster and over run frames.
                case Activity.Run:
                    {
                        //if on ground and not falling down
                        //can keep running, walking, jumping, or start falling down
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
                        }

                        else
                        {
                            if (OnWall)
                            {
                                currentTexture = 1;
                                CharActivity = Activity.None;
                            }
                            else
                            {
                                animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                // Advances every 0.12 s and wraps from 11 to 8.
                                if (animTime > frameTime * 0.8f)
                                {
                                    animTime = 0;
                                    activeTexture++;
                                    if (activeTexture > 11)
                                    {
                                        activeTexture = 8;
                                    }
                                    currentTexture = activeTexture;
                                }
                            }
                            HandleRunning(input, ControllingPlayer);
                            HandleJumping(input, gameTime, ControllingPlayer);
                        }
                        break;
                    }
                // Jump covers the airborne rise. Touching a wall switches to Slide; otherwise the
                // held button adds force until the window closes, then Fall or a landing follows.
                case Activity.Jump:
                    {
                        if (OnWall && !OnGround)
                        {
                            CharActivity = Activity.Slide;
                            slideTime = 0;
                            Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                        }
                        else
                        {
                            // Held force needs the button still down, JumpTime within 0.4 s and
                            // the character off the ground. On the press frame the character is
                            // usually still grounded, so the force begins once it leaves.
                            if (input.IsInputJump(ControllingPlayer) && JumpTime <= jumpMaxTime && !OnGround)
                            {
                                JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                currentTexture = 8;
                                // A force, not an impulse: it keeps pushing every frame within the
                                // window, so longer holds give higher jumps, up to 0.4 s for a
                                // ground jump or about 0.2 s after a wall jump.
                                body.ApplyForce(jumpForce, body.Position);

                                HandleAir(input, gameTime, ControllingPlayer);
                            }
                            else
                            {
                                // After release or once the window closes, Fall only begins once
                                // SepTime passes 0.2 s.
                                if (SepTime > sepMaxTime && !OnGround)
                                {
                                    calculateHorSpeedLimit();
                                    CharActivity = Activity.Fall;
                                    fallTime = 0;
                                    Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                                }
                                else if (SepTime == 0 && OnGround)
                                {
                                    // Landing requires SepTime exactly 0, meaning a solid contact
                                    // has reset it since the last airborne frame.
                                    CharActivity = Activity.None;
                                    Trace.WriteLine("Activityj:    " + CharActivity.ToString());
                                }
                            }
                        }

                        break;
                    }
                // Fall runs air control until the character lands or touches a wall.
                case Activity.Fall:
                    {
                        if (OnGround)
                        {
                            if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
                            {
                                // A direction held on landing goes straight to Run without passing
                                // through HandleRunning's entry step, so activeTexture and
                                // MotorEnabled keep their current values.
                                CharActivity = Activity.Run;
                            }
                            else
                            {
                                CharActivity = Activity.None;
                            }
                            // The landing frame shows the jump pose for one frame before the new
                            // state's own texture logic takes over.
                            currentTexture = 13;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                        }

                        else if (OnWall)
                        {
                            CharActivity = Activity.Slide;
                            slideTime = 0;
                            Trace.WriteLine("Activityf:    " + CharActivity.ToString());
                        }

                        else
                        {
                            fallTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            // Negative Y velocity, the same direction as the jump impulses, shows
                            // the rising frame 8; otherwise frame 11.
                            if (LinearVelocity.Y < 0)
                            {
                                currentTexture = 8;
                            }
                            else
                            {
                                currentTexture = 11;
                                // slideTime is reset on every descending frame of a fall, so a
                                // later slide cannot carry over time from an earlier one.
                                slideTime = 0f;
                            }

                            HandleAir(input, gameTime, ControllingPlayer);
                        }
                        break;
                    }
                // Slide holds the character on a wall. It builds slideTime, which strengthens both
                // the wall force and the wall jump bonus, and returns to the ground or to Fall
                // when contact ends.
                case Activity.Slide:
                    {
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
                            currentTexture = 13;
                            // Slide time is added to the global total on each exit path: landing,
                            // falling off, or a wall jump in HandleWallJumping.
                            Global.playerProgress.slideTime += slideTime;
                            Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                        }
                        else if (!OnWall && SepTime > sepMaxTime)
                        {
                            // Falling off a wall also waits for the 0.2 s grace period, so brief
                            // loss of wall contact keeps the slide going.
                            calculateHorSpeedLimit();
                            CharActivity = Activity.Fall;
                            fallTime = 0;
                            currentTexture = 11;
                            Global.playerProgress.slideTime += slideTime;
                            Trace.WriteLine("Activitys:    " + CharActivity.ToString());
                        }
                        else
                        {
                            // Writes slideTime to the trace output only between 0.8 s and 3 s.
                            if (slideTime > 0.8f && slideTime < 3f)
                            {
                                Trace.WriteLine("slideTime:   " + slideTime.ToString());
                            }
                            if (onLeftWall)
                            {
                                // The force grows with slideTime, pressing into the wall on the
                                // wall's side and against the fall in the jump direction. Example:
                                // slideTime 1 on the left wall gives (-1000, -600).
                                wheel.ApplyForce(Vector2.UnitX * -slideTime * 1000 + Vector2.UnitY * -slideTime * 600);
                            }
                            else if (onRightWall)
                            {
                                wheel.ApplyForce(Vector2.UnitX * slideTime * 1000 + Vector2.UnitY * -slideTime * 600);
                            }
                            currentTexture = 12;
                            // slideTime stops growing once it reaches 2 s (it can overshoot by at
                            // most one frame). This caps both this force and the wall jump bonus
                            // at about 2 s worth.
                            if (slideTime < 2f)
                            {
                                slideTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            }
                            // Air control runs first and the wall jump check last, so a jump press
                            // in this frame ends with the wall jump's velocity reset and impulse.
                            HandleAir(input, gameTime, ControllingPlayer);
                            HandleWallJumping(input, gameTime, ControllingPlayer);
                        }

                        break;
                    }
                // Death does its bookkeeping once, guarded by updateDeathCount, then waits until
                // stateTime passes 0.36 s before resetting the level and starting the respawn
                // freeze.
                case Activity.Death:
                    {
                        // The flag keeps counters from being bumped again on later frames of the
                        // same death. JumpCount restarts from zero after each death, while
                        // DeathCount keeps growing.
                        if (updateDeathCount)
                        {
                            DeathCount++;
                            Global.playerProgress.totalDeaths++;
                            JumpCount = 0;

                            updateDeathCount = false;
                            death = true;
                            respawnTime = 0;
                        }

                        // Three equal 0.12 s steps that only advance stateTime; a collision death
                        // starting at 0 waits three of them.
                        if (stateTime < 0.12f)
                        {
                            stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        else if (stateTime < 0.24f)
                        {
                            stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        else if (stateTime < 0.36f)
                        {
                            stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        else//respawn
                        {
                            // undeath makes the next Update calls run the 0.36 s respawn freeze,
                            // timed by the respawnTime set to 0 above.
                            undeath = true;
                            death = false;
                            levelReset();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws the body sprite, then overlays from the volt images chosen by levelTime cycles,
        /// wall contact, slideTime and the Jump state. Overlays use depth 0 and the body 0.74.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // The unflipped sprite is used for frame 0, for drawLeft, and on a left wall. The body
            // is drawn as 32×64 at the body position, rotated with the body around its source
            // centre.
            if (currentTexture == 0 || drawLeft || (onLeftWall && OnWall))
            {
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 64), sourceTextureList[currentTexture], Color.White, body.Rotation, Vector2.UnitX * sourceTextureList[currentTexture].Width / 2 + Vector2.UnitY * sourceTextureList[currentTexture].Height / 2, SpriteEffects.None, 0.74f);
            }
            else if ( !drawLeft || (onRightWall && OnWall))
            {
                // This branch is reached only when drawLeft is false, so it always runs then:
                // exactly one body sprite is drawn each frame.
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 64), sourceTextureList[currentTexture], Color.White, body.Rotation, Vector2.UnitX * sourceTextureList[currentTexture].Width / 2 + Vector2.UnitY * sourceTextureList[currentTexture].Height / 2, SpriteEffects.FlipHorizontally, 0.74f);
            }
            // The two-second cycle of levelTime % 2 picks one ambient overlay per window: [0,
            // 0.15) index 14 and [0.15, 0.3) index 15 drawn 12 below, (0.45, 0.75) indices 16 then
            // 17 drawn 16 above, (1, 1.4) 14 then 16 at other offsets. Between the windows nothing
            // is drawn; for example levelTime 3.5 gives 1.5, so no overlay.
            if (levelTime % 2 < 0.15f)//xempty
            {
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 12, 32, 32), sourceTextureList[14], Color.White, 0, Vector2.UnitX * sourceTextureList[14].Width / 2 + Vector2.UnitY * sourceTextureList[14].Height / 2, SpriteEffects.None, 0);
            }
            else if (levelTime % 2 < 0.3f)
            {
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 12, 32, 32), sourceTextureList[15], Color.White, 0, Vector2.UnitX * sourceTextureList[15].Width / 2 + Vector2.UnitY * sourceTextureList[15].Height / 2, SpriteEffects.None, 0);
            }

            else if (levelTime % 2 > 0.45f && levelTime % 2 < 0.6f)
            {
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 16, 32, 32), sourceTextureList[16], Color.White, 0, Vector2.UnitX * sourceTextureList[16].Width / 2 + Vector2.UnitY * sourceTextureList[16].Height / 2, SpriteEffects.None, 0);//xempty ball
            }
            else if (levelTime % 2 > 0.6f && levelTime % 2 < 0.75f)
            {
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 16, 32, 32), sourceTextureList[17], Color.White, 0, Vector2.UnitX * sourceTextureList[17].Width / 2 + Vector2.UnitY * sourceTextureList[17].Height / 2, SpriteEffects.None, 0);
            }

            else if (levelTime % 2 > 1 && levelTime % 2 < 1.2f)
            {
                // Example: levelTime 5.05 gives 1.05, so index 14 is drawn 6 right and 8 up from
                // the body centre.
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + 6, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 8, 32, 32), sourceTextureList[14], Color.White, 0, Vector2.UnitX * sourceTextureList[14].Width / 2 + Vector2.UnitY * sourceTextureList[14].Height / 2, SpriteEffects.None, 0);
            }
            else if (levelTime % 2 > 1.2f && levelTime % 2 < 1.4f)
            {
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 16, 32, 32), sourceTextureList[16], Color.White, 0, Vector2.UnitX * sourceTextureList[16].Width / 2 + Vector2.UnitY * sourceTextureList[16].Height / 2, SpriteEffects.None, 0);
            }

            // Wall overlays are turned ±PiOver2 toward the wall and placed 16 to that side; the
            // right-wall set mirrors the left with FlipHorizontally.
            if (OnWall)
            {
                if (onLeftWall)
                {
                    //jumps
                    if (levelTime % 0.9f > 0.3f && levelTime % 0.6f < 0.45f)
                    {
                        // This window mixes a 0.9 s period with a 0.6 s one, so it recurs on an
                        // irregular pattern rather than each 0.9 s.
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 8, 32, 32), sourceTextureList[14], Color.White, -MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[14].Width / 2 + Vector2.UnitY * sourceTextureList[14].Height / 2, SpriteEffects.None, 0);
                    }
                    else if (levelTime % 0.9f > 0.45f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 8, 32, 32), sourceTextureList[15], Color.White, -MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[15].Width / 2 + Vector2.UnitY * sourceTextureList[15].Height / 2, SpriteEffects.None, 0);
                    }
                    // After 0.5 s of sliding, frames 14 then 15 are added 32 above during the
                    // first 0.3 s of each 0.9 s period.
                    if (slideTime > 0.5f)
                    {
                        if (levelTime % 0.9f < 0.15f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 32, 32, 32), sourceTextureList[14], Color.White, -MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[14].Width / 2 + Vector2.UnitY * sourceTextureList[14].Height / 2, SpriteEffects.None, 0);
                        }
                        else if (levelTime % 0.9f < 0.3f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) - 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 32, 32, 32), sourceTextureList[15], Color.White, -MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[15].Width / 2 + Vector2.UnitY * sourceTextureList[15].Height / 2, SpriteEffects.None, 0);
                        }
                    }
                    // After 1 s of sliding while off the ground, frames 16 then 17 cycle every 0.6
                    // s near the wheel.
                    if (slideTime > 1f && !OnGround)
                    {
                        if (levelTime % 0.6f < 0.15f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) - 6, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 12, 32, 32), sourceTextureList[16], Color.White, -MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[16].Width / 2 + Vector2.UnitY * sourceTextureList[16].Height / 2, SpriteEffects.None, 0);//xempty ball
                        }
                        else if (levelTime % 0.6f < 0.3f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) - 6, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 12, 32, 32), sourceTextureList[17], Color.White, -MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[17].Width / 2 + Vector2.UnitY * sourceTextureList[17].Height / 2, SpriteEffects.None, 0);
                        }
                    }
                    if (slideTime > 1.6 && !OnGround && levelTime % 0.9f > 0.6f)
                    {
                        // After 1.6 s, in the last third of each 0.9 s period, index 18 is drawn
                        // tilted Pi/3 with its origin at the top centre, so it pivots from its top
                        // edge instead of its middle.
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 32), sourceTextureList[18], Color.White, MathHelper.Pi / 3, Vector2.UnitX * sourceTextureList[18].Width / 2, SpriteEffects.None, 0);
                    }
                }

                // The right-wall block runs independently of the left one, so if both flags were
                // set, both overlay sets would draw.
                if (onRightWall)
                {
                    //jumps
                    if (levelTime % 0.9f > 0.3f && levelTime % 0.6f < 0.45f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 8, 32, 32), sourceTextureList[14], Color.White, MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[14].Width / 2 + Vector2.UnitY * sourceTextureList[14].Height / 2, SpriteEffects.FlipHorizontally, 0);
                    }
                    else if (levelTime % 0.9f > 0.45f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 8, 32, 32), sourceTextureList[15], Color.White, MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[15].Width / 2 + Vector2.UnitY * sourceTextureList[15].Height / 2, SpriteEffects.FlipHorizontally, 0);
                    }
                    if (slideTime > 0.5f)
                    {
                        if (levelTime % 0.9f < 0.15f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 32, 32, 32), sourceTextureList[14], Color.White, MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[14].Width / 2 + Vector2.UnitY * sourceTextureList[14].Height / 2, SpriteEffects.FlipHorizontally, 0);
                        }
                        else if (levelTime % 0.9f < 0.3f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + 16, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) - 32, 32, 32), sourceTextureList[15], Color.White, MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[15].Width / 2 + Vector2.UnitY * sourceTextureList[15].Height / 2, SpriteEffects.FlipHorizontally, 0);
                        }
                    }
                    if (slideTime > 1f && !OnGround)
                    {
                        if (levelTime % 0.6f < 0.15f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + 6, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 12, 32, 32), sourceTextureList[16], Color.White, MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[16].Width / 2 + Vector2.UnitY * sourceTextureList[16].Height / 2, SpriteEffects.FlipHorizontally, 0);//xempty ball
                        }
                        else if (levelTime % 0.6f < 0.3f)
                        {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + 6, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 12, 32, 32), sourceTextureList[17], Color.White, MathHelper.PiOver2, Vector2.UnitX * sourceTextureList[17].Width / 2 + Vector2.UnitY * sourceTextureList[17].Height / 2, SpriteEffects.FlipHorizontally, 0);
                        }
                    }

                    if (slideTime > 1.6 && !OnGround && levelTime % 0.9f > 0.6f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 32), sourceTextureList[18], Color.White, -MathHelper.Pi / 3, Vector2.UnitX * sourceTextureList[18].Width / 2, SpriteEffects.FlipHorizontally, 0);
                    }
                }
            }
            // During Jump, index 19 is drawn 20 below the body, pivoting from its top centre by
            // jumpRot and faded by (0.4 - jumpTime)/0.4, so it disappears as the held-jump window
            // runs out. A positive jumpRot draws it unflipped; zero or negative draws it flipped.
            if (CharActivity == Activity.Jump)
            {
                //jump click indicator
                if(jumpRot > 0)
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) , (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 20, 32, 64), sourceTextureList[19],Color.White*((jumpMaxTime-jumpTime)/jumpMaxTime), jumpRot, Vector2.UnitX * sourceTextureList[19].Width / 2, SpriteEffects.None, 0);
                else
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) , (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + 20, 32, 64), sourceTextureList[19], Color.White * ((jumpMaxTime - jumpTime) / jumpMaxTime), jumpRot, Vector2.UnitX * sourceTextureList[19].Width / 2, SpriteEffects.FlipHorizontally, 0);
            }
        }
    }
}
