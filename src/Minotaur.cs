/*
 * Runs an enemy built from a box body and two wheels that looks left and right along its center
 * line with rays, chases whatever it spots, and kills itself on contact with dangerous bodies.
 * Each Update first calls pingContacts, which sets direction, activity and lastSpotted through
 * castRay, and then the activity switch drives the wheel motor, body tilt, animation frame and
 * facing from those values. The Position and LinearVelocity setters always move or set all three
 * bodies together, and the Krypton shadow hulls are repositioned to follow them in display units.
 * disableCharacter parks and hides the enemy, and enableCharacter undoes that through levelReset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;
using Krypton;
using Krypton.Lights;

namespace Afterdeath
{
    /// <summary>
    /// The base constructor must have created body, wheel and wheel2 before this constructor body
    /// runs, because it reads their positions for the shadow hulls.
    /// </summary>
    public class Minotaur : CompositeCharacter
    {
        const float runSpeed = 50f;
        /// <summary>
        /// Ray reach in display pixels, added to the wheel radius in sim units when Update pings.
        /// </summary>
        int sensorLength = 600;
        /// <summary>
        /// Given in display pixels here, but converted once to sim units in the constructor;
        /// castRay compares it with sim positions.
        /// </summary>
        float haltDistance = 85;

        Body wheel, wheel2;
        float radius;
        RevoluteJoint motor, headJoint;
        WeldJoint brake;
        /// <summary>
        /// Display-space distance from the body center down to the spawn point, which is the point
        /// that Position reports and accepts.
        /// </summary>
        float centerOffset;

        Vector2 startPosition = new Vector2(50, 50);

        /// <summary>
        /// Set to Fall by a jump pad, but the switch in Update has no Fall case, and the next
        /// pingContacts replaces it with None or Run.
        /// </summary>
        Activity activity;
        float idleTime;
        float idleMaxTime = 0.6f;
        float animInterval = 0.15f;
        bool disableLeft, disableRight;
        /// <summary>
        /// Side of the last ray hit: 1 for +X, -1 for -X, 0 for none.
        /// </summary>
        int direction;
        /// <summary>
        /// Target in sim units that the None state walks toward; castRay moves it to each sighting
        /// or back from a nearby obstacle.
        /// </summary>
        Vector2 lastSpotted;
        SpriteEffects effects;
        float drawX;

        /// <summary>
        /// Frames in the order front, side1, side2, so currentTexture 0 is the standing frame and 1
        /// and 2 are the run cycle.
        /// </summary>
        List<Rectangle> sourceTextureList = new List<Rectangle>();
        Rectangle sourceTexture;

        KryptonEngine krypton;

        ShadowHull bodyShadow, wheelShadow, wheel2Shadow;

        /// <summary>
        /// Widens the camera bounds by 40 pixels on each side and by an extra 80 above the minimum,
        /// then places one shadow hull per physics body and loads the three animation frames.
        /// </summary>
        public Minotaur(World world, Vector2 position, Texture2D textureSheet,
            Dictionary<string, Rectangle> textureLookup,
            Vector2 cameraBoundMin, Vector2 cameraBoundMax, KryptonEngine krypton)
            : base(world, cameraBoundMin, cameraBoundMax, position, 30f, 88, 34f, textureSheet, textureLookup)
        {
            activity = Activity.Idle;

            this.cameraBoundMin = cameraBoundMin - new Vector2(40, 120);
            this.cameraBoundMax = cameraBoundMax + Vector2.One*40;

            this.startPosition = position;
            this.textureSheet = textureSheet;
            this.textureLookup = textureLookup;
            currentTexture = 0;

            this.krypton = krypton;

            // From here on haltDistance is in sim units.
            haltDistance = ConvertUnits.ToSimUnits(haltDistance);

            bodyShadow = ShadowHull.CreateRectangle(Vector2.UnitX*24 + Vector2.UnitY*56);
            bodyShadow.Position.X = ConvertUnits.ToDisplayUnits(body.Position.X);
            bodyShadow.Position.Y = ConvertUnits.ToDisplayUnits(body.Position.Y) + 5;

            wheelShadow = ShadowHull.CreateCircle(15, 9);
            wheelShadow.Position.X = ConvertUnits.ToDisplayUnits(wheel.Position.X);
            wheelShadow.Position.Y = ConvertUnits.ToDisplayUnits(wheel.Position.Y);

            wheel2Shadow = ShadowHull.CreateCircle(12, 9);
            wheel2Shadow.Position.X = ConvertUnits.ToDisplayUnits(wheel2.Position.X);
            wheel2Shadow.Position.Y = ConvertUnits.ToDisplayUnits(wheel2.Position.Y);

            this.krypton.Hulls.Add(bodyShadow);
            this.krypton.Hulls.Add(wheelShadow);
            this.krypton.Hulls.Add(wheel2Shadow);

            // A missing key leaves sourceTexture as a default Rectangle, which is still added so
            // the indices stay fixed.
            textureLookup.TryGetValue("minotaur_front", out sourceTexture);
            sourceTextureList.Add(sourceTexture);

            textureLookup.TryGetValue("minotaur_side1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);

            textureLookup.TryGetValue("minotaur_side2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
        }

        protected override void SetUpPhysics(World world, Vector2 position, float width, float height, float mass)
        {
            this.world = world;

            // Part of the height taken by the box; for a width of 30 and a height of 88 the box is
            // 58 tall and the wheels sit 29 above and below its center.
            upperBodyHeight = (height - width);

            // Player Body setup
            body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(width), ConvertUnits.ToSimUnits(upperBodyHeight), 3f);
            body.BodyType = BodyType.Dynamic;
            body.Restitution = 0f;
            body.Friction = 0.5f;
            body.FixedRotation = true;
            body.CollisionCategories = Category.Cat1;
            body.UserData = "death";

            // Set the object to its starting position
            body.Position = ConvertUnits.ToSimUnits(position-Vector2.UnitY*(5+height/2));
            centerOffset = position.Y - ConvertUnits.ToDisplayUnits(body.Position.Y);

            // One pixel more than half the width, so the wheels stick out slightly past the sides
            // of the box.
            radius = ConvertUnits.ToSimUnits(width / 2 + 1);

            wheel = BodyFactory.CreateCircle(world, radius, mass);
            wheel.CollisionCategories = Category.Cat1;
            wheel.UserData = "death";

            wheel2 = BodyFactory.CreateCircle(world, radius, 2);
            wheel2.CollisionCategories = Category.Cat1;
            wheel2.UserData = "death";

            // Display Y grows downward, so wheel is the lower, driven wheel and wheel2 the upper
            // one.
            wheel.Position = body.Position + ConvertUnits.ToSimUnits(Vector2.UnitY*upperBodyHeight/2);
            lastSpotted = wheel.Position;
            wheel2.Position = body.Position - ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2);

            wheel.BodyType = BodyType.Dynamic;
            wheel2.BodyType = BodyType.Dynamic;

            wheel.Restitution = 0.2f;
            wheel2.Restitution = 0.2f;

            // The driven wheel gets maximal grip so motor torque turns into motion rather than
            // spin.
            wheel.Friction = float.MaxValue;
            wheel2.Friction = 0.5f;

            wheel.AngularDamping = 5;
            wheel2.AngularDamping = 5;

            motor = JointFactory.CreateRevoluteJoint(world, body, wheel, Vector2.Zero);
            headJoint = JointFactory.CreateRevoluteJoint(world, body, wheel2, Vector2.Zero);

            brake = JointFactory.CreateWeldJoint(world, body, wheel, (wheel.Position - body.Position) / 2, (body.Position - wheel.Position) / 2);
            world.RemoveJoint(brake);
            motor.MotorEnabled = true; ;
            motor.MaxMotorTorque = 1000;
            motor.MotorSpeed = 0;

            // A shared negative group keeps the three parts from colliding with each other, as do
            // the IgnoreCollisionWith calls below.
            wheel.CollisionGroup = -3;
            wheel2.CollisionGroup = -3;
            body.CollisionGroup = -3;

            wheel.IgnoreCollisionWith(body);

            body.IgnoreCollisionWith(wheel);
            body.IgnoreCollisionWith(wheel2);
            wheel2.IgnoreCollisionWith(body);

            // Attaches event methods for all wheels and the body
            wheel.OnCollision += new OnCollisionEventHandler(OnWheelCollision);
            wheel.OnSeparation += new OnSeparationEventHandler(OnWheelSeparation);

            wheel2.OnCollision += new OnCollisionEventHandler(OnWheel2Collision);
            body.OnCollision += new OnCollisionEventHandler(OnBodyCollision);

        }

        public override bool OnWheelCollision(Fixture fix1, Fixture fix2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // Any other body marked "death" disables the enemy unless its fixture is in Cat3; the
            // enemy's own parts are kept out by the collision group.
            if (fix2.Body.UserData != null &&
                fix2.Body.UserData.Equals("death") &&
                fix2.CollisionCategories != Category.Cat3)
            {
                disableCharacter();
            }
            else if (fix2.Body.UserData != null &&
                fix2.Body.UserData.Equals("jumppad"))
            {
                this.activity = Activity.Fall;
                // Clears the vertical velocity of all three bodies but keeps the horizontal one,
                // so the upward impulse always gives the same launch height.
                LinearVelocity = Vector2.UnitX * LinearVelocity.X;
                wheel.ApplyLinearImpulse(Vector2.UnitY * -1200);
            }

            // Returning true keeps the contact, so the collision still resolves physically.
            return true;
        }
        public override bool OnBodyCollision(Fixture fix1, Fixture fix2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            if (fix2.Body.UserData != null &&
                fix2.Body.UserData.Equals("death") &&
                fix2.CollisionCategories != Category.Cat3)
            {
                disableCharacter();
            }
            return true;
        }
        public override bool OnWheel2Collision(Fixture fix1, Fixture fix2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            if (fix2.Body.UserData != null &&
                fix2.Body.UserData.Equals("death") &&
                fix2.CollisionCategories != Category.Cat3)
            {
                disableCharacter();
            }
            return true;
        }

        public void Update(GameTime gameTime)
        {
            // The ray reach is in sim units: the wheel radius plus sensorLength converted from
            // pixels.
            pingContacts(world, radius + ConvertUnits.ToSimUnits(sensorLength));

            bodyShadow.Position = ConvertUnits.ToDisplayUnits(body.Position) + Vector2.UnitY*5 ;
            wheelShadow.Position = ConvertUnits.ToDisplayUnits(wheel.Position);
            wheel2Shadow.Position = ConvertUnits.ToDisplayUnits(wheel2.Position);

            switch(activity)
            {
                // Moves toward lastSpotted with a dead zone of 0.75 sim units each side; positive
                // motor speed is paired with movement toward +X, the same as direction > 0 in Run.
                case Activity.None:
                    animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (animTime > animInterval)
                    {
                        animTime = 0;
                        // Alternates frames 1 and 2; coming from frame 0 it goes to 2.
                        if (currentTexture > 1)
                            currentTexture = 1;
                        else
                            currentTexture = 2;
                    }

                    if (wheel.Position.X < lastSpotted.X - 0.75f)
                    {
                        idleTime = 0;
                        body.Rotation = 0.35f;
                        bodyShadow.Angle = 0.35f;
                        bodyShadow.Position = ConvertUnits.ToDisplayUnits(body.Position) - Vector2.UnitX*7 + Vector2.UnitY*5;
                        motor.MotorSpeed = runSpeed;
                        effects = SpriteEffects.FlipHorizontally;
                    }
                    else if (wheel.Position.X > lastSpotted.X + 0.75f)
                    {
                        idleTime = 0;
                        body.Rotation = -0.35f;
                        bodyShadow.Angle = -0.35f;
                        bodyShadow.Position = ConvertUnits.ToDisplayUnits(body.Position) + Vector2.UnitX * 7 + Vector2.UnitY * 5; 
                        motor.MotorSpeed = -runSpeed;
                        effects = SpriteEffects.None;
                    }
                    else
                    {
                        motor.MotorSpeed = 0;
                        currentTexture = 0;
                        body.Rotation = 0;
                        bodyShadow.Angle = 0;
                        idleTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (idleTime > idleMaxTime)
                        {
                            activity = Activity.Idle;
                            if (effects == SpriteEffects.FlipHorizontally)
                                effects = SpriteEffects.None;
                            else
                                effects = SpriteEffects.FlipHorizontally;
                        }
                    }
                    break;
                // Looks around by flipping its facing every 2 seconds; animTime carries over from
                // the previous state, so the first flip can come sooner.
                case Activity.Idle:
                    body.Rotation = 0;
                    bodyShadow.Angle = 0;
                    currentTexture = 0;
                    animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (animTime > 2 )
                    {
                        if (effects == SpriteEffects.FlipHorizontally)
                            effects = SpriteEffects.None;
                        else
                            effects = SpriteEffects.FlipHorizontally;
                        animTime = 0;
                    }
                    
                    break;
                case Activity.Run:
                    idleTime = 0;
                    animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (animTime > animInterval)
                    {
                        animTime = 0;
                        if (currentTexture > 1)
                            currentTexture = 1;
                        else
                            currentTexture = 2;

                    }
                    // direction is never 0 here, because pingContacts turns any state other than
                    // Idle into None when both rays miss.
                    if (direction < 0)
                    {
                        body.Rotation = -0.35f;
                        bodyShadow.Angle = -0.35f;
                        bodyShadow.Position = ConvertUnits.ToDisplayUnits(body.Position) + Vector2.UnitX*7 + Vector2.UnitY*5;
                        motor.MotorSpeed = -runSpeed;
                    }
                    else if (direction > 0)
                    {
                        body.Rotation = 0.35f;
                        bodyShadow.Angle = 0.35f;
                        bodyShadow.Position = ConvertUnits.ToDisplayUnits(body.Position) - Vector2.UnitX*7 + Vector2.UnitY*5;
                        motor.MotorSpeed = runSpeed;
                    }
                    break;
                case Activity.Walk:
                    break;
                case Activity.Death:
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // A disabled enemy is parked off-screen and is not drawn.
            if (body.Enabled)
            {
                drawX = wheel.Position.X;
                // Moves the sprite 0.4 sim units in the running direction, so that the tilted body
                // is drawn ahead of the wheel.
                if (motor.MotorSpeed > 0)
                    drawX += 0.4f;
                else if (motor.MotorSpeed < 0)
                    drawX -= 0.4f;
            
                // The 64 by 96 destination rectangle is centered on its origin (32, 48), at the
                // wheel's X and half the box height above the wheel center.
                spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(drawX), (int)(ConvertUnits.ToDisplayUnits(wheel.Position.Y) - upperBodyHeight / 2), 64, 96), sourceTextureList[currentTexture], Color.White, 0f, Vector2.UnitX * 32 + Vector2.UnitY * 48, effects, 0f);
            }
        }

        public override void levelReset()
        {
            Trace.WriteLine("reset minotaur: " + startPosition.ToString());
            Position = startPosition;
            direction = 0;
            body.Rotation = 0;
            // Must follow the Position assignment so the None state does not walk back toward a
            // spot from before the reset.
            lastSpotted = wheel.Position;
            LinearVelocity = Vector2.Zero;
            wheel.AngularVelocity = 0f;
            wheel2.AngularVelocity = 0f;
            motor.MotorSpeed = 0;
            activity = Activity.Idle;
            disableLeft = false;
            disableRight = false;
        }

        public void checkPosition(Vector2 positionToVerify)
        {
            // Recomputes where all three bodies should be for the given display position and
            // resets them all if any one is off; the comparison is exact, so any drift triggers a
            // reset.
            Vector2 bodyPosition = ConvertUnits.ToSimUnits(positionToVerify - Vector2.UnitY * centerOffset);
            if (body.Position != bodyPosition ||
                wheel.Position != bodyPosition + ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2) ||
                wheel2.Position != bodyPosition - ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2))
                Position = positionToVerify;
        }

        public override Vector2 Position
        {
            // Adding centerOffset gives back the spawn-style point passed to the constructor, not
            // the body center.
            get { return ConvertUnits.ToDisplayUnits(body.Position) + Vector2.UnitY*centerOffset; }
            set { 
                body.Position = ConvertUnits.ToSimUnits(value - Vector2.UnitY * centerOffset); 
                wheel.Position = body.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2);
                wheel2.Position = body.Position - ConvertUnits.ToSimUnits(Vector2.UnitY * upperBodyHeight / 2);
                bodyShadow.Position = ConvertUnits.ToDisplayUnits(body.Position) + Vector2.UnitY * 5;
                wheelShadow.Position = ConvertUnits.ToDisplayUnits(wheel.Position);
                wheel2Shadow.Position = ConvertUnits.ToDisplayUnits(wheel2.Position);
            }
        }

        public override Vector2 LinearVelocity
        {
            get { return body.LinearVelocity; }
            // All three bodies get the same velocity, so the joints do not start from parts moving
            // apart.
            set { body.LinearVelocity = value; wheel.LinearVelocity = value; wheel2.LinearVelocity = value; }
        }

        public Activity getActivity() { return activity;}

        public override void disableCharacter()
        {
            body.Enabled = false;
            wheel.Enabled = false;
            wheel2.Enabled = false;

            bodyShadow.Visible = false;
            wheelShadow.Visible = false;
            wheel2Shadow.Visible = false;

            // Parks the enemy at (-30, -30) display pixels while its bodies are disabled;
            // enableCharacter brings it back to startPosition.
            Position = Vector2.One * -30;
        }

        public override void enableCharacter()
        {
            body.Enabled = true;
            wheel.Enabled = true;
            wheel2.Enabled = true;

            bodyShadow.Visible = true;
            wheelShadow.Visible = true;
            wheel2Shadow.Visible = true;

            levelReset();
        }

        /// <summary>
        /// Looks to +X first, so a target on both sides makes the enemy run toward +X. The -X ray
        /// is cast only when the +X ray misses, but the +X ray may already have moved lastSpotted
        /// for an obstacle.
        /// </summary>
        public override void pingContacts(World world, float range)
        {
            if (castRay(world, body.Position, body.Position + Vector2.UnitX * range))
            {
                direction = 1;
                effects = SpriteEffects.FlipHorizontally;
                activity = Activity.Run;
            }
            else if (castRay(world, body.Position, body.Position - Vector2.UnitX * range))
            {
                direction = -1;
                effects = SpriteEffects.None;
                activity = Activity.Run;
            }
            else
            {
                direction = 0;
                // Idle and None keep their own timers going; any other state, such as Run or Fall,
                // falls back to None and walks to lastSpotted.
                if (activity != Activity.Idle && activity != Activity.None)
                    activity = Activity.None;
            }
        }

        private bool castRay(World world, Vector2 v2_start, Vector2 v2_end)
        {
            Vector2 v2_hit_point = Vector2.Zero, v2_normal = Vector2.Zero;
            bool b_ray_collides = false;

            // In the callback, returning -1 ignores a fixture and lets the ray continue, while
            // returning the fraction cuts the ray at that hit so only closer fixtures are reported
            // after it.
            world.RayCast((f, p, n, fr) =>
            {
                // A Cat2 fixture not marked "death" counts as a sighting, and the last one
                // reported becomes lastSpotted; the cut ray means it is the nearest one found.
                if (f.CollisionCategories == Category.Cat2 &&
                    (string)f.UserData != "death")
                {
                    b_ray_collides = true;
                    v2_hit_point = p;
                    v2_normal = n;
                    lastSpotted = p;
                    return fr;
                }

                // Any other fixture within haltDistance of the wheel on the same side as the
                // target moves the target back from it. With the wheel at X 10, the target at 14
                // and a hit at 10 + h/2 (h being haltDistance), the target becomes 10 - h/2 - 1,
                // behind the wheel, so the None state backs away.
                if (Math.Abs(wheel.Position.X - p.X) < haltDistance &&
                    Math.Sign(wheel.Position.X - lastSpotted.X) == Math.Sign(wheel.Position.X - p.X))
                {
                    if (wheel.Position.X < p.X)
                        lastSpotted = p - Vector2.UnitX * (haltDistance+1);
                    else
                        lastSpotted = p + Vector2.UnitX * (haltDistance+1);
                }

                return -1f;
            }, v2_start, v2_end);

            if (b_ray_collides)
                return true;
            else
                return false;
        }
    }
}
