/*
 * Runs a player character built from three Farseer bodies: an upright rectangle that cannot
 * rotate, a motor-driven wheel under it and a lighter circle on top of it. The bodies are joined
 * by revolute joints, and a weld joint is added and removed as a landing brake. Each frame Update
 * casts rays to set the ground and wall flags, advances timers, checks for reset or leaving the
 * bounds, and then runs a state machine over Activity that calls the running, jumping,
 * wall-jumping and air-control handlers. Collision callbacks on the three bodies start the Death
 * state, report an exit or launch from jump pads. The Death state plays a short animation and then
 * calls levelReset, which moves the bodies back to the spawn point. Jump, death, air and slide
 * totals are kept here and also added to Global.playerProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Nuclex.Input;
using FarseerPhysics.Dynamics.Contacts;
using System.Diagnostics;

namespace Afterdeath
{
    /// <summary>
    /// Extends Character and overrides SetUpPhysics to build the three-body rig. Positions and
    /// velocities on the bodies are in simulation units, while Position and the spawn and camera
    /// bounds are in display units, converted through ConvertUnits.
    /// </summary>
    public class CompositeCharacter : Character
    {
        /// <summary>
        /// Counter for the number of deaths
        /// </summary>
        private int deathCount;

        /// <summary>
        /// Counter for the number of jumps
        /// </summary>
        private int jumpCount;

        /// <summary>
        /// Set when a death has to be added to the counters.
        /// </summary>
        protected bool updateDeathCount;

        /// <summary>
        /// Game Screen for level , for scenario.
        /// </summary>
        protected GameplayScreen gameScreen;

        /// <summary>
        /// The world this character(truck) belongs to.
        /// </summary>
        protected FarseerPhysics.Dynamics.World world;

        /// <summary>
        /// Player index of the character.
        /// </summary>
        protected ExtendedPlayerIndex playerIndex;

        /// <summary>
        /// The position the character respawns at.
        /// </summary>
        protected Vector2 spawnPosition = new Vector2(50, 50);
        private HashSet<Fixture> groundCache = new HashSet<Fixture>();
        private HashSet<Fixture> wallCache = new HashSet<Fixture>();
        private HashSet<Fixture> groundSensorCache = new HashSet<Fixture>();
        private HashSet<Fixture> wallSensorCache = new HashSet<Fixture>();

        /// <summary>
        /// Upper left corner of the area the character may be in.
        /// Passing it causes the character to reset.
        /// </summary>
        protected Vector2 cameraBoundMin;

        /// <summary>
        /// Lower right corner of the area the character may be in.
        /// Passing it causes the character to reset.
        /// </summary>
        protected Vector2 cameraBoundMax;


        /// <summary>
        /// Basic mechanics of the characters movement.
        /// </summary>
        protected Vector2 jumpHoldForce = new Vector2 (0, -900);
        /// <summary>
        /// Horizontal air-speed floor: HandleAir and calculateHorSpeedLimit never let the
        /// air-control cap fall below 10 in either direction.
        /// </summary>
        protected Vector2 airSpeedLimit = new Vector2 (10,0);
        protected Vector2 airControlForce = new Vector2(1200, 0);
        /// <summary>
        /// Screen Y grows downward, so this value is subtracted to get an upward impulse; without a
        /// gamepad the jump impulse is exactly (0, -400).
        /// </summary>
        protected Vector2 jumpBaseImpulse = new Vector2(0, 400);
        /// <summary>
        /// Left-stick jump: X = stick.X * (75 - 50 * |stick.Y|) and Y = |stick.X| * 75 - stick.Y *
        /// 75 - 400. For a stick at (1, 0) this gives (75, -325); for (0, 1) it gives (0, -475).
        /// </summary>
        protected Vector2 jumpSideScale = new Vector2(75, 50);
        protected Vector2 jumpUpScale = new Vector2(75, 75);
        /// <summary>
        /// Base wall-jump impulse, applied away from the wall. Without a gamepad it is (-300, -575)
        /// on a right wall and (300, -575) otherwise.
        /// </summary>
        protected Vector2 wallJumpImpulse = new Vector2(300, 575);
        protected Vector2 wallJumpSideScale = new Vector2(150, 0);
        /// <summary>
        /// Pushing the left stick away from the wall adds the full 150 per unit of X, and pushing
        /// it toward the wall adds only half of that. On a right wall, X = -0.5 gives -375 and X =
        /// 0.5 gives -262.5. Stick Y adds up to 75 of extra upward impulse.
        /// </summary>
        protected Vector2 wallJumpUpScale = new Vector2(0, 75);

        /// <summary>
        /// Sensor range and the maximum times of the character states.
        /// </summary>
        protected const float sensorLength = 4f;
        /// <summary>
        /// How many seconds the jump button may be held while jumpHoldForce keeps pushing up.
        /// pingContacts resets the jump timer to 0 on every frame the ground or a wall ray hits,
        /// and a head bump sets it to this value.
        /// </summary>
        protected const float jumpMaxTime = 0.3f;
        /// <summary>
        /// Seconds of no movement input in the None state before the character switches to Idle.
        /// </summary>
        protected const float idleMaxTime = 1.5f;
        /// <summary>
        /// Grace period in seconds that the ground and wall rays may miss before a grounded state
        /// becomes Fall or Slide. It keeps small bumps from counting as leaving the ground.
        /// </summary>
        protected const float sepMaxTime = 0.1f;
        /// <summary>
        /// The respawn frames change at 30%, 60% and 90% of this, that is at 0.12, 0.24 and 0.36
        /// seconds.
        /// </summary>
        protected const float respawnMaxTime = 0.4f;
        /// <summary>
        /// Seconds the weld brake stays in the world after its last enableBrake call. Callers that
        /// need it gone at once set brakeTime above this before calling disableBrake.
        /// </summary>
        protected const float brakeMaxTime = 0.1f;

        /// <summary>
        /// Values written to motor.MotorSpeed. Positive turns the wheel so the character moves
        /// right, and negated values move it left; 0 with the torque cap holds the wheel still.
        /// </summary>
        protected const float walkSpeed = 12f;
        protected const float runSpeed = 30f;
        /// <summary>
        /// Seconds since the last walk or run frame change. Frames advance every frameTime (0.2 s)
        /// when walking and every 1.5 * frameTime (0.3 s) when running.
        /// </summary>
        protected float animTime;
        protected float frameTime;
        protected float deathTime;
        /// <summary>
        /// Current animation frame index: it loops 5 to 12 while walking and 13 to 16 while
        /// running, and HandleRunning sets the first frame of the loop when it enters Walk or Run.
        /// </summary>
        protected int activeTexture;
        protected Texture2D textureSheet;
        protected Dictionary<string, Rectangle> textureLookup;

        protected List<Texture2D> textures;
        /// <summary>
        /// Frame that Update picks for the current state: 0 idle, 1 to 3 in the air, 4 sliding, 5
        /// to 16 walking and running.
        /// </summary>
        protected int currentTexture;
        /// <summary>
        /// Death and respawn frame: Death shows 19 then 20, and the respawn sequence shows 20, 19
        /// and 18.
        /// </summary>
        protected int deathAnimation;
        /// <summary>
        /// Facing direction, set by HandleRunning and HandleAir from the last horizontal input and
        /// read by Draw.
        /// </summary>
        protected bool drawLeft;
        
        /// <summary>
        /// Set when the Death state records a death, and cleared when its animation ends.
        /// </summary>
        protected bool death;
        /// <summary>
        /// While true, Update only plays the respawn frames and returns early, so the character
        /// ignores input and state changes until 0.36 seconds have passed.
        /// </summary>
        protected bool undeath;
        
        //CompositeCharacter fields

        /// <summary>
        /// The physics body that connects the chasis and the wheel.
        /// </summary>
        public Body wheel;

        /// <summary>
        /// The second wheel to stop character(Truck) from being eaten by the terrain.
        /// </summary>
        private Body wheel2;

        /// <summary>
        /// Radius of the character(truck) wheels.
        /// </summary>
        protected float wheelRadius;

        /// <summary>
        /// The joint of the option to turn the motor on or off.
        /// </summary>
        private RevoluteJoint motor;

        /// <summary>
        /// The joint for the second wheel to act as a head.
        /// </summary>
        private RevoluteJoint headJoint;

        /// <summary>
        /// The break joint to lock the character to the ground when near not moving.
        /// </summary>
        private WeldJoint brake;

        /// <summary>
        /// Time spent in the current jump.
        /// </summary>
        protected float jumpTime;

        /// <summary>
        /// Upper bound on horizontal velocity for air control. calculateHorSpeedLimit sets it when
        /// leaving the ground, and HandleAir may lower it toward the current speed.
        /// </summary>
        protected float maxSpeed;

        /// <summary>
        /// Lower (leftward) counterpart of maxSpeed, a negative value kept the same way.
        /// </summary>
        protected float minSpeed;

        /// <summary>
        /// Reused from jump to jump. A component that the chosen branch does not assign keeps the
        /// value it had in the previous jump.
        /// </summary>
        protected Vector2 jumpImpulse;

        /// <summary>
        /// Timer for the idle and death states.
        /// </summary>
        protected float stateTime;

        /// <summary>
        /// Timer for the time of separation.
        /// </summary>
        protected float sepTime;

        /// <summary>
        /// Timer for character respawn time.
        /// </summary>
        protected float respawnTime;

        /// <summary>
        /// Timer for break max time.
        /// </summary>
        protected float brakeTime;

        /// <summary>
        /// Timer for time in the air.
        /// </summary>
        protected float fallTime;

        /// <summary>
        /// Timer for time in the wall.
        /// </summary>
        protected float slideTime;

        /// <summary>
        /// The height of the character body.
        /// </summary>
        protected float upperBodyHeight;

        /// <summary>
        /// The current activity the character is in.
        /// </summary>
        private Activity activity;

        /// <summary>
        /// currently not used, its the normal from the world space.
        /// aka. all directions of space.
        /// </summary>
        private Vector2 normal;

        /// <summary>
        /// currently not used, contact points.
        /// </summary>
        private FixedArray2<Vector2> contacts;

        /// <summary>
        /// For if the character(Truck) is on the ground
        /// </summary>
        private Boolean onGround;

        /// <summary>
        /// For if the character(Truck) is next to a wall
        /// </summary>
        private Boolean onWall;

        /// <summary>
        /// Basic Colision detection of the entire character(truck)
        /// </summary>
        protected Boolean onLeftWall;
        /// <summary>
        /// Wall flags stay set while airborne within the sepMaxTime grace period, so a brief ray
        /// miss does not drop the wall.
        /// </summary>
        protected Boolean onRightWall;
        /// <summary>
        /// Set by the diagonal rays from the head circle. When set, HandleAir does not push the
        /// character toward that side.
        /// </summary>
        protected Boolean disableLeftBody;
        protected Boolean disableRightBody;
        /// <summary>
        /// True exactly while the weld joint is in the world; enableBrake and disableBrake keep it
        /// in step with AddJoint and RemoveJoint.
        /// </summary>
        protected Boolean brakeEnabled;

        /// <summary>
        /// Requires width &lt;= height, because the body rectangle gets height - width and the
        /// wheels take the width. The camera bounds are widened into a reset area, and frameTime
        /// becomes 0.2 seconds per walk frame.
        /// </summary>
        public CompositeCharacter(World world, GameplayScreen gameScreen, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Vector2 position, float width, float height, float mass, Texture2D textureSheet, Dictionary<string, Rectangle> textureLookup)
            : base(world, position, width, height, mass, textureSheet)
        {
            // With width greater than height, upperBodyHeight would be negative and the wheel
            // would be wider than the body.
            if (width > height)
                throw new Exception("Error width > height: can't make character because wheel would stick out of body");
            activity = Activity.Idle;
            this.gameScreen = gameScreen;
            // Out-of-bounds area: 40 units of margin left and right, 40 below, and 160 above (40
            // plus 120). For bounds (0,0)-(800,600), the character is reset outside
            // (-40,-160)-(840,640).
            this.cameraBoundMin = cameraBoundMin - new Vector2(40, 120);
            this.cameraBoundMax = cameraBoundMax + Vector2.One * 40;
            spawnPosition = position;
            this.textureSheet = textureSheet;
            this.textureLookup = textureLookup;
            frameTime = 0.04f * 5;
        }

        /// <summary>
        /// Same setup without a GameplayScreen. gameScreen stays null, so the null-conditional
        /// calls for level completion and reset do nothing.
        /// </summary>
        public CompositeCharacter(World world, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Vector2 position, float width, float height, float mass, Texture2D textureSheet, Dictionary<string, Rectangle> textureLookup)
            : base(world, position, width, height, mass, textureSheet)
        {
            if (width > height)
                throw new Exception("Error width > height: can't make character because wheel would stick out of body");
            activity = Activity.Idle;
            this.cameraBoundMin = cameraBoundMin - new Vector2(40, 120);
            this.cameraBoundMax = cameraBoundMax + Vector2.One * 40;
            spawnPosition = position;
            this.textureSheet = textureSheet;
            this.textureLookup = textureLookup;
            frameTime = 0.04f * 5;
        }

        /// <summary>
        /// Setting up the structure of the character(truck)
        /// </summary>
        /// <param name="world"></param>
        /// <param name="position"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="mass"></param>
        protected override void SetUpPhysics(World world, Vector2 position, float width, float height, float mass)
        {
            // Kept because castRay, pingContacts and the brake calls need the world after
            // construction.
            this.world = world;
            // Example: width 32 and height 96 give a 32 x 64 rectangle. The wheel sits at its
            // bottom edge and the head circle at its top edge.
            upperBodyHeight = height - width;
            // The last argument is density. The rectangle is kept upright by FixedRotation so that
            // the wheel alone rolls.
            body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(width), ConvertUnits.ToSimUnits(upperBodyHeight), 3);
            body.UserData = "body";
            body.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
            body.Restitution = 0;
            body.Friction = 0.5f;
            body.FixedRotation = true;
            body.CollisionCategories = Category.Cat2; // Collision with self
            body.Position = ConvertUnits.ToSimUnits(position);

            // Radius is half the width plus one display unit, so the circles stick out slightly
            // past the sides of the rectangle.
            wheelRadius = ConvertUnits.ToSimUnits(width / 2 + 1);
            wheel = BodyFactory.CreateCircle(world, wheelRadius, mass);
            wheel.UserData = "wheel";
            // Bullet mode gives the wheels continuous collision detection, so fast motion is less
            // likely to pass through thin terrain.
            wheel.IsBullet = true;
            wheel.CollisionCategories = Category.Cat2; // Collision with self

            // The head circle uses a fixed density of 2, while the drive wheel uses the mass
            // argument as its density.
            wheel2 = BodyFactory.CreateCircle(world, wheelRadius, 2f);
            wheel2.UserData = "wheel2";
            wheel2.IsBullet = true;
            wheel2.CollisionCategories = Category.Cat2; // Collision with self

            // The wheel is centered on the bottom edge and the head circle on the top edge. The
            // Position setter repeats these offsets so teleports keep the joints satisfied.
            wheel.Position = body.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2);
            wheel2.Position = body.Position - ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2);
            wheel.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
            wheel2.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
            wheel.Restitution = 0;
            wheel2.Restitution = 0;
            // Very high friction gives the motor-driven wheel grip. The head circle keeps 0.5 so
            // it slides along ceilings and walls.
            wheel.Friction = 3000f;
            wheel2.Friction = 0.5f;

            wheel.AngularDamping = 5f;
            wheel2.AngularDamping = 5f;

            // Both circles spin freely on revolute joints. Only the motor joint is driven, and it
            // is the joint that walking and running change.
            motor = JointFactory.CreateRevoluteJoint(world, body, wheel, Vector2.Zero);
            headJoint = JointFactory.CreateRevoluteJoint(world, body, wheel2, Vector2.Zero);
            // The weld locks the wheel to the rectangle. Creating it once and removing it right
            // away leaves a joint object that enableBrake and disableBrake can add and remove
            // again.
            brake = JointFactory.CreateWeldJoint(world, body, wheel, (wheel.Position -body.Position) / 2, (body.Position - wheel.Position) / 2);
            world.RemoveJoint(brake); // enableBrake() will add it.

            // The motor stays enabled at speed 0, so up to 1000 of torque holds the wheel still
            // when there is no input, instead of letting it roll freely.
            motor.MotorEnabled = true;
            motor.MaxMotorTorque = 1000f; //The most the engines can give power at the moment
            motor.MotorSpeed = 0.0f;

            // The parts overlap at the joints. Ignoring collisions between them keeps the solver
            // from pushing the rig apart.
            wheel.IgnoreCollisionWith(body);
            body.IgnoreCollisionWith(wheel);
            body.IgnoreCollisionWith(wheel2);
            wheel2.IgnoreCollisionWith(body);

            // Wheel separation is hooked but only the collisions do work here; the head circle and
            // rectangle have no separation handler.
            wheel.OnCollision += new OnCollisionEventHandler(OnWheelCollision);
            wheel.OnSeparation += new OnSeparationEventHandler(OnWheelSeparation);
            wheel2.OnCollision += new OnCollisionEventHandler(OnWheel2Collision);
            body.OnCollision += new OnCollisionEventHandler(OnBodyCollision);
        }

        /// <summary>
        /// Reacts to the wheel colliding with something.
        /// </summary>
        /// <param name="fix1">The fixture of the wheel</param>
        /// <param name="fix2">The fixture of the other body.</param>
        /// <param name="contact">The contact data that can be used to find out where the two bodies touch.</param>
        /// <returns></returns>
        public virtual bool OnWheelCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            // Level bodies are recognized by string UserData tags. The null check comes first
            // because untagged bodies have no UserData.
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                // stateTime is zeroed so the Death animation starts at its first frame.
                // updateDeathCount makes the Death state count this death exactly once.
                stateTime = 0;
                disableCharacter();
                activity = Activity.Death;
                updateDeathCount = true;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("exit"))
            {
                // Reports the local jump and death counts to the level screen. It is skipped when
                // the character was built without a screen.
                gameScreen?.levelComplete(deathCount, jumpCount, "Death's"); // Death character name to be used for now.
            }
            else
            {
                // Sensor contacts return before the jump-pad and sepTime handling, so triggers
                // neither launch the character nor count as touching ground.
                if (fix2.IsSensor)
                    return true;
                // Jump pad: the character switches to Fall with fallTime reset so the Fall state
                // handles the landing.
                if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("jumppad"))
                {
                    activity = Activity.Fall;
                    fallTime = 0;
                    // Vertical velocity is cleared first on all three bodies, so the -1100 impulse
                    // gives the same launch whatever the falling speed was.
                    LinearVelocity = Vector2.UnitX * LinearVelocity.X;
                    wheel.ApplyLinearImpulse(Vector2.UnitY * -1100f);
                    ApplyImpulse(Vector2.UnitY * -1100f);
                }
                else
                {
                    // Any other solid contact restarts the airborne timer, the same way a ground
                    // ray hit does in pingContacts.
                    sepTime = 0;
                }
            }
            return true;
        }

        /// <summary>
        /// Registered on the wheel in SetUpPhysics but empty here; a subclass can override it.
        /// </summary>
        public virtual void OnWheelSeparation(Fixture fix1, Fixture fix2)
        {
            
        }

        /// <summary>
        /// The rectangle only reacts to death-tagged bodies. Its other contacts neither reset
        /// timers nor end jumps.
        /// </summary>
        public virtual bool OnBodyCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0;
                disableCharacter();
                activity = Activity.Death;
                updateDeathCount = true;
            }
            return true;
        }

        /// <summary>
        /// Reacts to the wheel colliding with something.
        /// </summary>
        /// <param name="fix1">The fixture of the wheel</param>
        /// <param name="fix2">The fixture of the other body.</param>
        /// <param name="contact">The contact data that can be used to find out where the two bodies touch.</param>
        /// <returns></returns>
        public virtual bool OnWheel2Collision(Fixture fix1, Fixture fix2, Contact contact)
        {
            // The death branch does not return, so a solid death contact on the head circle also
            // ends the jump hold below.
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                stateTime = 0;
                disableCharacter();
                activity = Activity.Death;
                updateDeathCount = true;
            }
            // Sensors do not cut the jump short.
            if (fix2.IsSensor)
                return true;
            // A head bump ends the jump hold. Since the Jump state allows hold force while
            // jumpTime <= jumpMaxTime, a value of exactly 0.3 allows at most one more frame before
            // the time passes the limit.
            jumpTime = jumpMaxTime;
            return true;
        }

        /// <summary>
        /// Called from the grounded states (None, Idle, Walk, Run). It only acts on a new press, so
        /// holding the button does not repeat the jump.
        /// </summary>
        protected virtual void HandleJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer))
            {
                activity = Activity.Jump;
                stateTime = 0;
                jumpCount++;
                Global.playerProgress.totalJumps += 1;
                // Air-control limits are fixed from the takeoff speed before the impulse is
                // applied.
                calculateHorSpeedLimit();
                // The hold timer counts this frame, so the hold force in the Jump state runs for
                // about jumpMaxTime in total.
                jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                Vector2 leftStick;
                Vector2 rightStick;
                // With a gamepad the sticks set the impulse direction. Without one the jump goes
                // straight up with (0, -400).
                if (input.IsGamepadConnected(ControllingPlayer))
                {
                    leftStick = input.getLeftStick(ControllingPlayer);
                    rightStick = input.getRightStick(ControllingPlayer);
                    // Against a wall the left stick Y is forced to 1, so the jump is the strongest
                    // upward one: stick X = 0 gives Y = -75 - 400 = -475.
                    if (onLeftWall || onRightWall)
                        leftStick = Vector2.UnitX * leftStick.X + Vector2.UnitY;
                    System.Diagnostics.Trace.WriteLine(leftStick.ToString());
                    // The right stick takes over once |X| + |Y| exceeds 0.5. It uses fixed scales
                    // with a base of 500: (0, 1) gives (0, -575), and (1, 0) gives (75, -425).
                    if (Math.Abs(rightStick.X) + Math.Abs(rightStick.Y) > 0.5f)
                    {
                        jumpImpulse.Y = Math.Abs(rightStick.X) * 75 - rightStick.Y * 75 - 500;
                        jumpImpulse.X = rightStick.X * (75 - 50 * Math.Abs(rightStick.Y));
                    }
                    else
                    {
                        jumpImpulse.Y = Math.Abs(leftStick.X) * jumpUpScale.X - leftStick.Y * jumpUpScale.Y - jumpBaseImpulse.Y;
                        jumpImpulse.X = leftStick.X * (jumpSideScale.X - jumpSideScale.Y * Math.Abs(leftStick.Y));
                    }
                }
                else
                    jumpImpulse = -jumpBaseImpulse;
                System.Diagnostics.Trace.WriteLine("Impulse1: " + jumpImpulse.ToString());
                // && binds tighter than ||, so the X part is cleared only when it points into the
                // wall being touched. This keeps the jump from pushing the character into the
                // wall.
                if (onLeftWall && jumpImpulse.X < 0 || onRightWall && jumpImpulse.X > 0)
                {
                    Trace.WriteLine("wall imposition");
                    jumpImpulse.X = 0;
                    System.Diagnostics.Trace.WriteLine("Impulse2: " + jumpImpulse.ToString());
                }
                System.Diagnostics.Trace.WriteLine("ActivityJumping:    " + activity.ToString());
                // Vertical velocity is zeroed on all three bodies and horizontal velocity is kept.
                // Jump height then does not depend on whether the character was rising or sinking.
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                // The impulse goes only to the rectangle's center, and the joints carry both
                // circles along.
                body.ApplyLinearImpulse(jumpImpulse, body.Position);
            }
        }

        /// <summary>
        /// Called only from the Slide state, so a wall was touching or had touched within the grace
        /// period. The impulse always pushes away from the wall that is flagged.
        /// </summary>
        protected virtual void HandleWallJumping(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputNewJump(ControllingPlayer))
            {
                calculateHorSpeedLimit();
                stateTime = 0;
                jumpCount++;
                Global.playerProgress.totalJumps += 1;
                activity = Activity.Jump;
                System.Diagnostics.Trace.WriteLine("ActivityWallJumping:    " + activity.ToString());
                if (input.IsGamepadConnected(ControllingPlayer))
                {
                    Vector2 leftStick = input.getLeftStick(ControllingPlayer);
                    Vector2 rightStick = input.getRightStick(ControllingPlayer);
                    System.Diagnostics.Trace.WriteLine(leftStick.ToString());
                    // The right stick wins once |X| + |Y| exceeds 0.5. On a right wall, stick
                    // (0.6, 0) gives X = -350 - 90 = -440 and Y = -600.
                    if (Math.Abs(rightStick.X) + Math.Abs(rightStick.Y) > 0.5f)
                    {
                        jumpImpulse.Y = -600f - rightStick.Y * 150;
                        if (onRightWall)
                            jumpImpulse.X = -350f - Math.Abs(rightStick.X) * 150;
                        else if (onLeftWall)
                            jumpImpulse.X = 350f + Math.Abs(rightStick.X) * 150;
                        else
                        {
                            // With neither wall flag set, the side follows the sign of stick X.
                            // When X is exactly 0, jumpImpulse.X keeps its previous value.
                            if (rightStick.X < 0)
                                jumpImpulse.X = -350 + (rightStick.X * 150);
                            if (rightStick.X > 0)
                                jumpImpulse.X = 350 + (rightStick.X * 150);
                        }
                    }
                    else
                    {
                        // Left-stick wall jump: Y = -575 - stick.Y * 75, so pushing up gives up to
                        // -650.
                        jumpImpulse.Y = -wallJumpImpulse.Y - leftStick.Y * wallJumpUpScale.Y;
                        if (onRightWall)
                        {
                            // On a right wall, a push to the left (away from the wall) adds the
                            // full scale, and anything else adds half.
                            if (leftStick.X < 0)
                                jumpImpulse.X = -wallJumpImpulse.X + leftStick.X * wallJumpSideScale.X;
                            else
                                jumpImpulse.X = -wallJumpImpulse.X + leftStick.X * wallJumpSideScale.X/2;
                        }

                        else if (onLeftWall)
                        {
                            // Mirror of the right-wall case: a push to the right, away from the
                            // left wall, adds the full scale.
                            if (leftStick.X > 0)
                                jumpImpulse.X = wallJumpImpulse.X + leftStick.X * wallJumpSideScale.X;
                            else
                                jumpImpulse.X = wallJumpImpulse.X + leftStick.X * wallJumpSideScale.X /2;
                        }

                        else
                        {
                            // With no wall flag and stick X = 0, neither branch runs, and X keeps
                            // the value from the previous jump.
                            if (leftStick.X < 0)
                                jumpImpulse.X = -wallJumpImpulse.X - Math.Abs(leftStick.X) * wallJumpSideScale.X;
                            else if (leftStick.X > 0)
                                jumpImpulse.X = wallJumpImpulse.X + Math.Abs(leftStick.X) * wallJumpSideScale.X;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("Gamepad not connected.");
                    // Without a gamepad the jump goes left off a right wall and right in every
                    // other case.
                    jumpImpulse.Y = -wallJumpImpulse.Y;
                    jumpImpulse.X = onRightWall ? -wallJumpImpulse.X : wallJumpImpulse.X;
                }
                LinearVelocity = Vector2.UnitX * body.LinearVelocity.X;
                System.Diagnostics.Trace.WriteLine("WallImpulse: " + jumpImpulse.ToString());
                body.ApplyLinearImpulse(jumpImpulse, body.Position);
                // Slide time is added to the totals here, as well as when the Slide state ends by
                // landing.
                Global.playerProgress.slideTime += slideTime;
                jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }

        /// <summary>
        /// Air control applies a force, not a velocity change. It only pushes while the current
        /// speed is inside the minSpeed/maxSpeed window.
        /// </summary>
        protected virtual void HandleAir(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            // No push toward a touched wall, or toward a side blocked near the head, so the
            // character cannot press into geometry in the air.
            if (input.IsInputRight(ControllingPlayer) && !onRightWall && !disableRightBody)
            {
                drawLeft = false;
                // While below the cap, the cap drops to the current speed when that is above 10,
                // and otherwise stays at 10. For a 20-unit takeoff the cap is 30; at 25 it becomes
                // 25, so air control cannot speed the character up past the slowest speed it has
                // had above 10.
                if (body.LinearVelocity.X < maxSpeed)
                {
                    if (body.LinearVelocity.X > airSpeedLimit.X)
                        maxSpeed = body.LinearVelocity.X;
                    else
                        maxSpeed = airSpeedLimit.X;
                    // The force is scaled by the stick: ((X / 2) + 0.5) * 1200 gives 1200 at X = 1
                    // and 600 at X = 0.
                    body.ApplyForce(((input.getLeftStick(ControllingPlayer).X / 2) + 0.5f) * airControlForce, body.Position);
                    stateTime = 0;
                }
            }
            else if (input.IsInputLeft(ControllingPlayer) && !onLeftWall && !disableLeftBody)
            {
                drawLeft = true;
                // Mirror of the rightward case with the cap negative. The force (X / 2 - 0.5) *
                // 1200 gives -1200 at X = -1.
                if (body.LinearVelocity.X > minSpeed)
                {
                    if (body.LinearVelocity.X < -airSpeedLimit.X)
                        minSpeed = body.LinearVelocity.X;
                    else
                        minSpeed = -airSpeedLimit.X;
                    body.ApplyForce(((input.getLeftStick(ControllingPlayer).X / 2) - 0.5f) * airControlForce, body.Position);
                    stateTime = 0;
                }
            }
        }

        /// <summary>
        /// Drives the wheel motor from horizontal input and switches between Walk, Run and None. It
        /// is called by every grounded state, so input takes effect from Idle too.
        /// </summary>
        protected virtual void HandleRunning(InputState input, ExtendedPlayerIndex? ControllingPlayer)
        {
            if (input.IsInputRight(ControllingPlayer))
            {
                // brakeTime is pushed past brakeMaxTime so disableBrake removes the weld now
                // instead of after its usual 0.1 seconds.
                if (brakeEnabled)
                {
                    brakeTime = brakeMaxTime + 1;
                    disableBrake();
                }
                stateTime = 0;
                // A small push away from the left wall helps the rig leave it when moving right.
                if(onLeftWall)
                    ApplyForce(Vector2.UnitX * 10f);
                // Entering Run or Walk sets the motor and the first animation frame. Once already
                // in the state, only the motor speed and facing are set again.
                if (input.IsInputRun(ControllingPlayer))
                {
                    if (activity != Activity.Run)
                    {
                        System.Diagnostics.Trace.WriteLine("ActivityRunning:    Run");
                        motor.MotorEnabled = true;
                        activeTexture = 13;
                        activity = Activity.Run;
                    }
                    drawLeft = false;
                    motor.MotorSpeed = runSpeed;
                }
                else
                {
                    if (activity != Activity.Walk)
                    {
                        System.Diagnostics.Trace.WriteLine("ActivityRunning:    Walk");
                        motor.MotorEnabled = true;
                        activeTexture = 5;
                        activity = Activity.Walk;
                    }
                    drawLeft = false;
                    motor.MotorSpeed = walkSpeed;
                }
            }
            else if (input.IsInputLeft(ControllingPlayer))
            {
                if (brakeEnabled)
                {
                    brakeTime = brakeMaxTime + 1;
                    disableBrake();
                }
                stateTime = 0;
                if (onRightWall)
                     ApplyForce(-Vector2.UnitX * 10f);
                if (input.IsInputRun(ControllingPlayer))
                {
                    if (activity != Activity.Run)
                    {
                        System.Diagnostics.Trace.WriteLine("ActivityRunning:    Run");
                        motor.MotorEnabled = true;
                        activeTexture = 13;
                        activity = Activity.Run;
                    }
                    drawLeft = true;
                    motor.MotorSpeed = -runSpeed;
                }
                else
                {
                    if (activity != Activity.Walk)
                    {
                        System.Diagnostics.Trace.WriteLine("ActivityRunning:    Walk");
                        motor.MotorEnabled = true;
                        activeTexture = 5;
                        activity = Activity.Walk;
                    }
                    drawLeft = true;
                    motor.MotorSpeed = -walkSpeed;
                }
            }
            else
            {
                // With no input the motor holds the wheel at speed 0. Moving states drop back to
                // None so the idle timer starts.
                motor.MotorSpeed = 0;
                // Only grounded characters leave Walk or Run here, so a state reached while
                // airborne is not overwritten.
                if (onGround && activity != Activity.Idle && activity != Activity.None)
                {
                    activity = Activity.None;
                    System.Diagnostics.Trace.WriteLine("Activityr:    " + activity.ToString());
                }
            }
        }

        /// <summary>
        /// Called every frame from the game screen update function.
        /// 
        /// </summary>
        /// <param name="input"></param>
        /// <param name="gameTime"></param>
        /// <param name="ControllingPlayer"></param>
        public override void Update(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            // Ray length is the wheel radius plus 4 display units. The ground and wall flags are
            // therefore fresh before any state logic reads them this frame.
            pingContacts(world, wheelRadius + ConvertUnits.ToSimUnits(sensorLength));

            // Used for the undeath and respawn animation.
            if (undeath)
            {
                // Respawn frames: 20 until 0.12 seconds, 19 until 0.24 and 18 until 0.36. Each
                // early return skips the timers, bounds check and state machine for that frame.
                if (respawnTime < respawnMaxTime * 0.3)
                {
                    deathAnimation = 20;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else if (respawnTime < respawnMaxTime * 0.6)
                {
                    deathAnimation = 19;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else if (respawnTime < respawnMaxTime * 0.9)
                {
                    deathAnimation = 18;
                    respawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    return;
                }
                else
                    undeath = false;
            }
            
            // The airborne timer grows only when neither ground nor wall rays hit. A ground hit in
            // pingContacts or a wheel contact sets it back to 0.
            if (!onGround && !onWall)
            {
                sepTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            // Called every frame while braking, but the weld is only removed once brakeTime passes
            // 0.1 seconds, since the last enableBrake call set it to 0.
            if (brakeEnabled)
            {
                brakeTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                disableBrake();
                
            }
            // In the air, once a wall is touched or the grace period ends, the wheel is left free
            // so it does not spin against walls. pingContacts turns the motor back on when ground
            // is hit.
            if (!OnGround)
            {
                if (OnWall || SepTime > sepMaxTime)
                {
                    if (MotorEnabled)
                    {
                        System.Diagnostics.Trace.WriteLine("motor disabled: downSensor Separation");
                        motor.MotorSpeed = 0;
                        motor.MotorEnabled = false;
                    }
                }
            }
            // Reset input, or leaving the widened camera area, goes to Death. This path does not
            // disable the bodies.
            if (input.IsReset(ControllingPlayer) || Position.X < cameraBoundMin.X || Position.X > cameraBoundMax.X || Position.Y < cameraBoundMin.Y || Position.Y > cameraBoundMax.Y)
            {
                // 0.5 is past the last animation step at 0.36, so the Death state counts the death
                // and calls levelReset on the same frame with no animation.
                stateTime = 0.5f;
                activity = Activity.Death;
                updateDeathCount = true;
            }

            // Every branch of the state machine first checks for leaving the ground or touching a
            // wall, and only then handles input. A state change found this frame therefore ends
            // that frame's handling with break.
            switch (activity)
            {
                // Standing without input: after the grace period in the air the character goes to
                // Slide if a wall ray hits, or to Fall otherwise.
                case Activity.None:
                    if (!onGround && sepTime > sepMaxTime)
                    {
                        if (onWall)
                        {
                            activity = Activity.Slide;
                            slideTime = 0;
                            System.Diagnostics.Trace.WriteLine("Activityr:    " + activity.ToString());
                            break;
                        }
                        // The air-speed window is set from the current velocity before Fall starts
                        // using it.
                        calculateHorSpeedLimit();
                        activity = Activity.Fall;
                        fallTime = 0;
                        System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                        break;
                    }
                    // stateTime counts time since the last movement input; HandleRunning and
                    // HandleAir reset it to 0.
                    stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    currentTexture = 5;
                    HandleRunning(input, ControllingPlayer);
                    HandleJumping(input, gameTime, ControllingPlayer);

                    // After 1.5 seconds with no input the character becomes Idle. Idle keeps no
                    // timer and leaves only through movement or jump input.
                    if (stateTime > idleMaxTime)
                    {
                        activity = Activity.Idle;
                    }
                    break;

                case Activity.Idle:
                    // Idle uses frame 0, while None uses frame 5.
                    currentTexture = 0;
                    HandleRunning(input, ControllingPlayer);
                    HandleJumping(input, gameTime, ControllingPlayer);
                    break;

                case Activity.Walk:
                    if (!onGround && sepTime > sepMaxTime)
                    {
                        if (onWall)
                        {
                            activity = Activity.Slide;
                            slideTime = 0;
                            System.Diagnostics.Trace.WriteLine("Activityr:    " + activity.ToString());
                            break;
                        }
                        calculateHorSpeedLimit();
                        activity = Activity.Fall;
                        fallTime = 0;
                        System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                        break;
                    }
                    // Pressed against a wall the walk frames stop and frame 5 is shown.
                    if(onWall){
                        currentTexture = 5;
                    }else{
                        // Walk frames 5 to 12 change every 0.2 seconds, so one loop of 8 frames
                        // takes 1.6 seconds.
                        animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (animTime > frameTime)
                        {
                            animTime = 0;
                            activeTexture++;
                            if (activeTexture > 12)
                                activeTexture = 5;
                            currentTexture = activeTexture;
                        }
                    }
                    HandleRunning(input, ControllingPlayer);
                    HandleJumping(input, gameTime, ControllingPlayer);
                    break;

                case Activity.Run:
                    if (!onGround && sepTime > sepMaxTime)
                    {
                        if (onWall)
                        {
                            activity = Activity.Slide;
                            slideTime = 0;
                            System.Diagnostics.Trace.WriteLine("Activityr:    " + activity.ToString());
                            break;
                        }
                        calculateHorSpeedLimit();
                        activity = Activity.Fall;
                        fallTime = 0;
                        System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                        break;
                    }
                    if (onWall)
                    {
                        currentTexture = 5;
                    }
                    else
                    {
                        animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // Run frames 13 to 16 change every 0.3 seconds.
                        if (animTime > frameTime * 1.5f)
                        {
                            animTime = 0;
                            activeTexture++;
                            if (activeTexture > 16)
                                activeTexture = 13;
                            currentTexture = activeTexture;
                        }
                    }
                    HandleRunning(input, ControllingPlayer);
                    HandleJumping(input, gameTime, ControllingPlayer);
                    break;

                case Activity.Jump:
                    // Touching a wall while airborne turns the jump into a wall slide at once,
                    // without waiting for the grace period.
                    if (onWall && !onGround)
                    {
                        activity = Activity.Slide;
                        slideTime = 0;
                        System.Diagnostics.Trace.WriteLine("Activityj:    " + activity.ToString());
                        break;
                    }
                    // Holding jump keeps adding the 900-unit upward force until jumpTime passes
                    // 0.3 seconds. A head bump, or a wall or ground ray hit resetting the timer,
                    // changes how long this lasts.
                    if (input.IsInputJump(ControllingPlayer) && jumpTime <= jumpMaxTime)
                    {
                        jumpTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        currentTexture = 1;

                        body.ApplyForce(jumpHoldForce, body.Position);
                        HandleAir(input, gameTime, ControllingPlayer);
                    }
                    else
                    {
                        // After release, the character falls once the grace period has passed
                        // without ground.
                        if (sepTime > sepMaxTime)
                        {
                            calculateHorSpeedLimit();
                            activity = Activity.Fall;
                            fallTime = 0;
                            System.Diagnostics.Trace.WriteLine("Activityj:    " + activity.ToString());
                            break;
                        }
                        // sepTime is exactly 0 only when pingContacts or a wheel contact reset it
                        // this frame, so this means a confirmed landing.
                        if (sepTime == 0 && onGround)
                        {
                            activity = Activity.None;
                            System.Diagnostics.Trace.WriteLine("Activityj:    " + activity.ToString());
                        }
                    }
                    break;

                case Activity.Fall:
                    if (onGround)
                    {
                        // Landing while holding a direction goes straight to Run or Walk, without
                        // passing through None.
                        if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
                        {
                            if (input.IsInputRun(ControllingPlayer))
                            {
                                CharActivity = Activity.Run;
                            }
                            else
                            {
                                CharActivity = Activity.Walk;
                            }
                        }
                        else
                            activity = Activity.None;
                        // Air time is only added on landing. A fall that ends in Slide or a reset
                        // adds nothing.
                        Global.playerProgress.airTime += fallTime;
                        System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                        break;
                    }
                    if (onWall)
                    {
                        activity = Activity.Slide;
                        slideTime = 0;
                        System.Diagnostics.Trace.WriteLine("Activityf:    " + activity.ToString());
                        break;
                    }
                    // Frame by vertical velocity: rising (negative Y) shows 1, falling slower than
                    // 15 shows 2, and faster falls show 3.
                    fallTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (LinearVelocity.Y < 0)
                        currentTexture = 1;
                    else if (LinearVelocity.Y < 15)
                        currentTexture = 2;
                    else
                        currentTexture = 3;
                    HandleAir(input, gameTime, ControllingPlayer);
                    break;

                case Activity.Slide:
                    if (onGround)
                    {
                        // Landing from a slide with any direction held goes to Run, whether or not
                        // the run input is held.
                        if (input.IsInputLeft(ControllingPlayer) || input.IsInputRight(ControllingPlayer))
                            activity = Activity.Run;
                        else
                            activity = Activity.None;
                        Global.playerProgress.slideTime += slideTime;
                        System.Diagnostics.Trace.WriteLine("Activitys:    " + activity.ToString());
                        break;
                    }
                    // Leaves the wall only after the grace period, so small gaps along a wall keep
                    // the slide going.
                    if (!onWall && sepTime > sepMaxTime)
                    {
                        calculateHorSpeedLimit();
                        activity = Activity.Fall;
                        fallTime = 0;
                        System.Diagnostics.Trace.WriteLine("Activitys:    " + activity.ToString());
                        break;
                    }
                    slideTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    currentTexture = 4;
                    // A wall jump and air control can both act in the same frame. The wall jump
                    // switches the state to Jump for the next frame.
                    HandleWallJumping(input, gameTime, ControllingPlayer);
                    HandleAir(input, gameTime, ControllingPlayer);
                    break;
                
                case Activity.Death:
                    // Counting is guarded by updateDeathCount, so it runs once per death however
                    // many frames the animation takes. The jump count starts again from 0 after
                    // each death.
                    if (updateDeathCount)
                    {
                        deathCount++;
                        Global.playerProgress.totalDeaths += 1;
                        jumpCount = 0;
                        updateDeathCount = false;
                        death = true;
                        respawnTime = 0;
                    }

                    // Frame 19 is shown until 0.24 seconds and 20 until 0.36. After that the
                    // respawn sequence starts and the character is reset.
                    if (stateTime < 0.12)
                    {
                        deathAnimation = 19;
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    else if (stateTime < 0.24)
                    {
                        deathAnimation = 19;
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds; ;
                    }
                    else if (stateTime < 0.36)
                    {
                        deathAnimation = 20;
                        stateTime += (float)gameTime.ElapsedGameTime.TotalSeconds; ;
                    }
                    else
                    {
                        // The undeath flag makes the next Update frames play the respawn frames at
                        // the spawn point before control returns.
                        undeath = true;
                        death = false;
                        levelReset();
                    }
                    break;
            }
        }

        /// <summary>
        /// Stretches the whole texture sheet (no source rectangle) over a 32 x 96 display rectangle
        /// at the rectangle body's position, rotated by the body and placed around the inherited
        /// origin.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Facing left uses the sheet as stored, and facing right flips it. A character against
            // a left wall faces left whatever drawLeft says.
            if (drawLeft || (onLeftWall && onWall))
                //Draw character facing left.
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 96), null, Color.White, body.Rotation, origin, SpriteEffects.None, 0f);
            else if (!drawLeft || (onRightWall && onWall))
                //Draw character facing right.
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), 32, 96), null, Color.White, body.Rotation, origin, SpriteEffects.FlipHorizontally, 0f);
        }

        /// <summary>
        /// Resets the character to the initial position with no activity.
        /// </summary>
        public virtual void levelReset()
        {
            // Puts the rig back at the spawn point with no motion, and clears the contact flags so
            // pingContacts recomputes them. Jump and death counts are kept.
            System.Diagnostics.Trace.WriteLine("RESET: " + spawnPosition.ToString());
            // The Position setter moves all three bodies, keeping the joint offsets.
            Position = spawnPosition;
            enableCharacter();
            LinearVelocity = Vector2.Zero;
            wheel.AngularVelocity = 0;
            wheel2.AngularVelocity = 0;
            motor.MotorSpeed = 0;
            activity = Activity.Idle;
            // Contact flags are cleared so stale wall or ground state from the death spot is not
            // carried over.
            onGround = false;
            onWall = false;
            onLeftWall = false;
            onRightWall = false;
            disableLeftBody = false;
            disableRightBody = false;
            currentTexture = 0;
            // Forces the weld out, so the character is not locked at spawn.
            if (brakeEnabled)
            {
                brakeTime = brakeMaxTime + 1;
                disableBrake();
            }
            // Lets the level screen reset its own state as well; skipped when there is no screen.
            gameScreen?.resetLevel();
        }

        public virtual void levelComplete(string charName)
        {
            // Reports the local counters with the given character name; skipped when there is no
            // screen.
            gameScreen?.levelComplete(deathCount, jumpCount, charName);
        }

        public virtual void resetCounters()
        {
            // Only the local counters are cleared; the totals in Global.playerProgress keep their
            // values.
            deathCount = 0;
            jumpCount = 0;
        }

        public void calculateHorSpeedLimit()
        {
            // The window allows the takeoff speed plus 10 in the direction of motion and 10 the
            // other way. Velocity -5 gives min -15 and max 10; velocity 20 gives min -10 and max
            // 30; velocity 0 gives -10 to 10.
            if (body.LinearVelocity.X < 0)
            {
                minSpeed = body.LinearVelocity.X - airSpeedLimit.X;
                maxSpeed = airSpeedLimit.X;
            }
            else if (body.LinearVelocity.X > 0)
            {
                minSpeed = -airSpeedLimit.X;
                maxSpeed = body.LinearVelocity.X + airSpeedLimit.X;
            }
            else
            {
                minSpeed = -airSpeedLimit.X;
                maxSpeed = airSpeedLimit.X;
            }
        }

        /// <summary>
        /// Called from pingContacts on each ground hit while in Fall. Each call restarts the
        /// 0.1-second hold timer, even when the brake is already in.
        /// </summary>
        public void enableBrake()
        {
            brakeTime = 0;
            // The weld is only added for mostly vertical landings. Velocity (3, 8) brakes, but
            // (12, 4) does not, so running landings keep their speed.
            if (!brakeEnabled && Math.Abs(body.LinearVelocity.Y) >= Math.Abs(body.LinearVelocity.X))
            {
                System.Diagnostics.Trace.WriteLine("brakeEnabled: " + activity.ToString());
                world.AddJoint(brake);
                brakeEnabled = true;
            }
        }

        public void disableBrake()
        {
            // Removal waits until brakeTime passes brakeMaxTime. Repeated calls before then do
            // nothing.
            if (brakeTime > brakeMaxTime)
            {
                System.Diagnostics.Trace.WriteLine("brakeDisabled:" + activity.ToString());
                world.RemoveJoint(brake);
                brakeEnabled = false;
            }
        }

        /// <summary>
        /// Reads and writes the rectangle's center in display units.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return ConvertUnits.ToDisplayUnits(body.Position);
            }
            // Setting the rectangle alone would leave the circles behind and the joints would pull
            // them back. Both circles are moved to their offsets instead.
            set
            {
                body.Position = ConvertUnits.ToSimUnits(value);
                wheel.Position = body.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2);
                wheel2.Position = body.Position - ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2);
            }
        }

        public virtual Vector2 LinearVelocity
        {
            get
            {
                return body.LinearVelocity;
            }
            // Writes the same velocity to all three bodies so the rig moves as one piece. The
            // getter reads only the rectangle.
            set
            {
                body.LinearVelocity = value;
                wheel.LinearVelocity = value;
                wheel2.LinearVelocity = value;
            }
        }

        public int JumpCount
        {
            get
            {
                return jumpCount;
            }
            set
            {
                jumpCount = value;
            }
        }
        public int DeathCount
        {
            get
            {
                return deathCount;
            }
            set
            {
                deathCount = value;
            }
        }

        /// <summary>
        /// Set by pingContacts from the downward rays each frame, so an outside write lasts only
        /// until the next Update.
        /// </summary>
        public bool OnGround
        {
            get
            {
                return onGround;
            }
            set
            {
                onGround = value;
            }
        }

        public bool OnWall
        {
            get
            {
                return onWall;
            }
            set
            {
                onWall = value;
            }
        }

        public float JumpTime
        {
            get
            {
                return jumpTime;
            }
            set
            {
                jumpTime = value;
            }
        }

        /// <summary>
        /// Seconds airborne with no ground or wall ray hit; compared against sepMaxTime throughout
        /// Update.
        /// </summary>
        public float SepTime
        {
            get
            {
                return sepTime;
            }
            set
            {
                sepTime = value;
            }
        }

        public float BrakeTime
        {
            get
            {
                return brakeTime;
            }
            set
            {
                brakeTime = value;
            }
        }

        /// <summary>
        /// Reads and writes the same field as activity, with no side effects. The Fall state uses
        /// it to switch to Run or Walk.
        /// </summary>
        public Activity CharActivity
        {
            get
            {
                return activity;
            }
            set
            {
                activity = value;
            }
        }

        /// <summary>
        /// Turns off the inherited Enabled state and both circle bodies. The collision callbacks
        /// call this on death, and levelReset turns everything back on through enableCharacter.
        /// </summary>
        public virtual void disableCharacter()
        {
            this.Enabled = false;
            wheel.Enabled = false;
            wheel2.Enabled = false;
        }
        public virtual void enableCharacter()
        {
            this.Enabled = true;
            wheel.Enabled = true;
            wheel2.Enabled = true;
        }

        /// <summary>
        /// Changes only the speed, not whether the motor is enabled.
        /// </summary>
        public void setMotorSpeed(float speed)
        {
            motor.MotorSpeed = speed;
        }

        /// <summary>
        /// Update turns the motor off in the air after a wall or the grace period, and pingContacts
        /// sets it back on at each ground hit.
        /// </summary>
        public bool MotorEnabled
        {
            get
            {
                return motor.MotorEnabled;
            }
            set
            {
                motor.MotorEnabled = value;
            }
        }

        /// <summary>
        /// Checks if the cast ray from v2_start or v2_end has hit something. 
        /// Uses colide category to decide. Uses callbacks.
        /// </summary>
        /// <param name="world"></param>
        /// <param name="v2_start"></param>
        /// <param name="v2_end"></param>
        /// <returns></returns>
        public Boolean castRay(World world, Vector2 v2_start, Vector2 v2_end)
        {
            // The hit point and normal are captured by the callback, but only the boolean is
            // returned.
            Vector2 v2_hit_point = Vector2.Zero;
            Vector2 v2_normal = Vector2.Zero;
            Boolean b_ray_collides = false;
            // The callback runs for each fixture the segment crosses, in no fixed order.
            // Coordinates are in simulation units.
            world.RayCast((f, p, n, fr) => 
                {
                    // Sensors are skipped, and so are fixtures whose category is exactly Cat2, the
                    // value given to all three character parts, so the rays do not hit the
                    // character itself.
                    if (!f.IsSensor && f.CollisionCategories != Category.Cat2)
                    {
                        b_ray_collides = true;
                        v2_hit_point = p;
                        v2_normal = n;
                        // Returning the hit fraction shortens the ray to this point, so only
                        // closer fixtures are reported after it.
                        return fr;
                    }
                    // Returning -1 tells the ray cast to ignore this fixture and continue.
                    return -1f;
                }, v2_start, v2_end);
            if (b_ray_collides == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the value of the OnWall, onLeftWall, onRightWall, onGround,  disableRightBody, disableLeftBody fields
        /// depending on how the castRay function returns.
        /// </summary>
        /// <param name="world"></param>
        /// <param name="range"></param>
        public virtual void pingContacts(World world, float range)
        {
            // The two downward rays start 0.1 simulation units to the left and right of the wheel
            // center, so a ledge under either side still counts as ground.
            float raySpread = 0.1f;
            // OnWall is cleared on every call and only the side rays set it again. The side flags
            // themselves can stay set, as below.
            OnWall = false;
            // The right-wall ray runs horizontally from the wheel center. A miss clears
            // onRightWall only when the character is on the ground or the airborne grace period
            // has ended; otherwise the flag stays set.
            if (castRay(world, wheel.Position, wheel.Position + (Vector2.UnitX * range)))
            {
                OnWall = true;
                onRightWall = true;
                JumpTime = 0;
                setMotorSpeed(0);
            }
            else if (!onGround && sepTime <= sepMaxTime)
            { }
            else
                onRightWall = false;

            // The diagonal from the head circle's right edge to a point past and below the wheel
            // detects geometry in front of the upper body. A hit blocks rightward air control.
            if (castRay(world, wheel2.Position + Vector2.UnitX * ConvertUnits.ToSimUnits(width / 2), wheel.Position + (Vector2.UnitX * range) + Vector2.UnitY * ConvertUnits.ToSimUnits(width / 2)))
            {
                disableRightBody = true;
            }
            else
                disableRightBody = false;
            // Mirror of the right-wall ray. A hit also stops the motor and clears the jump timer,
            // and a miss keeps the flag during the airborne grace period.
            if (castRay(world, wheel.Position, wheel.Position - (Vector2.UnitX * range)))
            {
                OnWall = true;
                onLeftWall = true;
                JumpTime = 0;
                setMotorSpeed(0);
            }
            else if (!onGround && sepTime <= sepMaxTime)
            { }
            else
                onLeftWall = false;
            
            // Left-side mirror of the head diagonal; a hit blocks leftward air control.
            if (castRay(world, wheel2.Position - Vector2.UnitX * ConvertUnits.ToSimUnits(width / 2), wheel.Position - (Vector2.UnitX * range) + Vector2.UnitY * ConvertUnits.ToSimUnits(width / 2)))
            {
                disableLeftBody                    = true;
            }
            else
                disableLeftBody = false;
            // Either downward ray hitting within radius plus 4 display units counts as ground. The
            // check runs after the wall rays, so the timers and motor end in their grounded
            // values.
            if (castRay(world, wheel.Position - Vector2.UnitX * raySpread, wheel.Position - Vector2.UnitX * raySpread + (Vector2.UnitY * range)) || castRay(world, wheel.Position + Vector2.UnitX * raySpread, wheel.Position + Vector2.UnitX * raySpread + (Vector2.UnitY * range)))
            {
                OnGround = true;
                sepTime = 0;
                JumpTime = 0;
                // Re-enables the motor that Update turns off in the air, so input drives the wheel
                // again as soon as ground is found.
                MotorEnabled = true;
                // The brake only goes in when landing from Fall; enableBrake then decides by the
                // landing velocity.
                if (activity == Activity.Fall)
                    enableBrake();
            }
            else
                onGround = false;
        }

        /// <summary>
        /// Tags all three bodies as "death" or restores their usual tags. While tagged, another
        /// CompositeCharacter whose bodies touch them runs its death branch, because the collision
        /// callbacks compare the other body's UserData with "death".
        /// </summary>
        public void Deathable(Boolean value)
        {
            if (value)
            {
                wheel.UserData = "death";
                wheel2.UserData = "death";
                body.UserData = "death";
            }
            else
            {
                wheel.UserData = "wheel";
                wheel2.UserData = "wheel2";
                body.UserData = "body";
            }
        }
    }
}
