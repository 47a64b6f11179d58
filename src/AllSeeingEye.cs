/*
 * Drives the player's eyeball: a dynamic Farseer circle with full restitution and no friction that
 * bounces around the level, with the bounce direction steered by the left stick. Farseer calls
 * OnBodyCollision and OnBodySeparation during the physics step. These set shared fields (bounce,
 * bounceTime, multiBounce, normal), and Update reads those fields each frame together with gamepad
 * input for hops, fast drops and braking. Dying runs in two timed phases through levelReset,
 * Update and respawn: death plays frames forward with the body disabled, then undeath plays them
 * back and re-enables it. Draw picks one sprite from that state, and squish alternates two sound
 * instances so that overlapping hits can sound together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

using System;
using System.Diagnostics;
using System.Collections.Generic;
using Nuclex.Input;

namespace Afterdeath
{
    class AllSeeingEye
    {
        public GameplayScreen gameScreen;

        public World world;
        /// <summary>
        /// Circle body in simulation units. Position converts to and from display pixels;
        /// LinearVelocity passes straight through in simulation units.
        /// </summary>
        private Body eyeball;
        private Texture2D textureSheet;
        /// <summary>
        /// Frames are used by fixed index: 0 by default, 1 for drop and brake, 2 to 4 for the death
        /// phases and 5 for stick aiming, so the list needs at least six entries.
        /// </summary>
        private List<Rectangle> eyeTextures;
        private Vector2 startPosition = new Vector2(50.0f, 50.0f);
        protected Vector2 cameraBoundMin;
        protected Vector2 cameraBoundMax;
        private Vector2 normal;
        private Vector2 leftStick;
        /// <summary>
        /// Launch angle above horizontal in radians, set by the last steered bounce; Draw also
        /// reuses it while braking.
        /// </summary>
        private double bounceAngle;
        private float maxSpeed = 80.0f;
        private float velocity;
        /// <summary>
        /// Stick Y from the previous frame, kept to detect a flick from negative to positive.
        /// </summary>
        private float oldLeft;
        /// <summary>
        /// Seconds since the last separation. Update advances it only while bounceAnimation is set,
        /// so it stops counting just past bounceMaxTime.
        /// </summary>
        private float bounceTime;
        private float bounceMaxTime = 0.2f;
        private float rotation;
        private float deathTime;
        private FixedArray2<Vector2> contacts;
        private bool bounce;
        private bool bounceAnimation;
        private bool brakeEnabled;
        private bool dropEnabled;
        private bool reset;
        private bool death;
        private bool undeath;
        private Random rand = new Random();

        private SoundEffect squish1;
        private SoundEffectInstance squishInstance1a;
        private SoundEffectInstance squishInstance2a;
        private SoundEffectInstance squishInstance1b;
        private SoundEffectInstance squishInstance2b;
        private bool lastSquish1a;
        private bool lastSquish2a;

        /// <summary>
        /// Number of consecutive bounces that came less than bounceMaxTime apart.
        /// </summary>
        private int multiBounce;
        private int deathCount;
        private int jumpCount;
        /// <summary>
        /// Index into eyeTextures during the death phases; Draw sees only 2 to 4.
        /// </summary>
        private int deathAnimation;

        private double drawAngle;

        public AllSeeingEye(World world, Vector2 position, Texture2D textureSheet, List<Rectangle> eyeTextures, 
            Vector2 cameraBoundMin, Vector2 cameraBoundMax, GameplayScreen gameScreen, SoundEffect squish1)
        {
            this.world = world;
            this.textureSheet = textureSheet;
            this.eyeTextures = eyeTextures;
            // The spawn point sits 100 display pixels above the given position; positions here
            // stay in display units until they are converted for the body.
            startPosition = position - Vector2.UnitY * 100;
            // Radius 0.46 and density 40 are in simulation units, so the spawn point is converted
            // first.
            eyeball = BodyFactory.CreateCircle(world, 0.46f, 40, ConvertUnits.ToSimUnits(startPosition));
            eyeball.BodyType = BodyType.Dynamic;
            eyeball.CollisionCategories = Category.Cat2;
            eyeball.Restitution = 1.0f; // full bounce
            eyeball.Friction = 0.0f;
            // With sleeping off, the body is still simulated while it rests on a surface. Bullet
            // mode turns on continuous collision, and fixed rotation stops it spinning; Draw never
            // reads the body angle.
            eyeball.SleepingAllowed = false;
            eyeball.IsBullet = true;
            eyeball.FixedRotation = true;
            eyeball.OnCollision += this.OnBodyCollision;
            eyeball.OnSeparation += this.OnBodySeparation;

            // The kill bounds are the camera bounds widened by 40 pixels on each side and 120
            // above; Update treats leaving them as a death.
            this.cameraBoundMin = cameraBoundMin - Vector2.UnitX * 40 - Vector2.UnitY * 120;
            this.cameraBoundMax = cameraBoundMax + Vector2.UnitX * 40;

            this.gameScreen = gameScreen;
            this.squish1 = squish1;
            // Two instances of the same effect let squish start a second hit while the first is
            // still sounding.
            squishInstance1a = squish1.CreateInstance();
            squishInstance1a.Volume = Global.effectsVolume;
            squishInstance1b = squish1.CreateInstance();
            squishInstance1b.Volume = Global.effectsVolume;

            brakeEnabled = false;
            dropEnabled = false;
            reset = false;
            death = false;
            undeath = false;
        }

        /// <summary>
        /// Runs inside the physics step for each new contact, treating fix2 as the other body's
        /// fixture. Tagged bodies are matched by their UserData string before the sensor test, so a
        /// sensor tagged death, exit or jumppad still acts. Every path returns true, so the contact
        /// is kept.
        /// </summary>
        public bool OnBodyCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("death"))
            {
                deathCount++;
                jumpCount = 0;
                squish();
                levelReset();

                return true;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("exit"))
            {
                gameScreen.levelComplete(deathCount, jumpCount, "All Seeing Eye's");

                return true;
            }
            else if (fix2.Body.UserData != null && fix2.Body.UserData.Equals("jumppad"))
            {
                // Vertical velocity is cleared before the upward impulse, so the launch does not
                // depend on how fast the eye was falling.
                eyeball.LinearVelocity = Vector2.UnitX * eyeball.LinearVelocity.X;
                eyeball.ApplyLinearImpulse(Vector2.UnitY * -1400.0f);

                return true;
            }

            // Untagged sensors are passed through without counting as a bounce.
            if (fix2.IsSensor)
            {
                return true;
            }

            bounce = true;
            jumpCount++;
            squish();
            
            // The manifold normal drives both the surface test below and the fallback push
            // direction.
            contact.GetWorldManifold(out normal, out contacts);

            // Dot of the normal with the up vector: its magnitude is near 1 when the surface is
            // horizontal and near 0 for a wall.
            float groundAngle = Vector2.Dot(normal, -Vector2.UnitY);
            rotation = groundAngle;

            // Steering applies to at most three rapid bounces in a row. Example: bounces 0.1 s
            // apart raise multiBounce to 1, 2 and 3; the fourth skips steering, keeps the plain
            // restitution response and sets the count back to 0.
            if (multiBounce < 3)
            {
                // Launch speed is the current speed with a downward vertical component capped at
                // maxSpeed. Example: velocity (30, 100) gives sqrt(30² + 80²) ≈ 85.4 instead of
                // 104.4.
                if (eyeball.LinearVelocity.Y > maxSpeed)
                {
                    velocity = (float)Math.Sqrt(Math.Pow(eyeball.LinearVelocity.X, 2) + Math.Pow(maxSpeed, 2));
                }
                else
                {
                    velocity = (float)Math.Sqrt(Math.Pow(eyeball.LinearVelocity.X, 2) + Math.Pow(eyeball.LinearVelocity.Y, 2));
                }
                if (bounceTime < bounceMaxTime)
                {
                    multiBounce++;
                }
                else
                {
                    multiBounce = 0;
                }
                
                // 0.15 is the stick dead zone, tested on each axis separately.
                if (Math.Abs(leftStick.X) > 0.15f || Math.Abs(leftStick.Y) > 0.15f)
                {
                    // Gives the angle above horizontal with the sign of stick Y. When X is exactly
                    // 0 the ratio is infinite, so the angle becomes ±π/2.
                    bounceAngle = Math.Atan(leftStick.Y / (Math.Abs(leftStick.X)));
                    // Against a near-horizontal surface the launch is kept at least 0.35 rad above
                    // horizontal; otherwise it is limited to ±1.22 rad.
                    if (Math.Abs(groundAngle) > 0.7f)
                    {
                        bounceAngle = Math.Max(bounceAngle, 0.35f);
                    }
                    else if (leftStick.Y > 0)
                    {
                        bounceAngle = Math.Min(bounceAngle, 1.22f);
                    }
                    else if (leftStick.Y < 0)
                    {
                        bounceAngle = Math.Max(bounceAngle, -1.22f);
                    }

                    // A leftward value from either the stick or the normal is tested first and
                    // wins. Only when neither has one does a rightward value apply, and when both
                    // X values are 0 the eye goes straight up. The vertical part is subtracted
                    // because up is negative Y.
                    if (leftStick.X < 0 || normal.X < 0)
                    {
                        eyeball.LinearVelocity = -Vector2.UnitX * (float)
                            (Math.Cos(bounceAngle) * velocity) - Vector2.UnitY * (float)(Math.Sin(bounceAngle) * velocity);
                    }
                    else if (leftStick.X > 0 || normal.X > 0)
                    {
                        eyeball.LinearVelocity = Vector2.UnitX * (float)
                            (Math.Cos(bounceAngle) * velocity) - Vector2.UnitY * (float)(Math.Sin(bounceAngle) * velocity);
                    }
                    else
                    {
                        eyeball.LinearVelocity = -Vector2.UnitY * velocity;
                    }
                }
                else if (groundAngle > 0.8f)
                {
                    eyeball.LinearVelocity = -Vector2.UnitY * velocity;
                }
                
            }
            else
            {
                multiBounce = 0;
            }

            return true;
        }

        /// <summary>
        /// Separation restarts bounceTime and clears bounce, so the flick hop in Update can only
        /// fire while the eye is in contact.
        /// </summary>
        public void OnBodySeparation(Fixture fix1, Fixture fix2)
        {
            bounceTime = 0;
            bounceAnimation = true;
            bounce = false;
        }

        public void Update(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer)
        {
            // Set by respawn during an earlier Update; the start position is applied again at the
            // start of the next one.
            if (reset)
            {
                if (this.Position != startPosition)
                {
                    this.Position = startPosition;
                }
                reset = false;
            }

            // Reset input or leaving the widened bounds counts as one death. While either
            // animation phase runs the check is ignored, because the disabled body stays where it
            // died and would otherwise trigger every frame.
            if (input.IsReset(ControllingPlayer) || 
                this.Position.X < this.cameraBoundMin.X || this.Position.X > this.cameraBoundMax.X ||
                this.Position.Y < this.cameraBoundMin.Y-5 || this.Position.Y > this.cameraBoundMax.Y)
            {
                if (!death && !undeath)
                {
                    deathCount++;
                    jumpCount = 0;
                    squish();
                    levelReset();
                }
            }

            // Death phase: frames 2, 3 and 4 each last just over 0.1 s, because elapsed time is
            // added after the check. When the index passes 4, respawn starts undeath in the same
            // call.
            if (death)
            {
                if (deathTime > 0.1f)
                {
                    deathTime = 0f;
                    deathAnimation++;

                    if (deathAnimation > 4)
                    {
                        respawn();
                    }
                }

                deathTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if (undeath)
            {
                if (deathTime > 0.15f)
                {
                    deathTime = 0f;
                    deathAnimation--;

                    if (deathAnimation < 2)
                    {
                        undeath = false;
                        eyeball.Enabled = true;
                    }
                }

                deathTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if (bounceAnimation)
            {
                bounceTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (bounceTime > bounceMaxTime)
                {
                    bounceAnimation = false;
                }
            }

            if (input.IsGamepadConnected(ControllingPlayer))
            {
                // A flick from negative to positive stick Y while resting on a surface (in
                // contact, vertical speed under 0.5) adds an upward hop impulse.
                oldLeft = leftStick.Y;
                leftStick = input.getLeftStick(ControllingPlayer);
                if ((bounce && Math.Abs(eyeball.LinearVelocity.Y) < 0.5 && oldLeft < 0 && leftStick.Y > 0))
                {
                    eyeball.ApplyLinearImpulse(Vector2.UnitY * -400.0f);
                }

                // Run input while falling (positive Y velocity) pushes down with a force each
                // frame and selects the drop sprite; rising or releasing the input clears it.
                if (input.IsInputRun(ControllingPlayer))
                {
                    if (eyeball.LinearVelocity.Y > 0) {
                        dropEnabled = true;
                        eyeball.ApplyForce(Vector2.UnitY * 1000.0f);
                    }
                    else
                    {
                        dropEnabled = false;
                    }
                }
                else
                {
                    dropEnabled = false;
                }

                // The left trigger brakes with linear damping only while falling faster than 15.
                // Every other case sets damping back to 0, so the brake never lingers.
                if (input.IsInputLeftTrigger(ControllingPlayer))
                {
                    if (eyeball.LinearVelocity.Y > 15)
                    {
                        eyeball.LinearDamping = 4f;
                        brakeEnabled = true;
                    }
                    else
                    {
                        eyeball.LinearDamping = 0;
                        brakeEnabled = false;
                    }
                }
                else
                {
                    eyeball.LinearDamping = 0;
                    brakeEnabled = false;
                }

                // The 0.001 keeps the ratio finite when X is 0. Example: stick (1, 0) gives 1.7,
                // stick (-1, 0) gives -1.7, and (0.5, 0.5) gives about 1.7 - 0.784 ≈ 0.92.
                drawAngle = Math.Atan(leftStick.Y / (Math.Abs(leftStick.X) + 0.001f));
                if (leftStick.X < 0)
                {
                    drawAngle = -1.7f + drawAngle;
                }
                else if (leftStick.X > 0)
                {
                    drawAngle = 1.7f - drawAngle;
                }
                else if (leftStick.Y > 0)
                {
                    drawAngle = 0;
                }
                else
                {
                    drawAngle = 3.14f;
                }
            }
        }

        /// <summary>
        /// Each sprite is 32 by 32 display pixels, centred on the body through the 16,16 origin.
        /// States are tested in priority order: death, drop, brake, stick, default.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // While dying, the current animation frame is drawn over frame 0 at a slightly
            // different layer depth, and the normal sprite is skipped.
            if (death || undeath)
            {
                spriteBatch.Draw(textureSheet,
                new Rectangle((int)ConvertUnits.ToDisplayUnits(eyeball.Position.X), (int)ConvertUnits.ToDisplayUnits(eyeball.Position.Y), 32, 32),
                eyeTextures[deathAnimation], Color.White, 0, Vector2.One * 16, SpriteEffects.None, 0.73f);

                spriteBatch.Draw(textureSheet,
                    new Rectangle((int)ConvertUnits.ToDisplayUnits(eyeball.Position.X), (int)ConvertUnits.ToDisplayUnits(eyeball.Position.Y), 32, 32),
                    eyeTextures[0], Color.White, 0, Vector2.One * 16, SpriteEffects.None, 0.74f);
                return;
            }

            if (dropEnabled)
            {
                // Frame 1 is turned a quarter turn, with its origin shifted 2 pixels.
                spriteBatch.Draw(textureSheet,
                    new Rectangle((int)ConvertUnits.ToDisplayUnits(eyeball.Position.X), (int)ConvertUnits.ToDisplayUnits(eyeball.Position.Y), 32, 32),
                    eyeTextures[1], Color.White, 1.57f, Vector2.One*16 - Vector2.UnitX*2, SpriteEffects.None, 0.74f);
            }
            else if(brakeEnabled){
                // The brake sprite is tilted by the angle of the last steered bounce.
                spriteBatch.Draw(textureSheet,
                    new Rectangle((int)ConvertUnits.ToDisplayUnits(eyeball.Position.X), (int)ConvertUnits.ToDisplayUnits(eyeball.Position.Y), 32, 32),
                    eyeTextures[1], Color.White, 1.57f - (float)bounceAngle, Vector2.One * 16, SpriteEffects.None, 0.74f);
            }
            else if (Math.Abs(leftStick.X) > 0.15f || Math.Abs(leftStick.Y) > 0.15f)
            {
                spriteBatch.Draw(textureSheet,
                    new Rectangle((int)ConvertUnits.ToDisplayUnits(eyeball.Position.X), (int)ConvertUnits.ToDisplayUnits(eyeball.Position.Y), 32, 32),
                    eyeTextures[5], Color.White, (float)drawAngle, Vector2.One * 16, SpriteEffects.None, 0.74f);
            }
            else
            {
                spriteBatch.Draw(textureSheet,
                    new Rectangle((int)ConvertUnits.ToDisplayUnits(eyeball.Position.X), (int)ConvertUnits.ToDisplayUnits(eyeball.Position.Y), 32, 32),
                    eyeTextures[0], Color.White, 0, Vector2.One * 16, SpriteEffects.None, 0.74f);
            }
        }

        /// <summary>
        /// Starts the death phase. The body is disabled so it stops moving and colliding. The
        /// stored stick is cleared so Draw and the bounce code see no direction until Update reads
        /// the stick again; Update then runs the animation and calls respawn.
        /// </summary>
        public void levelReset()
        {
            Trace.WriteLine("RESET: " + startPosition.ToString());
            eyeball.Enabled = false;
            leftStick = Vector2.Zero;

            death = true;
            deathAnimation = 2;
            deathTime = 0;
        }

        /// <summary>
        /// Moves the body home, clears its motion, asks the game screen to reset the level, then
        /// starts undeath at frame 4. The body stays disabled until Update finishes undeath.
        /// </summary>
        private void respawn()
        {
            Position = startPosition;
            eyeball.ResetDynamics();
            eyeball.LinearVelocity = Vector2.Zero;
            gameScreen.resetLevel();
            eyeball.IsSensor = false;

            reset = true;
            death = false;
            undeath = true;
            deathAnimation = 4;
            deathTime = 0;
        }

        public void resetCounters()
        {
            deathCount = 0;
            jumpCount = 0;
        }

        /// <summary>
        /// Display pixels on the outside, simulation units inside the body.
        /// </summary>
        public Vector2 Position
        {
            set { eyeball.Position = ConvertUnits.ToSimUnits(value); }
            get { return ConvertUnits.ToDisplayUnits(eyeball.Position); }
        }

        /// <summary>
        /// Parks the disabled body off-screen at (-30, -30) pixels and disposes both sound
        /// instances, which enableCharacter recreates before squish can use them again.
        /// </summary>
        public void disableCharacter()
        {
            eyeball.Enabled = false;
            this.Position = Vector2.One * -30;
            squishInstance1a.Dispose();
            squishInstance1b.Dispose();
        }

        /// <summary>
        /// Enabling is immediately overridden by levelReset, so the eye reappears through the
        /// normal death and undeath sequence. The new instances get their volume on the first
        /// squish.
        /// </summary>
        public void enableCharacter()
        {
            eyeball.Enabled = true;
            squishInstance1a = squish1.CreateInstance();
            squishInstance1b = squish1.CreateInstance();
            levelReset();
        }

        /// <summary>
        /// Plays the hit sound at a random pitch on the first idle instance, preferring the first
        /// one. When both are playing, it restarts whichever was not started last, tracked by
        /// lastSquish1a. Volume is reapplied on every call so changes to the setting take effect.
        /// </summary>
        private void squish()
        {
            squishInstance1a.Volume = Global.effectsVolume;
            squishInstance1b.Volume = Global.effectsVolume;

            if (squishInstance1a.State == SoundState.Playing)
            {
                if (squishInstance1b.State == SoundState.Playing)
                {
                    if (lastSquish1a)
                    {
                        squishInstance1b.Stop();
                        // Pitch is 0.6 × (0 to 0.89) - 0.25, which lies in -0.25 to about 0.28; a
                        // draw of 50 gives 0.05.
                        squishInstance1b.Pitch = (0.6f * (rand.Next(0, 90) / 100.0f) - 0.25f);
                        squishInstance1b.Play();
                        lastSquish1a = false;
                    }
                    else
                    {
                        squishInstance1a.Stop();
                        squishInstance1a.Pitch = (0.6f * (rand.Next(0, 90) / 100.0f) - 0.25f);
                        squishInstance1a.Play();
                        lastSquish1a = true;
                    }
                }
                else
                {
                    squishInstance1b.Pitch = (0.6f * (rand.Next(0, 90) / 100.0f) - 0.25f);
                    squishInstance1b.Play();
                    lastSquish1a = false;
                }
            }
            else
            {
                squishInstance1a.Pitch = (0.6f * (rand.Next(0, 90) / 100.0f) - 0.25f);
                squishInstance1a.Play();
                lastSquish1a = true;
            }
        }

        public int JumpCount
        {
            set { jumpCount = value; }
            get { return jumpCount; }
        }

        public int DeathCount
        {
            set { deathCount = value; }
            get { return deathCount; }
        }

        public double DrawAngle
        {
            get { return drawAngle; }
        }

        public virtual Vector2 LinearVelocity
        {
            set { eyeball.LinearVelocity = value; }
            get { return eyeball.LinearVelocity; }
        }

        public bool DropEnabled
        {
            get { return dropEnabled; }
        }

        /// <summary>
        /// True through both the death and the undeath phase.
        /// </summary>
        public bool Death
        {
            get { return (death || undeath); }
        }
    }
}
