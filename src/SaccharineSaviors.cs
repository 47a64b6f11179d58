/*
 * Drives one player character, a Farseer circle body, through a per-frame state machine keyed on
 * the public activity field. Each Update first casts rays sideways and downward to set the wall
 * and ground flags. After a short delay from construction, it lets the current activity read input
 * and switch to another state. Ground movement goes through a revolute joint motor and a
 * weld-joint brake, jumps through impulses, and airborne steering through capped forces. The ray
 * pass and the state handlers share the timers sepTime, JumpTime and brakeTime. Tagged collisions
 * and leaving the widened camera bounds both return the character to its start point and reset the
 * level.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Nuclex.Input;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;

namespace Afterdeath
{
    class SaccharineSaviors
    {

        /// <summary>
        /// Its resetLevel is called from every levelReset.
        /// </summary>
        public GameplayScreen gameScreen;
        public World world;

        private Body body;
        /// <summary>
        /// Radius in simulation units; Update adds the converted sensorLength to it so the contact
        /// rays reach past the circle's edge.
        /// </summary>
        private float radius = 0.46f;
        /// <summary>
        /// Motor speeds chosen by HandleRunning, negated when moving left.
        /// </summary>
        private const float walkSpeed = 16;
        private const float runSpeed = 30;
        /// <summary>
        /// Measured in display units and converted with ToSimUnits before being added to the
        /// radius.
        /// </summary>
        private float sensorLength=4f;
        /// <summary>
        /// Held in display units; the constructor replaces it with a point 100 display units above
        /// (smaller Y than) the given spawn position.
        /// </summary>
        private Vector2 startPosition=new Vector2(50f,50f);
        /// <summary>
        /// The constructor creates none of these joints. Update dereferences motor once the respawn
        /// delay has passed, and pingContacts dereferences motor on any ray hit. brake is added to
        /// and removed from the world, so both must be assigned before the character is updated.
        /// </summary>
        public FixedAngleJoint fixedAngleJoint;
        public RevoluteJoint motor;      
        public WeldJoint brake;

        private Texture2D eyeTexture;
        private Texture2D eyeTexture2;
        /// <summary>
        /// Copies of the camera bounds widened in the constructor; Update resets the level when
        /// Position leaves them.
        /// </summary>
        protected Vector2 cameraBoundMin;
        protected Vector2 cameraBoundMax;

        private Vector2 normal = Vector2.Zero;
        private Vector2 leftStick=Vector2.Zero;
        private double bounceAngle = 0;
        private float velocity=0;
        private float oldLeft=0;
     
	    private float bounceTime = 0f;
	    private float bounceMaxTime = .2f;
	    private FixedArray2<Vector2> contacts;
	    private bool bounce=false;
	    private bool bounceAnimation=false;

        public Activity activity;
	    /// <summary>
	    /// Impulse built by HandleJumping or HandleWallJumping and applied at the body's centre.
	    /// </summary>
	    private Vector2 jumpImpulse;
	    /// <summary>
	    /// Seconds the current jump has been held; pingContacts zeroes it on any wall or ground
	    /// hit, and the Jump state adds jumpForce only while it is at most jumpMaxTime.
	    /// </summary>
	    private float JumpTime = 0f;
        private Vector2 jumpForce = new Vector2(0, -900);
	    private float jumpMaxTime = .4f;

	    /// <summary>
	    /// Zeroed by any movement or jump input; the None state switches to Idle once it exceeds
	    /// idleMaxTime.
	    /// </summary>
	    private float idleTime = 0f;
	    private float idleMaxTime = 2f;

	    /// <summary>
	    /// Seconds with neither ground nor wall detected; ray hits zero it. States wait until it
	    /// exceeds sepMaxTime before treating the body as airborne, so a brief loss of contact does
	    /// not flip the state.
	    /// </summary>
	    private float sepTime = 0f;
	    private float sepMaxTime = .1f;
        private float sepSensorTime = 0f;
        
	    /// <summary>
	    /// Until this reaches respawnMaxTime, Update runs only the ray pass.
	    /// </summary>
	    private float respawnTime = 0f;
        private float respawnMaxTime = .5f;

        /// <summary>
        /// Time since the brake timer was last restarted; disableBrake removes the weld joint once
        /// it passes brakeMaxTime.
        /// </summary>
        private float brakeTime = 0f;
        private float brakeMaxTime = .1f;

        /// <summary>
        /// Only X is read: the baseline horizontal speed for the air-steering window.
        /// </summary>
        private Vector2 speedLimit=new Vector2(10f, 0f);
	    /// <summary>
	    /// Window for horizontal air steering, set by calculateHorSpeedLimit and tightened in
	    /// HandleAir.
	    /// </summary>
	    private float maxSpeed = 0;
	    private float minSpeed = 0;

        /// <summary>
        /// Horizontal force for air steering, scaled by 1.25 while the run input is held.
        /// </summary>
        private Vector2 airForce = new Vector2(1000f, 0);
        /// <summary>
        /// Left-stick and keyboard jump terms: jumpConstant.Y is the base upward impulse, and the X
        /// and Y parts below scale stick deflection.
        /// </summary>
        private Vector2 jumpConstant = new Vector2(0f, 400f); 
        private Vector2 jumpConstantX = new Vector2(75f, 50f);
        private Vector2 jumpConstantY = new Vector2(75f, 75f);
        /// <summary>
        /// Wall-jump terms: the base push away from the wall plus extra from stick deflection.
        /// </summary>
        private Vector2 wallJumpConstant = new Vector2(350f, 500f);
        private Vector2 wallJumpConstantX = new Vector2(150f, 0f);
        private Vector2 wallJumpConstantY = new Vector2(0, 150f);

        /// <summary>
        /// pingContacts recomputes these each frame; disableRight means a wall was hit on the
        /// right, so pushing right is blocked.
        /// </summary>
        private bool onGround;
        private bool onWall;
        private bool disableLeft;
        private bool disableRight;
        private bool brakeEnabled;

        public SaccharineSaviors(World world, Vector2 position, Texture2D texture, Texture2D texture2, Vector2 cameraBoundMin, Vector2 cameraBoundMax,GameplayScreen gameScreen)
        {
            this.world = world;
            this.eyeTexture = texture;
            this.eyeTexture2 = texture2;
            // The spawn point is lifted 100 display units so the body starts above the given
            // position.
            startPosition = position - Vector2.UnitY * 100f;
            // The position is converted to simulation units; 40 is the fixture density.
            body = BodyFactory.CreateCircle(world, radius, 40f, ConvertUnits.ToSimUnits(startPosition));
            body.BodyType = BodyType.Dynamic;
            body.CollisionCategories = Category.Cat2;
            // Full restitution and zero friction give a fully elastic body that slides without
            // friction.
            body.Restitution = 1.0f;
            body.Friction = 0f;
            // Sleeping is disabled so a resting body still responds to forces and impulses applied
            // from input.
            body.SleepingAllowed = false;
            // Bullet mode enables continuous collision, keeping a fast body from passing through
            // thin geometry.
            body.IsBullet=true;
            // Fixed rotation keeps body.Rotation unchanged, and Draw passes that rotation to the
            // sprite.
            body.FixedRotation = true;
            body.OnCollision += OnBodyCollision;
            body.OnSeparation += OnBodySeparation;
            // Bounds widen by 40 on each side and by 120 above, e.g. min (0,0) becomes (-40,-120)
            // and max (800,600) becomes (840,640).
            this.cameraBoundMin = cameraBoundMin - new Vector2(40, 120);
            this.cameraBoundMax = cameraBoundMax + Vector2.One * 40f;
            this.gameScreen = gameScreen;
        }

        /// <summary>
        /// fix2 is the other fixture, identified by string tags in its body's UserData. Every
        /// branch returns true, so Farseer always keeps the contact.
        /// </summary>
        public bool OnBodyCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            //when collides with === death zone ==
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                // Death zones and the level exit both trigger the same full reset.
                levelReset();
                return true;
            }

            //when collides with === level exit ==
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("exit"))
            {
                levelReset();
                return true;
            }

            //when collides with === jump pad ==
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("jumppad"))
            {
                // Vertical velocity is dropped before the upward impulse of 1200, so the launch
                // does not depend on the speed of the fall onto the pad.
                body.LinearVelocity = Vector2.UnitX*body.LinearVelocity.X;
                body.ApplyLinearImpulse(Vector2.UnitY*-60f*20f);
                return true;
            }

            if (fix2.IsSensor)
            {
                return true;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Registered in the constructor but does nothing; loss of contact is tracked through
        /// sepTime in the ray pass instead.
        /// </summary>
        public void OnBodySeparation(Fixture fix1, Fixture fix2)
        {
        }

        /// <summary>
        /// Acts only on a new jump press. It switches to Jump, records the speed window used later
        /// by HandleAir, and applies an impulse shaped by stick deflection.
        /// </summary>
        private void HandleJumping(InputState input, GameTime gameTime,ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer)){
                
                this.activity = Activity.Jump;
                idleTime = 0f;
                calculateHorSpeedLimit();
                
                // Starts the hold timer with this frame so the Jump state counts from the press.
                JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                Vector2 lStick, rStick;
                if (input.IsGamepadConnected(ControllingPlayer))
                {
                    lStick = input.getLeftStick(ControllingPlayer);
                    rStick = input.getRightStick(ControllingPlayer);
                    System.Diagnostics.Trace.WriteLine(lStick.ToString());
                    // The right stick wins when |x|+|y| exceeds 0.5. For example, (0.3,0.3) gives
                    // 0.6 and selects the right-stick formula; otherwise the left stick is used.
                    if (Math.Abs(rStick.X) + Math.Abs(rStick.Y) > 0.5f)
                    {
                        // With right stick (1,0): Y = 75 - 0 - 500 = -425 and X = 75. With (0,1):
                        // Y = -575 and X = 0.
                        jumpImpulse.Y = (Math.Abs(rStick.X) * 75f) - (rStick.Y * 75f) - 500f;
                        jumpImpulse.X = rStick.X * (75f - 50f * Math.Abs(rStick.Y));
                    }
                    else
                    {
                        // With left stick (0,0): the impulse is (0,-400). With (1,0): Y = 75 - 400
                        // = -325 and X = 75. With (0,1): Y = -475. Sideways tilt trades height for
                        // horizontal push.
                        jumpImpulse.Y = Math.Abs(lStick.X) * jumpConstantY.X - lStick.Y * jumpConstantY.Y - jumpConstant.Y;
                        jumpImpulse.X = lStick.X * (jumpConstantX.X - jumpConstantX.Y * Math.Abs(lStick.Y));
                    }
                }
                else
                    jumpImpulse = -jumpConstant;
                
                System.Diagnostics.Trace.WriteLine("Impulse1: " + jumpImpulse.ToString());
                System.Diagnostics.Trace.WriteLine("ActivityJumping:    "+activity.ToString());
                // Vertical velocity is zeroed first so jump height does not depend on the vertical
                // speed at the moment of the press.
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                body.ApplyLinearImpulse(jumpImpulse, body.Position);
            }
        }
        
        /// <summary>
        /// Called only from the Slide state. On a new jump press it pushes the body up and away
        /// from the wall flagged by disableRight or disableLeft.
        /// </summary>
        private void HandleWallJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer))
            {
                calculateHorSpeedLimit();
                idleTime=0f;
                
                this.activity = Activity.Jump;
                System.Diagnostics.Trace.WriteLine("ActivityWallJumping:    " + activity.ToString());

                if (input.IsGamepadConnected(ControllingPlayer))
                {
                    Vector2 lStick = input.getLeftStick(ControllingPlayer);
                    Vector2 rStick = input.getRightStick(ControllingPlayer);
                    System.Diagnostics.Trace.WriteLine(lStick.ToString());
                    if (Math.Abs(rStick.X) + Math.Abs(rStick.Y) > 0.5f)
                    {
                        // Right stick (0,1) gives Y = -750, and (0,0) gives -600.
                        jumpImpulse.Y = -600f - rStick.Y * 150f;
                        // Wall on the right pushes left, e.g. rStick (0.5,0) gives X = -350 - 75 =
                        // -425.
                        if (disableRight)
                        {
                            jumpImpulse.X = -350f - Math.Abs(rStick.X) * 150f;
                        }
                        else
                        {
                            if (disableLeft)
                            {
                                jumpImpulse.X = 350f + Math.Abs(rStick.X) * 150f;
                            }
                            else if (rStick.X < 0)
                            {
                                jumpImpulse.X = -350f + rStick.X * 150f;
                            }
                            if (rStick.X > 0)
                            {
                                jumpImpulse.X = 350f + rStick.X * 150f;
                            }
                        }
                    }
                    else
                    {

                        // Left stick (0,0) against a wall on the right gives (-350,-500).
                        jumpImpulse.Y = -wallJumpConstant.Y - lStick.Y * wallJumpConstantY.Y;
                        if (disableRight)
                        {
                            jumpImpulse.X = -wallJumpConstant.X - Math.Abs(lStick.X) * wallJumpConstantX.X;
                        }
                        else if (disableLeft)
                        {
                            jumpImpulse.X = wallJumpConstant.X + Math.Abs(lStick.X) * wallJumpConstantX.X;
                        }
                        else
                        {
                            // With neither flag set, the stick's sign picks the direction, e.g.
                            // lStick (-1,0) gives X = -500.
                            if (lStick.X < 0)
                            {
                                jumpImpulse.X = -wallJumpConstant.X + lStick.X * wallJumpConstantX.X;
                            }
                            if (lStick.X > 0)
                            {
                                jumpImpulse.X = wallJumpConstant.X + lStick.X * wallJumpConstantX.X;
                            }
                        }
                    }
                }
                else {
                    System.Diagnostics.Trace.WriteLine("Gamepad not connected.");
                    jumpImpulse.Y = -wallJumpConstant.Y;
                    // Without a gamepad the push goes left if the wall is on the right, otherwise
                    // right.
                    jumpImpulse.X = disableRight ? -wallJumpConstant.X : wallJumpConstant.X;
                }
                // As in HandleJumping, vertical velocity is cleared before the impulse.
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                System.Diagnostics.Trace.WriteLine("WallImpulse: " + jumpImpulse.ToString());
                body.ApplyLinearImpulse(jumpImpulse, body.Position);
                JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }
        
        /// <summary>
        /// Right input takes priority over left. Force is applied only while the horizontal speed
        /// is still inside the window from calculateHorSpeedLimit, and disableRight or disableLeft
        /// blocks pushing into a wall.
        /// </summary>
        private void HandleAir(InputState input, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputRight(ControllingPlayer) && !disableRight)
            {
                // Example: a takeoff at vx = 4 sets maxSpeed 14. The first call here sees 4 < 14
                // and 4 not above 10, so the cap becomes 10. A takeoff at vx = 12 gives 22, then
                // 12, and force stops once vx reaches 12.
                if (body.LinearVelocity.X < maxSpeed)
                {
                    if(body.LinearVelocity.X>speedLimit.X)
                        maxSpeed = body.LinearVelocity.X;
                    else
                        maxSpeed = speedLimit.X;
                    if (input.IsInputRun(ControllingPlayer))
                    {
                        // Run input raises the push from 1000 to 1250.
                        body.ApplyForce(1.25f * airForce, body.Position);
                    }
                    else
                    {
                        body.ApplyForce(airForce, body.Position);
                    }
                    idleTime = 0f;
                }
            }
            else
            {
                if (input.IsInputLeft(ControllingPlayer) && !disableLeft)
                {
                    if (body.LinearVelocity.X > minSpeed) 
                    {
                        if (body.LinearVelocity.X < -speedLimit.X)
                            minSpeed = body.LinearVelocity.X;
                        else
                            minSpeed = -speedLimit.X;
                        if (input.IsInputRun(ControllingPlayer))
                        {
                            body.ApplyForce(-1.25f * airForce, body.Position);
                        }
                        else
                        {
                            body.ApplyForce(-airForce, body.Position);
                        }
                        idleTime = 0f;
                    }
                }
            }

        }

        /// <summary>
        /// Handles ground input in the None and Run states by setting the motor's speed and
        /// direction. Releasing all direction input stops the motor and, on the ground, drops back
        /// to None.
        /// </summary>
        private void HandleRunning(InputState input, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputRight(ControllingPlayer))
            {
                // Pushing brakeTime past brakeMaxTime makes disableBrake remove the weld at once,
                // so the brake never holds against movement input.
                if (brakeEnabled)
                {
                    brakeTime = brakeMaxTime + 1f;
                    disableBrake();
                }
                // Entering Run turns the motor on.
                if (activity!=Activity.Run)
                {
                    System.Diagnostics.Trace.WriteLine("ActivityRunning:    Run");
                    motor.MotorEnabled = true;
                    activity=Activity.Run;
                }
                idleTime = 0f;
                if (input.IsInputRun(ControllingPlayer))
                {
                    motor.MotorSpeed = runSpeed;
                }
                else
                {
                    motor.MotorSpeed = walkSpeed;
                }
            }
            else
            {
                if (input.IsInputLeft(ControllingPlayer))
                {
                    if (brakeEnabled)
                    {
                        brakeTime = brakeMaxTime + 1f;
                        disableBrake();
                    }
                    if (activity != Activity.Run)
                    {
                        System.Diagnostics.Trace.WriteLine("ActivityRunning:    Run");
                        motor.MotorEnabled = true;
                        activity = Activity.Run;
                        
                    }
                    idleTime = 0f;
                    if (input.IsInputRun(ControllingPlayer))
                    {
                        motor.MotorSpeed = -runSpeed;
                    }
                    else
                    {
                        motor.MotorSpeed = -walkSpeed;
                    }
                }
                else
                {
                    // With no direction held, the motor speed is zeroed; pingContacts also zeroes
                    // it on each ground hit.
                    motor.MotorSpeed = 0f;
                    if (onGround)
                    {
                        if (this.activity != Activity.Idle && this.activity != Activity.None)
                        {
                            this.activity = Activity.None;
                            System.Diagnostics.Trace.WriteLine("Activityr:    " + activity.ToString());
                        }
                    }
                }
            }
        }

        private void HandleIdle(InputState input, ExtendedPlayerIndex? ControllingPlayer)
        {
        }

        public void Update(InputState input ,GameTime gameTime,ExtendedPlayerIndex? ControllingPlayer)
        {
            // The ray pass runs first so the state handlers below see this frame's ground and wall
            // flags.
            pingContacts(world,radius+ConvertUnits.ToSimUnits(sensorLength));
            // For the first respawnMaxTime seconds after construction, input and states are
            // skipped.
            if (respawnTime < respawnMaxTime)
            {
                respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                if (!onGround && !onWall)
                {
                    sepTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                // pingContacts calls enableBrake on each grounded frame, which restarts brakeTime.
                // The brake therefore holds while grounded when frames are shorter than
                // brakeMaxTime, and is removed about 0.1 s after ground contact ends.
                if (brakeEnabled)
                {
                    brakeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    disableBrake();
                }
                // Once off the ground longer than sepMaxTime, the motor is switched off so it no
                // longer drives the character in the air.
                if (!onGround && motor.MotorEnabled && sepTime>sepMaxTime)
                {
                    System.Diagnostics.Trace.WriteLine("motor disabled: downSensor Separation");
                    motor.MotorSpeed = 0f;
                    motor.MotorEnabled = false;
                }
                
                //update reset when fallen or positioned out of bounds
                if (input.IsReset(ControllingPlayer) || Position.X<cameraBoundMin.X || Position.X>cameraBoundMax.X || Position.Y<cameraBoundMin.Y || Position.Y>cameraBoundMax.Y)
                {
                    levelReset();
                }
                // Idle, Walk and Prejump take no action here.
                switch (activity)
                {
                    case Activity.None:
                        {
                            HandleRunning(input, ControllingPlayer);
                            HandleJumping(input, gameTime, ControllingPlayer);
                            // idleTime is zeroed by any movement or jump input handled above.
                            if (idleTime > idleMaxTime)
                            {
                                this.activity = Activity.Idle;
                            }
                            break;
                        }
                    case Activity.Run:
                        {
                            // Run is left only after sepMaxTime without contact: it becomes Slide
                            // against a wall, otherwise Fall.
                            if (!onGround && sepTime > sepMaxTime)
                            {
                                if (onWall)
                                {
                                    this.activity = Activity.Slide;
                                    System.Diagnostics.Trace.WriteLine("Activityr:    " + activity.ToString());
                                }
                                else
                                {
                                    // The speed window is taken from the takeoff velocity so air
                                    // steering starts from it.
                                    calculateHorSpeedLimit();
                                    this.activity = Activity.Fall;
                                    System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                                }
                            }
                            else 
                            {
                                HandleRunning(input, ControllingPlayer);
                                HandleJumping(input, gameTime, ControllingPlayer);
                            }
                            break;
                        }
                    case Activity.Jump:
                        {
                            // The wall test comes first, so touching a wall while airborne ends
                            // the jump boost and starts sliding.
                            if (onWall && !onGround)
                            {
                                this.activity = Activity.Slide;
                                System.Diagnostics.Trace.WriteLine("Activityj:    " + activity.ToString());
                            }
                            else if (input.IsInputJump(ControllingPlayer) && JumpTime <= jumpMaxTime)
                            {
                                JumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                body.ApplyForce(jumpForce, body.Position);
                                HandleAir(input, ControllingPlayer);
                            }
                            else if (sepTime>sepMaxTime)
                            {
                                calculateHorSpeedLimit();
                                activity = Activity.Fall;
                                System.Diagnostics.Trace.WriteLine("Activityj:    " + activity.ToString());
                            }
                            else if(sepTime==0f && onGround)
                            {
                                activity = Activity.None;
                                System.Diagnostics.Trace.WriteLine("Activityj:    " + activity.ToString());
                            }
                            break;
                        }
                    case Activity.Fall:
                        {
                            
                            if (onGround)
                            {   
                                // Landing with a direction held goes straight to Run so the motor
                                // keeps driving.
                                if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
                                    activity = Activity.Run;
                                else
                                    this.activity = Activity.None;
                                System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                            }
                            else 
                            {
                                if (onWall)
                                {
                                    this.activity = Activity.Slide;
                                    System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                                }
                                else
                                {
                                    HandleAir(input, ControllingPlayer);
                                }
                            }
                            break;
                        }
                    case Activity.Slide:
                        {
                            if (onGround)
                            {
                                if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
                                    activity = Activity.Run;
                                else
                                    this.activity = Activity.None;
                                System.Diagnostics.Trace.WriteLine("Activitys:    " + activity.ToString());
                            }
                            else
                            {
                                // Losing the wall for longer than sepMaxTime turns the slide into
                                // a fall.
                                if (!onWall && sepTime > sepMaxTime)
                                {
                                    calculateHorSpeedLimit();
                                    this.activity = Activity.Fall;
                                    System.Diagnostics.Trace.WriteLine("Activitys:    " + activity.ToString());
                                }
                                else
                                {
                                    // A wall jump is tried before air steering, so both can act in
                                    // the same frame.
                                    HandleWallJumping(input, gameTime, ControllingPlayer);
                                    HandleAir(input, ControllingPlayer);
                                }
                            }
                            break;
                        }
                    case Activity.Death:
                        {
                            levelReset();
                            break;
                        }
                    case Activity.Idle:
                        {
                            break;
                        }
                    case Activity.Walk: 
                        {
                            break;
                        }
                    case Activity.Prejump:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The body position is converted to display pixels and drawn in a 32x32 destination
        /// rectangle. The origin (16,16) is the texture centre for a 32-pixel texture; the
        /// alternate texture uses an origin 2 pixels lower.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (bounceAnimation)
            {
                spriteBatch.Draw(eyeTexture2, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 32),
                    null, Color.White,
                    body.Rotation,
                    Vector2.One * 16f+ Vector2.UnitY*2f,
                    SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(eyeTexture, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 32),
                    null, Color.White,
                    body.Rotation,
                    Vector2.One * 16f,
                    SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Teleports the body to startPosition and asks the screen to reset the level.
        /// </summary>
        public void levelReset()
        {
            System.Diagnostics.Trace.WriteLine("RESET: " + startPosition.ToString());
            // The body is made a sensor while it is moved, so the jump in position produces no
            // collision response.
            body.IsSensor = true;
            body.ResetDynamics();
            Position = startPosition;
            gameScreen.resetLevel();
            leftStick=Vector2.Zero;
            // Velocity is cleared again after the screen's reset, and only then is solid collision
            // restored.
            body.LinearVelocity = Vector2.Zero;
            body.IsSensor = false;
        }
       
        /// <summary>
        /// Compares exact simulation coordinates, so any difference, however small, causes a
        /// teleport.
        /// </summary>
        public virtual void checkPosition(Vector2 positionToVerify)
        {
            if (body.Position != ConvertUnits.ToSimUnits(positionToVerify))
            {
                Position = positionToVerify;
            }
        }
        
        /// <summary>
        /// Reads and writes in display units; the setter moves the body without changing its
        /// velocity.
        /// </summary>
        public Vector2 Position
        {
            get { return ConvertUnits.ToDisplayUnits(body.Position); }
            set
            {
                body.Position = ConvertUnits.ToSimUnits(value);
            }
        }
        
        /// <summary>
        /// The window extends one speedLimit beyond the current speed in the direction of travel.
        /// vx = -4 gives (-14, 10), vx = 4 gives (-10, 14), and vx = 0 gives (-10, 10).
        /// </summary>
        public virtual void calculateHorSpeedLimit()
        {
            if (body.LinearVelocity.X < 0)
            {
                minSpeed = body.LinearVelocity.X - speedLimit.X;
                maxSpeed = speedLimit.X;
            }
            else
            {
                if (body.LinearVelocity.X > 0)
                {
                    minSpeed = -speedLimit.X;
                    maxSpeed = body.LinearVelocity.X + speedLimit.X;
                }
                else
                {
                    minSpeed = -speedLimit.X;
                    maxSpeed = speedLimit.X;
                }
            }
        }
        
        /// <summary>
        /// brakeTime is restarted on every call, even when the joint is already present.
        /// </summary>
        public virtual void enableBrake()
        {
            brakeTime = 0f;
            // The weld is added only once, and only when motion is mostly vertical: landing at
            // (2,5) adds it, but sliding at (6,1) does not.
            if (!brakeEnabled && Math.Abs(body.LinearVelocity.Y)>= Math.Abs(body.LinearVelocity.X))
            {
                System.Diagnostics.Trace.WriteLine("brakeEnabled: "+activity.ToString());
                world.AddJoint(brake);
                brakeEnabled = true;
            }
        }
        
        /// <summary>
        /// The joint is removed only after brakeTime passes brakeMaxTime, and brakeEnabled is
        /// cleared so enableBrake can add it again.
        /// </summary>
        public virtual void disableBrake()
        {
            if (brakeTime>brakeMaxTime)
            {
                System.Diagnostics.Trace.WriteLine("brakeDisabled:" + activity.ToString());
                world.RemoveJoint(brake);
                brakeEnabled = false;
            }
        }

        /// <summary>
        /// The body is switched off and parked at (-30,-30) display units.
        /// </summary>
        public void disableCharacter()
        {
            body.Enabled = false;
            Position = Vector2.One * -30f;
        }

        /// <summary>
        /// Re-enabling also runs a full level reset, so the character returns to startPosition.
        /// </summary>
        public void enableCharacter()
        {
            body.Enabled = true;
            levelReset();
        }

        /// <summary>
        /// Raw body velocity in simulation units, with no display conversion.
        /// </summary>
        public virtual Vector2 LinearVelocity
        {
            get {return body.LinearVelocity;}
            set { body.LinearVelocity = value; }
        }
        
        public bool getGroundState() { return onGround; }

        public bool getWallState() { return onWall; }

        public Activity getActivity() { return activity; }
        
        public void applyForce(Vector2 force)
        {

        }

        public void applyImpulse(Vector2 impulse)
        {

        }
        
        /// <summary>
        /// Returns true if the segment from v2_start to v2_end hits any solid fixture other than
        /// the character's own category.
        /// </summary>
        public bool castRay(World world, Vector2 v2_start, Vector2 v2_end)
        {
            Vector2 v2_hit_point = Vector2.Zero;
            Vector2 v2_normal    = Vector2.Zero;
            bool b_ray_collides  = false;
           
            world.RayCast((f, p, n, fr) =>
            {
                // Sensors and fixtures whose category is exactly Cat2, the category the
                // constructor gives this body, are skipped. A fixture with Cat2 plus other
                // categories still counts.
                if (f.IsSensor == false && f.CollisionCategories != Category.Cat2)
                {
                    b_ray_collides = true;
                    v2_hit_point   = p;
                    v2_normal      = n;
                    // Returning the fraction clips the ray so later callbacks only report closer
                    // hits; returning -1 ignores the fixture.
                    return fr;
                }
            
                return -1;
            },
            v2_start, v2_end);

            if (b_ray_collides)
                return true;
            return false;
        }
      
        /// <summary>
        /// Casts horizontal rays for walls and two downward rays for ground, each of length range
        /// in simulation units, and updates the contact flags, timers and motor.
        /// </summary>
        public virtual void pingContacts(World world, float range)
        {
            float rayFromCenterStep = .1f;
            // The wall flags start false on each call; onGround is set in both branches below.
            onWall = false;
            disableLeft = false;
            disableRight = false;

            // The right side is tested first, so when walls are on both sides only disableRight is
            // set.
            if (castRay(world, body.Position, body.Position + Vector2.UnitX * range))
            {
                onWall = true;
                disableRight = true;
                sepTime = 0f;
                JumpTime = 0f;
                // Wall contact stops the motor so it does not drive into the wall.
                motor.MotorSpeed = 0f;
            }
            else
            {
                if (castRay(world, body.Position, body.Position - Vector2.UnitX * range))
                {
                    onWall = true;
                    disableLeft = true;
                    sepTime = 0f;
                    JumpTime = 0f;
                    motor.MotorSpeed = 0f;
                }
            }
            
            // The two downward rays start 0.1 simulation units either side of the centre, and a
            // hit by either counts as ground.
            if (castRay(world, body.Position - Vector2.UnitX * rayFromCenterStep, body.Position - Vector2.UnitX * rayFromCenterStep + Vector2.UnitY * range)
                || castRay(world, body.Position + Vector2.UnitX * rayFromCenterStep, body.Position + Vector2.UnitX * rayFromCenterStep + Vector2.UnitY * range))
            {
                onGround = true;
                sepTime = 0f;
                JumpTime = 0f;
                motor.MotorSpeed = 0f;
                // On the ground the motor is enabled at zero speed, so HandleRunning only has to
                // set the speed. The brake is requested on each grounded frame.
                motor.MotorEnabled = true;
                enableBrake();
            }
            else
            {
                onGround = false;
                
            }
        }

    }
}
