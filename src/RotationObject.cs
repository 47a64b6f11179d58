/*
 * Builds a spinning circular body that a motorised revolute joint drives from a small sensor
 * anchor body. It also sets up two sound regions that follow the circle, and the circle starts
 * disabled. While enabled, Update resets the object once it leaves the camera bounds. Otherwise
 * Update calls pingContacts, which casts rays sideways and downward. The side rays reverse the
 * spin against walls when reflect is set, and the downward ray switches between the rolling and
 * whoosh sounds depending on whether ground lies below. Position and Enabled keep both bodies and
 * both sound regions in step.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FuncWorks.XNA.XTiled;

using Nuclex.Input;
using Microsoft.Xna.Framework.Media;
using Krypton.Lights;

namespace Afterdeath {
    public class RotationObject {
        private World world;

        /// <summary>
        /// Both bounds are converted to simulation units once in the constructor, so Update can
        /// compare them directly with body positions.
        /// </summary>
        private Vector2 cameraBoundMin;
        private Vector2 cameraBoundMax;

        private Body rotBody;
        private Body rotObj;
        private Texture2D texture;
        private string data;
        /// <summary>
        /// Reused as scratch for each property lookup.
        /// </summary>
        private Property objProp;

        private float diameter;
        private float speed;
        private Vector2 forceVector = Vector2.Zero;
        private RevoluteJoint motor;
        
        private bool reflect;
        private bool collLeft;
        private bool collRight;
        private SFXRegion sfxRoll;
        private SFXRegion sfxWhoosh;

        public RotationObject(World world, Vector2 position, string data, Vector2 cameraBoundMin, Vector2 cameraBoundMax, Dictionary<string, SoundEffect> soundEffectList, Texture2D texture, Dictionary<string, Property> objectProperties, bool reflect, Random rand) {
            this.world = world;
            this.cameraBoundMin = ConvertUnits.ToSimUnits(cameraBoundMin);
            this.cameraBoundMax = ConvertUnits.ToSimUnits(cameraBoundMax);
            this.texture = texture;

            // The fallback of 96 applies only when the looked-up property's AsSingle has no value.
            objectProperties.TryGetValue("diameter", out objProp);
            if (objProp.AsSingle.HasValue) {
                diameter = objProp.AsSingle.Value;
            } else {
                diameter = 96;
            }

            objectProperties.TryGetValue("speed", out objProp);
            if (objProp.AsSingle.HasValue) {
                speed = objProp.AsSingle.Value;
            } else {
                // The default speed of -13 seeds both the circle's initial angular velocity and
                // the motor speed.
                speed = -13;
            }

            // A 5-pixel sensor with fixed rotation serves as the joint's anchor. As a sensor it
            // does not collide physically, and Update moves it onto the circle every frame.
            rotBody = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(5), ConvertUnits.ToSimUnits(5), 5);
            rotBody.IsSensor = true;
            rotBody.BodyType = BodyType.Dynamic;
            rotBody.FixedRotation = true;
            rotBody.UserData = "rotBody";

            // The radius is diameter/2 - 4, so a diameter of 96 gives a 44-pixel physics radius
            // inside the drawn sprite. The spawn point is position * 2, which doubles both
            // coordinates. The body stays disabled until Enabled is set.
            rotObj = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(diameter/2 - 4), 5, ConvertUnits.ToSimUnits(position * 2));
            rotObj.BodyType = BodyType.Dynamic;
            rotObj.Restitution = 0;
            rotObj.Friction = 100;
            rotObj.AngularVelocity = speed;
            rotObj.Enabled = false;
            rotObj.UserData = "death";

            // The motor turns rotObj relative to rotBody, with torque capped at 3000. Because
            // rotBody cannot rotate, the spin is effectively relative to the world.
            motor = JointFactory.CreateRevoluteJoint(world, rotBody, rotObj, Vector2.Zero);
            motor.MotorEnabled = true;
            motor.MaxMotorTorque = 3000;
            motor.MotorSpeed = speed;
            // Collision is ignored in both directions so the anchor and the circle never push on
            // each other.
            rotObj.IgnoreCollisionWith(rotBody);
            rotBody.IgnoreCollisionWith(rotObj);

            this.reflect = reflect;
            
            // The rolling region spans 2.5 diameters and the whoosh region 3, which is 240 and 288
            // pixels for a 96 diameter. The (int) cast binds to diameter before the
            // multiplication.
            sfxRoll = new SFXRegion(world, new Rectangle((int)position.X, (int)position.Y, (int)diameter * 5 / 2, (int)diameter * 5 / 2), "rolling", objectProperties, soundEffectList, true, true, rand, Vector2.Zero);
            sfxWhoosh = new SFXRegion(world, new Rectangle((int)position.X, (int)position.Y, (int)diameter*3, (int)diameter*3), "boulder", objectProperties, soundEffectList, false, true, rand, Vector2.Zero);
        }

        public void Update(GameTime gameTime) {
            if (rotObj.Enabled) {
                // This bounds test is in simulation units. The top edge allows 5 extra units above
                // cameraBoundMin.Y before the object is culled.
                if (rotObj.Position.Y > cameraBoundMax.Y || rotObj.Position.Y < cameraBoundMin.Y - 5 ||
                    rotObj.Position.X > cameraBoundMax.X || rotObj.Position.X < cameraBoundMin.X) {
                        // Setting Enabled to false zeroes both velocities and silences the sounds.
                        // reset then clears the dynamics and restores the initial spin, so the
                        // next enable starts fresh.
                        Enabled = false;
                        sfxRoll.Enabled = false;
                        sfxWhoosh.Enabled = false;
                        reset();
                    
                }
            }
            // Checked again because the block above may have just disabled the object.
            if (rotObj.Enabled) {
                pingContacts(world);
                sfxRoll.Position = rotObj.Position;
                sfxRoll.Update(gameTime);
                sfxWhoosh.Position = rotObj.Position;
                sfxWhoosh.Update(gameTime);

                // Keeps the anchor on the circle's centre so the joint always pivots there.
                rotBody.Position = rotObj.Position;
            }
            // This self-assignment goes through the setter, which copies rotObj's position onto
            // rotBody even while the object is disabled.
            Position = Position;
        }

        public void Draw(SpriteBatch spriteBatch) {
            // The origin (80,80) is in texture pixels, so it centres the sprite only for a
            // 160-pixel-square texture. The depth of .72 orders the sprite when the batch sorts by
            // layer.
            spriteBatch.Draw(texture,
                new Rectangle((int)ConvertUnits.ToDisplayUnits(rotObj.Position.X), 
                    (int)ConvertUnits.ToDisplayUnits(rotObj.Position.Y),
                    (int)diameter, (int)diameter),
               null, Color.White, rotObj.Rotation, Vector2.One * (float)80, SpriteEffects.None, .72f);
        }

        public Vector2 Position {
            get { return rotObj.Position; }
            set { 
                rotObj.Position = value; 
                rotBody.Position = value; 
            }
        }

        public bool Enabled {
            get { return rotObj.Enabled; }
            set {
                rotObj.Enabled = value;
                rotBody.Enabled = value;
                sfxRoll.Enabled = value;
                sfxWhoosh.Enabled = value;
                if (!value) {
                    rotObj.LinearVelocity = Vector2.Zero;
                    rotBody.LinearVelocity = Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// ResetDynamics clears velocities and forces but leaves the position alone, so callers
        /// place the object through Position.
        /// </summary>
        public void reset() {
            rotObj.ResetDynamics();
            rotBody.ResetDynamics();
            motor.MotorSpeed = speed;
            rotObj.AngularVelocity = speed;
            sfxRoll.Enabled = false;
            sfxWhoosh.Enabled = false;
        }

        public void ApplyForce(Vector2 forceVector) {
            rotObj.ApplyForce(forceVector);
        }

        public void ApplyImpulse(Vector2 impulseVector) {
            // The impulse is applied at the anchor's position, which Update keeps equal to the
            // circle's centre.
            rotObj.ApplyLinearImpulse(impulseVector, rotBody.Position);
        }

        //casts a ray and reports whether it hits a solid fixture outside category 2
        public bool castRay(World world, Vector2 v2_start, Vector2 v2_end) {
            Vector2 v2_hit_point = Vector2.Zero;
            Vector2 v2_normal = Vector2.Zero;
            bool b_ray_collides = false;

            // Sensors and Cat2 fixtures are skipped by returning -1. Any other hit returns
            // fraction, which clips the ray and sets the result to true.
            world.RayCast((fixture, point, normal, fraction) => {
                if (!fixture.IsSensor && fixture.CollisionCategories != Category.Cat2) {
                    b_ray_collides = true;
                    v2_hit_point = point;
                    v2_normal = normal;
                    return fraction;
                }
                return -1;
            }, v2_start, v2_end);
            if (b_ray_collides)
                return true;
            else
                return false;
        }

        //rotation object will pick up force on sides
        public virtual void pingContacts(World world) {
            // Side probes start diameter/2-30 pixels below the centre and reach diameter/2+60
            // pixels out; for a diameter of 96 that is 18 below and 108 across. A right-side hit
            // sets a negative motor speed and pushes left by 40, and a left-side hit does the
            // opposite. Both take effect only when reflect is true.
            if (castRay(world,
                rotObj.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * (diameter/2-30)),
                rotObj.Position + ConvertUnits.ToSimUnits(Vector2.UnitX * (diameter/2 + 60)) + ConvertUnits.ToSimUnits(Vector2.UnitY * (diameter/2-30)))
                && reflect) {
                    motor.MotorSpeed = -Math.Abs(speed);
                    rotObj.ApplyLinearImpulse(Vector2.UnitX * -40);
            }
            if (castRay(world,
                rotObj.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * (diameter/2-30)),
                rotObj.Position - ConvertUnits.ToSimUnits(Vector2.UnitX * (diameter/2 + 60)) + ConvertUnits.ToSimUnits(Vector2.UnitY * (diameter/2-30)))
                && reflect) {
                    motor.MotorSpeed = Math.Abs(speed);
                    rotObj.ApplyLinearImpulse(Vector2.UnitX * 40);
            }
            // The downward probe runs from the same start to diameter/2+180 pixels below the
            // centre, which is 228 for a diameter of 96. A hit means ground lies close below, so
            // the rolling sound plays and the whoosh stops; a miss does the reverse.
            if (castRay(world,
                rotObj.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * (diameter/2-30)),
                rotObj.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * (diameter/2 + 180)))) {
                if (!sfxRoll.Play) {
                    sfxRoll.Play = true;
                }
                sfxWhoosh.Play = false;
            } else {
                if (!sfxWhoosh.Play) {
                    sfxWhoosh.Play = true;
                }
                sfxRoll.Play = false;
            }
        }
    }
}
