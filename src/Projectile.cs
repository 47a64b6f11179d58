/*
 * A circular Farseer physics body whose settings, sound region and collision response depend on a
 * kind string such as "candy", "boulder" or "volcanic_boulder". Both constructors pass into
 * SetUpProjectile, which builds the body disabled; the owner turns it on through Enabled and
 * pushes it with ApplyForce or ApplyImpulse. OnHazardCollision and Update change sensor, damping
 * and bounce state in response to contacts and elapsed time. Reset disables the body when it
 * leaves the camera bounds or when an arrow hits something. Draw converts the body's simulation
 * position to display units and picks a rotation from the velocity or a stored angle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Joints;
using FuncWorks.XNA.XTiled;

namespace Afterdeath
{
    public class Projectile
    {
        /// <summary>
        /// Stored in simulation units after conversion in SetUpProjectile, so they can be compared
        /// directly with the body position in Update.
        /// </summary>
        private Vector2 cameraBoundMin;
        private Vector2 cameraBoundMax;

        private Body projObj;
        private Texture2D textureSheet;
        private List<Rectangle> sourceTextureList;
        private SpriteEffects effects;

        /// <summary>
        /// Kind string that selects the body settings in SetUpProjectile and the behaviour in
        /// collisions, Update, Draw and Reset.
        /// </summary>
        private string data;
        private bool rotate;
        private float rotation = 0.0f;
        /// <summary>
        /// Fallback draw rotation used when horizontal speed is low. It is set by the angle
        /// constructor, or by Update when candy leaves the bounds.
        /// </summary>
        private float rotAngle = 0.0f;

        /// <summary>
        /// bounce counts volcanic boulder hits since the bounce window last closed; bounceTime
        /// measures the seconds since the latest hit.
        /// </summary>
        private float bounceTime = 0;
        private int bounce = 0;
        /// <summary>
        /// Index of the animated frame in sourceTextureList, cycling 1 to 3, while frame 0 is the
        /// static image.
        /// </summary>
        private int animFrame = 0;

        Vector2 forceVector = Vector2.Zero;

        private int spawnNumber = 0;

        private SFXRegion sfx;

        public Projectile(World world, Vector2 position, string data, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Dictionary<string, SoundEffect> soundEffectList, Texture2D textureSheet, List<Rectangle> sourceTextureList, Dictionary<string, Property> objectProperties, bool rotate, Random rand)
        {
            SetUpProjectile(world, position, data, cameraBoundMin, cameraBoundMax, soundEffectList, textureSheet, sourceTextureList, objectProperties, rotate, rand);
        }

        public Projectile(World world, Vector2 position, string data, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Dictionary<string, SoundEffect> soundEffectList, Texture2D textureSheet, List<Rectangle> sourceTextureList, Dictionary<string, Property> objectProperties, bool rotate, Random rand, int angle)
        {
            // Example: angle 0 gives 1.2 and angle 2 gives 3.6. It is set before SetUpProjectile,
            // which does not overwrite it.
            this.rotAngle = 1.2f * (angle + 1);
            SetUpProjectile(world, position, data, cameraBoundMin, cameraBoundMax, soundEffectList, textureSheet, sourceTextureList, objectProperties, rotate, rand);
        }

        private void SetUpProjectile(World world, Vector2 position, string data, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Dictionary<string, SoundEffect> soundEffectList, Texture2D textureSheet, List<Rectangle> sourceTextureList, Dictionary<string, Property> objectProperties, bool rotate, Random rand)
        {
            this.cameraBoundMin = ConvertUnits.ToSimUnits(cameraBoundMin);
            this.cameraBoundMax = ConvertUnits.ToSimUnits(cameraBoundMax);
            this.textureSheet = textureSheet;
            // The field stays null when no source rectangles are given; every Draw path checks for
            // null and then draws nothing.
            if (sourceTextureList != null)
            {
                    this.sourceTextureList = sourceTextureList;
            }
            this.rotate = rotate;
            this.data = data;

            // Every kind gets a circle of radius 15 display units. Candy is denser (25 rather than
            // 5), has no UserData and starts solid, and volcanic_boulder starts solid with
            // restitution 0.75. The other kinds start as sensors tagged "death". Arrows reuse the
            // "boulder" sound and banshee uses "scream1".
            switch (data)
            {
                case "candy":
                    this.projObj = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 25.0f, ConvertUnits.ToSimUnits(position));
                    this.projObj.Restitution = 0.0f;
                    this.projObj.IsSensor = false;
                    this.projObj.LinearDamping = 1.0f;
                    // For candy, volcanic_boulder, boulder and arrows, the sound rectangle is
                    // placed from the body's simulation position; for banshee and the default kind
                    // it uses the display position passed in.
                    sfx = new SFXRegion(world, new Rectangle((int)projObj.Position.X, (int)projObj.Position.Y, 576, 416), this.data, objectProperties, soundEffectList, false, false, rand, new Vector2(-0.25f, 0.25f));
                    break;
                case "volcanic_boulder":
                    this.projObj = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 5.0f, ConvertUnits.ToSimUnits(position));
                    this.projObj.Restitution = 0.75f;
                    this.projObj.IsSensor = false;
                    this.projObj.UserData = "death";
                    this.projObj.LinearDamping = 1.3f;
                    sfx = new SFXRegion(world, new Rectangle((int)projObj.Position.X, (int)projObj.Position.Y, 704, 480), this.data, objectProperties, soundEffectList, false, false, rand, new Vector2(-0.5f, 0f));
                    break;
                case "boulder":
                    this.projObj = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 5.0f, ConvertUnits.ToSimUnits(position));
                    this.projObj.Restitution = 0.0f;
                    this.projObj.IsSensor = true;
                    this.projObj.UserData = "death";
                    this.projObj.LinearDamping = 1.0f;
                    sfx = new SFXRegion(world, new Rectangle((int)projObj.Position.X, (int)projObj.Position.Y, 576, 416), this.data, objectProperties, soundEffectList, false, false, rand, new Vector2(-0.5f, 0f));
                    break;
                case "arrows":
                    this.projObj = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 5.0f, ConvertUnits.ToSimUnits(position));
                    this.projObj.Restitution = 0.0f;
                    this.projObj.IsSensor = true;
                    this.projObj.UserData = "death";
                    this.projObj.LinearDamping = 1.5f;
                    sfx = new SFXRegion(world, new Rectangle((int)projObj.Position.X, (int)projObj.Position.Y, 576, 416), "boulder", objectProperties, soundEffectList, false, false, rand, new Vector2(0.4f, 1f));
                    break;
                case "banshee":
                    this.projObj = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 5.0f, ConvertUnits.ToSimUnits(position));
                    this.projObj.Restitution = 0.0f;
                    this.projObj.IsSensor = true;
                    this.projObj.UserData = "death";
                    this.projObj.LinearDamping = 1.0f;
                    sfx = new SFXRegion(world, new Rectangle((int)position.X, (int)position.Y, 400, 400), "scream1", objectProperties, soundEffectList, false, false, rand, new Vector2(-0.5f, 1f));
                    break;
                default:
                    this.projObj = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 5.0f, ConvertUnits.ToSimUnits(position));
                    this.projObj.Restitution = 0.0f;
                    this.projObj.IsSensor = true;
                    this.projObj.UserData = "death";
                    this.projObj.LinearDamping = 1.0f;
                    sfx = new SFXRegion(world, new Rectangle((int)position.X, (int)position.Y, 576, 416), data, objectProperties, soundEffectList, false, false, rand, Vector2.Zero);
                    break;
            }

            projObj.BodyType = BodyType.Dynamic;
            projObj.Friction = 0.5f;
            projObj.OnCollision += OnHazardCollision;
            // Starts disabled, so it neither simulates nor collides until the owner sets Enabled.
            projObj.Enabled = false;

            // Marks the body as a bullet so Farseer applies continuous collision to it, which
            // limits tunnelling at high speed.
            projObj.IsBullet = true;
        }

        /// <summary>
        /// fix2 belongs to the other body. Because &amp;&amp; binds tighter than ||, the response
        /// triggers on "ground", "drop" or "volcanic_rock" for every kind, but on "death" only for
        /// kinds other than volcanic_boulder and arrows. Candy ignores all of these. A volcanic
        /// boulder counts a bounce and lowers its damping to 0.45, arrows are reset, and the
        /// remaining kinds turn into sensors and pass through.
        /// </summary>
        public bool OnHazardCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (fix2.Body.UserData != null)
            {
                if (fix2.Body.UserData.Equals("ground") || ((data != "volcanic_boulder" && data != "arrows") && fix2.Body.UserData.Equals("death") || fix2.Body.UserData.Equals("drop") || fix2.Body.UserData.Equals("volcanic_rock")))
                {
                    if (data != "candy")
                    {
                        if (data == "volcanic_boulder")
                        {
                            bounce++;
                            bounceTime = 0;
                            projObj.LinearDamping = 0.45f;
                        }
                        else if (data == "arrows")
                        {
                            Reset();
                        }
                        else
                        {
                            projObj.IsSensor = true;
                        }
                    }
                }
            }
            

            // Returning true lets Farseer keep the contact, so solid bodies still collide
            // physically.
            return true;
        }

        public void Update(GameTime gameTime)
        {
            // The vertical bounds get a 3-unit margin in simulation units and the horizontal ones
            // none; leaving them disables the body through Reset.
            if (projObj.Enabled && (projObj.Position.Y > cameraBoundMax.Y + 3 || projObj.Position.Y < cameraBoundMin.Y - 3 || projObj.Position.X > cameraBoundMax.X || projObj.Position.X < cameraBoundMin.X))
            {
                if (data == "candy")
                {
                    // Candy takes an angle between 0 and 6.29 derived from the total milliseconds,
                    // which Draw uses while the candy moves slowly; other kinds clear the angle.
                    rotAngle = (float)gameTime.TotalGameTime.TotalMilliseconds % 6.29f;
                }
                else
                {
                    rotAngle = 0.0f;
                }

                Reset();
            } // end reset on offscreen condition
            else 
            {
                // Advances the frame only on frames whose whole total milliseconds is even, so the
                // animation rate depends on frame timing; this branch also runs while the body is
                // disabled.
                if( Math.Floor(gameTime.TotalGameTime.TotalMilliseconds) % 2 == 0 )
                {
                    animFrame++;
                    // Wraps from 3 back to 1, never to 0.
                    if (animFrame == 4)
                    {
                        animFrame = 1;
                    }
                }
            }

            if (projObj.Enabled)
            {
                // The sound region follows the body only while the body is enabled.
                sfx.Position = this.projObj.Position;
                sfx.Update(gameTime);
            }

            // Each volcanic boulder hit restarts this window. Once 0.3 s pass without another hit,
            // the body stops bouncing. Example: hits at 0 s and 0.2 s close the window just after
            // 0.5 s.
            if (bounce > 0)
            {
                bounceTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (bounceTime > 0.3f)
                {
                    projObj.IsSensor = true; // do not allow any more bounces
                    bounce = 0;
                }
            }
        }

        /// <summary>
        /// Draws at the body position converted to display pixels, sized from the first source
        /// rectangle with its origin at (16, 16).
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (this.rotate)
            {
                rotation = 0.0f;

                // Above 0.5 horizontal speed, the sprite follows the velocity direction. Example:
                // velocity (2, 0) gives atan2 = 0, so the rotation is -π/2.
                if (Math.Abs(projObj.LinearVelocity.X) > 0.5f)
                {
                    rotation = (float)(Math.Atan2(projObj.LinearVelocity.Y, projObj.LinearVelocity.X) - Math.PI / 2);
                }
                else if (rotAngle != 0.0f) // the rotation angle is used for candy for now
                {
                    rotation = rotAngle;
                }

                // A volcanic boulder draws two layers: frame 0 unrotated at depth 0.95, then the
                // current animated frame (32 by 68, origin 16, 51) rotated at depth 0.94.
                if (this.data == "volcanic_boulder")
                {
                    if (sourceTextureList != null)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(projObj.Position.X), (int)ConvertUnits.ToDisplayUnits(projObj.Position.Y), sourceTextureList[0].Width, sourceTextureList[0].Height), sourceTextureList[0], Color.White, 0.0f, Vector2.One * 16, effects, 0.95f);
                    }
                    if (sourceTextureList != null)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(projObj.Position.X), (int)ConvertUnits.ToDisplayUnits(projObj.Position.Y),32,68), sourceTextureList[animFrame], Color.White, rotation, Vector2.UnitX * 16 + Vector2.UnitY * 51, effects, 0.94f);
                    }
                } // end if volcanic boulder
                else // load rotated object's images normally
                {
                    if (sourceTextureList != null)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(projObj.Position.X), (int)ConvertUnits.ToDisplayUnits(projObj.Position.Y), sourceTextureList[0].Width, sourceTextureList[0].Height), sourceTextureList[0], Color.White, rotation, Vector2.One * 16, effects, 0.95f);
                    }
                }
            } // end if rotate
            else // load non-rotated object's images normally
            {
                if (sourceTextureList != null)
                {
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(projObj.Position.X), (int)ConvertUnits.ToDisplayUnits(projObj.Position.Y), sourceTextureList[0].Width, sourceTextureList[0].Height), sourceTextureList[0], Color.White, 0.0f, Vector2.One * 16, effects, 0.95f);
                }
            }
            
        }

        /// <summary>
        /// Toggles horizontal mirroring on every call, so consecutive draws alternate between
        /// normal and mirrored.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int a)
        {
            // change effects
            if (effects == SpriteEffects.None)
            {
                effects = SpriteEffects.FlipHorizontally;
            }
            else
            {
                effects = SpriteEffects.None;
            }

            #region rotation techniques
            if (this.rotate)
            {
                rotation = 0.0f;

                if (Math.Abs(projObj.LinearVelocity.X) > 0.5f)
                {
                    // Adds π/2 where the other Draw subtracts it, so the sprite faces the opposite
                    // way; this overload has no rotAngle fallback.
                    rotation = (float)(Math.Atan2(projObj.LinearVelocity.Y, projObj.LinearVelocity.X) + Math.PI / 2);
                }

                if (sourceTextureList != null)
                {
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(projObj.Position.X), (int)ConvertUnits.ToDisplayUnits(projObj.Position.Y), sourceTextureList[0].Width, sourceTextureList[0].Height), sourceTextureList[0], Color.White, rotation, Vector2.One * 16, effects, 0.95f);
                }
            } // end if rotate
            else // load non-rotated object's images normally
            {
                if (sourceTextureList != null)
                {
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(projObj.Position.X), (int)ConvertUnits.ToDisplayUnits(projObj.Position.Y), sourceTextureList[0].Width, sourceTextureList[0].Height), sourceTextureList[0], Color.White, 0.0f, Vector2.One * 16, effects, 0.95f);
                }
            }
            #endregion
        }

        public Vector2 Position
        {
            get { return projObj.Position; }
            set { projObj.Position = value; }
        }

        public bool Enabled
        {
            get { return projObj.Enabled; }
            // Enables or disables the sound region together with the body.
            set { projObj.Enabled = value; sfx.Enabled = value; }
        }

        /// <summary>
        /// Restores candy and the volcanic boulder to solid and sets damping to 1.0 for every kind.
        /// It then disables the body, clears its motion and ends any bounce window.
        /// </summary>
        public void Reset()
        {
            if (data == "candy" || data == "volcanic_boulder")
            {
                projObj.IsSensor = false;
            }
            projObj.LinearDamping = 1.0f;
            projObj.Enabled = false;
            projObj.ResetDynamics(); // need to reset body
            bounce = 0;
            bounceTime = 0;
        }

        public void ApplyForce(Vector2 forceVector)
        {
            projObj.ApplyForce(forceVector);
        }

        public void ApplyImpulse(Vector2 impulseVector)
        {
            // The impulse is applied at the body's own position, which for this circle centred on
            // the body adds no spin.
            projObj.ApplyLinearImpulse(impulseVector, projObj.Position);
        }
    }
}
