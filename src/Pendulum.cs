/*
 * Builds and drives a swinging blade, swinging platform or catapult arm in a Farseer physics
 * world: a kinematic axis body hinged to a small anchor by a motorised, angle-limited revolute
 * joint, with a blade, platform or projectile body fixed to its far end. The constructor picks
 * geometry, defaults and sprite rectangles from the type string, then finishPendulum configures
 * the joint motor and limits and builds the end body. Each frame, Update runs a state machine that
 * slows, stops, pauses and reverses the motor near the limits, and keeps Krypton shadow hulls and
 * a sound region in step. Draw tiles sprites along the rotated axis using the sine and cosine that
 * Update caches. A catapult waits until a non-static body touches its arm, swings once and
 * returns, and Reset restores the starting pose and state.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using EasyStorage;
using Nuclex.Input;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using Krypton;
using Krypton.Lights;
using FuncWorks.XNA.XTiled;
using NVorbis;

namespace Afterdeath {
    public class Pendulum {
        /// <summary>
        /// Blades and platforms cycle through the four motion states. Untriggered is entered only
        /// on the catapult paths, and Triggered only from OnAxisCollision, which only a catapult
        /// subscribes to.
        /// </summary>
        enum PendulumStateEnum { LeftApex, ClockwiseMotion, RightApex, CClockwiseMotion, Untriggered, Triggered };
        enum PendulumTypeEnum { Blade, Platform, Catapult }
        PendulumStateEnum pendulumState;
        PendulumTypeEnum pendulumType;

        World world;

        /// <summary>
        /// position is the end body's starting place in simulation units, which Reset restores.
        /// normal is scratch space filled by the contact manifold in OnAxisCollision.
        /// </summary>
        Vector2 position, normal;

        /// <summary>
        /// limitAngle is the symmetric joint limit in radians. The sign of speed picks the first
        /// swing direction and its magnitude is the full motor speed. apexTime and triggerTime
        /// accumulate seconds of game time while waiting at an apex or after a trigger.
        /// </summary>
        float startAngle, limitAngle, speed, apexTime, apexDelay, axisLength, triggerTime;

        Vertices vertList;

        Body anchor, blade, axis;
        RevoluteJoint pivot, platformJoint;
        WeldJoint weldJoint;

        KryptonEngine krypton;
        /// <summary>
        /// axisShadow exists only for blades and catapults, and bladeShadow only for blades and
        /// platforms, so Update checks the type before touching either hull.
        /// </summary>
        ShadowHull axisShadow, bladeShadow;

        Texture2D textureSheet;
        Dictionary<String, Rectangle> textureLookup;
        /// <summary>
        /// Filled in a fixed order per type in the constructor; Draw reads it by index, so the
        /// order of the TryGetValue calls must match the indices used there.
        /// </summary>
        List<Rectangle> sourceTextureList = new List<Rectangle>();
        Rectangle region, sourceTexture;

        SFXRegion sfx;
        Dictionary<String, SoundEffect> soundEffectList;

        Random rand;
        Property objProp;

        FixedArray2<Vector2> contacts;

        float rotation;
        /// <summary>
        /// rotation starts at 0 and cosRotation at 1 so that Draw has zero-angle values before the
        /// axis first turns. Update recomputes both only when axis.Rotation changes.
        /// </summary>
        double sinRotation, cosRotation = 1;

        /// <summary>
        /// region is in display pixels and is converted with ConvertUnits wherever bodies are
        /// placed. pendType must be "blade", "platform" or "catapult", because finishPendulum uses
        /// pivot, which only these cases create.
        /// </summary>
        public Pendulum(World world, Rectangle region, String pendType, Dictionary<String, Property> objectProperties, Texture2D textureSheet, Dictionary<String, Rectangle> textureLookup, KryptonEngine krypton, Dictionary<String, SoundEffect> soundEffectList, Random rand) {
            this.world = world;
            this.region = region;
            this.textureSheet = textureSheet;
            this.textureLookup = textureLookup;
            this.soundEffectList = soundEffectList;
            this.rand = rand;

            this.krypton = krypton;

            startAngle = 0;

            switch (pendType) {
                case "blade":
                    pendulumType = PendulumTypeEnum.Blade;
                    anchor = BodyFactory.CreateCircle(world, 0.2f, 1);
                    // The anchor sits at the top centre of the region. For example, X=100,
                    // Width=64, Y=200 puts it at pixel (132, 200).
                    anchor.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + (region.Width / 2)) + Vector2.UnitY * region.Y);
                    axisLength = region.Height;
                    // Only whether the property holds a single-precision value is checked; when it
                    // doesn't, the type's default below is used.
                    objectProperties.TryGetValue("limitAngle", out objProp);
                    if (objProp.AsSingle.HasValue) {
                        limitAngle = (float)objProp.AsSingle;
                    } else {
                        limitAngle = 1.3744467f;
                    }
                    objectProperties.TryGetValue("apexDelay", out objProp);
                    if (objProp.AsSingle.HasValue) {
                        apexDelay = (float)objProp.AsSingle;
                    } else {
                        apexDelay = 0.6f;
                    }
                    objectProperties.TryGetValue("speed", out objProp);
                    if (objProp.AsSingle.HasValue) {
                        speed = (float)objProp.AsSingle;
                    } else {
                        speed = 14f;
                    }
                    // The axis is a 20-pixel-wide bar as tall as the region, centred half its
                    // length below the anchor so that its top end meets the anchor. With
                    // axisLength 160, its centre is 80 pixels below.
                    axis = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(20), ConvertUnits.ToSimUnits(axisLength), 5f);
                    axis.Position = anchor.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * axisLength / 2f);
                    // Hinges the axis to the anchor, so the bar swings about its top end. The
                    // motor torque set next differs per type.
                    pivot = JointFactory.CreateRevoluteJoint(world, axis, anchor, Vector2.Zero);
                    pivot.MaxMotorTorque = 22000f;

                    // The hull is built in display pixels with the same size as the bar, and
                    // Update keeps its angle and position in sync.
                    axisShadow = ShadowHull.CreateRectangle(new Vector2(20, axisLength));
                    axisShadow.Position = ConvertUnits.ToDisplayUnits(axis.Position);
                    krypton.Hulls.Add(axisShadow);

                    // Index 0 is the axis tile and index 1 is the blade sprite, as Draw expects.
                    textureLookup.TryGetValue("axis", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("blade", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    break;
                case "platform":
                    pendulumType = PendulumTypeEnum.Platform;
                    anchor = BodyFactory.CreateCircle(world, 0.2f, 1);
                    anchor.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + (region.Width / 2)) + Vector2.UnitY * region.Y);
                    // The platform's anchor is a sensor, so it gives no collision response.
                    anchor.IsSensor = true;
                    axisLength = region.Height;
                    objectProperties.TryGetValue("limitAngle", out objProp);
                    if (objProp.AsSingle.HasValue) {
                        limitAngle = (float)objProp.AsSingle;
                    } else {
                        // 3π/8 is about 1.178 radians, or 67.5 degrees either side of vertical.
                        limitAngle = (float)Math.PI * (3f / 8f);
                    }
                    // Unlike the blade, the platform's apex pause is fixed and isn't read from the
                    // properties.
                    apexDelay = 0.1f;
                    objectProperties.TryGetValue("speed", out objProp);
                    if (objProp.AsSingle.HasValue) {
                        speed = (float)objProp.AsSingle;
                    } else {
                        speed = 1.5f;
                    }
                    axis = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(20), ConvertUnits.ToSimUnits(axisLength), 5f);
                    axis.Position = anchor.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * axisLength / 2f);
                    pivot = JointFactory.CreateRevoluteJoint(world, axis, anchor, Vector2.Zero);
                    pivot.MaxMotorTorque = 50000f;

                    // Index 0 is the rope tile, and indices 1 to 4 are the four platform tiles,
                    // which Draw lays left to right.
                    textureLookup.TryGetValue("rope", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("platform1", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("platform2", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("platform3", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("platform4", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    break;
                case "catapult":
                    pendulumType = PendulumTypeEnum.Catapult;
                    anchor = BodyFactory.CreateCircle(world, 0.2f, 1);
                    // The catapult arm is horizontal, so its length comes from the region width,
                    // and its swing limit and apex pause are fixed.
                    axisLength = region.Width;
                    limitAngle = (float)Math.PI * (3f / 8f);
                    apexDelay = 0.7f;
                    objectProperties.TryGetValue("speed", out objProp);
                    if (objProp.AsSingle.HasValue) {
                        speed = (float)objProp.AsSingle;
                    } else {
                        speed = 16f;
                    }
                    // The sign of speed chooses the hinged end. A positive speed hinges the left
                    // edge of the region, and a negative one hinges the right edge. finishPendulum
                    // puts the projectile at the opposite end.
                    if (speed > 0) {
                        anchor.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * region.X + Vector2.UnitY * (region.Y + (region.Height / 2)));
                    } else {
                        anchor.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + axisLength) + Vector2.UnitY * (region.Y + (region.Height / 2)));
                    }
                    axis = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(axisLength), ConvertUnits.ToSimUnits(20), 5f);
                    // Whichever end is hinged, the arm's centre is the middle of the region at
                    // half its height.
                    axis.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + (axisLength / 2f)) + Vector2.UnitY * (region.Y + (region.Height / 2)));
                    pivot = JointFactory.CreateRevoluteJoint(world, axis, anchor, Vector2.Zero);
                    pivot.MaxMotorTorque = 100000f;

                    // The catapult is the only type that watches for contacts on its arm, which is
                    // how it gets triggered.
                    axis.OnCollision += OnAxisCollision;

                    axisShadow = ShadowHull.CreateRectangle(new Vector2(axisLength, 20));
                    axisShadow.Position = ConvertUnits.ToDisplayUnits(axis.Position);
                    krypton.Hulls.Add(axisShadow);

                    textureLookup.TryGetValue("axis", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("catapult1", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("catapult2", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("catapult3", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    break;
            }
            
            finishPendulum();
        }

        /// <summary>
        /// Shared second stage of construction; it runs after the constructor has set speed,
        /// limitAngle, axis and pivot for the chosen type.
        /// </summary>
        private void finishPendulum() {
            pivot.MotorEnabled = true;
            pivot.MotorSpeed = speed;
            // The limits are symmetric, ±limitAngle, and Update switches states when JointAngle
            // comes within 0.01 of either one.
            pivot.LowerLimit = -limitAngle;
            pivot.UpperLimit = limitAngle;
            pivot.LimitEnabled = true;
            axis.BodyType = BodyType.Kinematic;
            anchor.IgnoreCollisionWith(axis);
            axis.IgnoreCollisionWith(anchor);
            // A positive speed starts the counter-clockwise state and a negative one the clockwise
            // state. With speed zero neither branch runs, so pendulumState keeps its default,
            // LeftApex.
            if (speed > 0) {
                pendulumState = PendulumStateEnum.CClockwiseMotion;
            } else if (speed < 0) {
                pendulumState = PendulumStateEnum.ClockwiseMotion;
            }

            vertList = new Vertices();
            switch (pendulumType) {
                case PendulumTypeEnum.Blade:
                    // These four pixel points form a concave arrowhead (left tip, bottom point,
                    // right tip, centre notch), which is why they are ear-clipped into convex
                    // pieces before the polygon body is built.
                    vertList.Add(ConvertUnits.ToSimUnits(Vector2.UnitX * -64 + Vector2.UnitY * -30));
                    vertList.Add(ConvertUnits.ToSimUnits(Vector2.UnitY * 30));
                    vertList.Add(ConvertUnits.ToSimUnits(Vector2.UnitX * 64 + Vector2.UnitY * -30));
                    vertList.Add(Vector2.Zero);

                    blade = BodyFactory.CreateCompoundPolygon(world, EarclipDecomposer.ConvexPartition(vertList), 1f);
                    // The blade's origin is placed at the bottom end of the axis, matching the
                    // weld anchors, which are the axis-local point (0, axisLength/2) and the blade
                    // origin.
                    blade.Position = axis.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * axisLength / 2f);
                    // The "death" tag is also checked in OnAxisCollision. As a sensor, the blade
                    // reports overlaps without pushing bodies.
                    blade.UserData = "death";
                    blade.IsSensor = true;
                    blade.FixedRotation = false;
                    weldJoint = JointFactory.CreateWeldJoint(world, axis, blade, ConvertUnits.ToSimUnits(Vector2.UnitY * axisLength / 2f), Vector2.Zero);

                    // The same outline in display pixels, used for the blade's shadow.
                    Vector2[] bladeHull = new Vector2[]{ Vector2.UnitX * -64 + Vector2.UnitY * -30, Vector2.UnitY * 30, Vector2.UnitX * 64 + Vector2.UnitY * -30, Vector2.Zero };
                    bladeShadow = ShadowHull.CreateConvex(ref bladeHull);
                    bladeShadow.Position = ConvertUnits.ToDisplayUnits(blade.Position);
                    krypton.Hulls.Add(bladeShadow);

                    // A sound region that follows the end body. Update moves it to blade.Position
                    // every frame and sets Play when the swing turns or fires.
                    sfx = new SFXRegion(world, new Rectangle((int)blade.Position.X, (int)blade.Position.Y, 320, 320), "boulder", new Dictionary<String, Property>(), soundEffectList, false, false, rand, new Vector2(-0.5f, -0.25f));
                    break;
                case PendulumTypeEnum.Platform:
                    blade = BodyFactory.CreateRectangle(world, 3.375f, 0.75f, 1f);
                    blade.Position = axis.Position + ConvertUnits.ToSimUnits(Vector2.UnitY * axisLength / 2f);
                    // FixedRotation keeps the platform level while the axis swings, which matches
                    // Draw drawing its tiles unrotated. The "ground" tag labels it for other code
                    // that reads UserData.
                    blade.FixedRotation = true;
                    blade.Friction = float.MaxValue;
                    blade.UserData = "ground";
                    // Only the platform body collides; the rope axis is a sensor.
                    axis.IsSensor = true;
                    pivot.MotorSpeed = speed;
                    // Hinges the platform to the axis at the platform's own centre, so the
                    // platform hangs from the end of the rope while keeping its fixed rotation.
                    platformJoint = JointFactory.CreateRevoluteJoint(world, axis, blade, Vector2.Zero);
                    platformJoint.MaxMotorTorque = float.MaxValue;
                    platformJoint.MotorSpeed = 0;

                    bladeShadow = ShadowHull.CreateRectangle(new Vector2(108, 24));
                    bladeShadow.Position = ConvertUnits.ToDisplayUnits(blade.Position);
                    krypton.Hulls.Add(bladeShadow);

                    sfx = new SFXRegion(world, new Rectangle((int)blade.Position.X, (int)blade.Position.Y, 320, 320), "boulder", new Dictionary<String, Property>(), soundEffectList, false, false, rand, new Vector2(-0.5f, -0.25f));
                    break;
                case PendulumTypeEnum.Catapult:
                    // The projectile is a circle with a 20-pixel radius.
                    blade = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(20), 0.5f);
                    // The projectile is placed at the end opposite the anchor. A negative speed
                    // hinges the right end, so the projectile goes at the left edge and is welded
                    // at -axisLength/2 along the arm. A positive speed mirrors this.
                    if (speed < 0) {
                        blade.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * region.X + Vector2.UnitY * (region.Y + (region.Height / 2)));
                        weldJoint = JointFactory.CreateWeldJoint(world, axis, blade, -ConvertUnits.ToSimUnits(Vector2.UnitX * axisLength / 2f), Vector2.Zero);
                    } else {
                        blade.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + axisLength) + Vector2.UnitY * (region.Y + (region.Height / 2)));
                        weldJoint = JointFactory.CreateWeldJoint(world, axis, blade, ConvertUnits.ToSimUnits(Vector2.UnitX * axisLength / 2f), Vector2.Zero);
                    }

                    sfx = new SFXRegion(world, new Rectangle((int)blade.Position.X, (int)blade.Position.Y, 320, 320), "boulder", new Dictionary<String, Property>(), soundEffectList, false, true, rand, new Vector2(-0.5f, -0.25f));

                    // This overrides the direction chosen above, so a catapult always starts at
                    // rest and waits for a trigger.
                    pendulumState = PendulumStateEnum.Untriggered;
                    break;
            }
            // The end body is kinematic for every type, and the pair of ignore calls stops the end
            // body and the axis from colliding with each other.
            blade.BodyType = BodyType.Kinematic;
            position = blade.Position;
            blade.IgnoreCollisionWith(axis);
            axis.IgnoreCollisionWith(blade);
        }

        /// <summary>
        /// Farseer contact callback for the catapult arm, where fix2 is the other body's fixture;
        /// returning false cancels the contact. While the arm is at rest, touching it with a
        /// non-static body not tagged "death" arms the trigger. While it moves, a contact whose
        /// normal is within 0.05 of vertical and points down the screen turns the arm into a
        /// "death" sensor. For example, a normal of (0, 1) gives a dot product of 0 and is
        /// cancelled, while (0.1, 0.995) gives 0.1 and leaves the arm solid.
        /// </summary>
        public bool OnAxisCollision(Fixture fix1, Fixture fix2, FarseerPhysics.Dynamics.Contacts.Contact contact) {
            // Contacts with sensors are ignored entirely and always return true.
            if (!fix2.IsSensor) {
                if (pendulumState != PendulumStateEnum.Untriggered) {
                    contact.GetWorldManifold(out normal, out contacts);
                    float dotProd = Math.Abs(Vector2.Dot(normal, -Vector2.UnitX));
                    if (dotProd <= 0.05f && normal.Y > 0) {
                        axis.IsSensor = true;
                        axis.UserData = "death";
                        return false;
                    } else {
                        axis.IsSensor = false;
                    }
                } else {
                    if (fix2.Body.BodyType != BodyType.Static && (String)fix2.Body.UserData != "death") {
                        pendulumState = PendulumStateEnum.Triggered;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sound and shadows are synced first, then the state machine adjusts the motor, then the
        /// sine and cosine used by Draw are refreshed. Draw therefore reflects the rotation as of
        /// the last Update.
        /// </summary>
        public void Update(GameTime gameTime) {
            sfx.Position = blade.Position;
            sfx.Update(gameTime);
            if (pendulumType != PendulumTypeEnum.Platform) {
                axisShadow.Angle = axis.Rotation;
                axisShadow.Position = ConvertUnits.ToDisplayUnits(axis.Position);
            }
            if (pendulumType != PendulumTypeEnum.Catapult) {
                bladeShadow.Angle = blade.Rotation;
                bladeShadow.Position = ConvertUnits.ToDisplayUnits(blade.Position);
            }
            switch (pendulumState) {
                // Positive motor speed makes the joint angle grow. Within 0.01 of the upper limit,
                // the motor stops and the apex pause begins.
                case PendulumStateEnum.CClockwiseMotion:
                    if (pivot.JointAngle >= limitAngle - 0.01f) {
                        pivot.MotorSpeed = 0;
                        pendulumState = PendulumStateEnum.RightApex;
                    } else if (pendulumType == PendulumTypeEnum.Catapult && speed < 0 && pivot.JointAngle < 0.01f) {
                        pivot.MotorSpeed = 0;
                        pendulumState = PendulumStateEnum.Untriggered;
                    } else {
                        switch (pendulumType) {
                            case PendulumTypeEnum.Blade:
                                // The blade clamps to one-eighth speed past half the limit. With
                                // speed 14, the motor drops to 1.75 once the angle exceeds
                                // limitAngle/2.
                                if (pivot.MotorSpeed > Math.Abs(speed) / 8 && pivot.JointAngle > limitAngle / 2) {
                                    pivot.MotorSpeed = Math.Abs(speed) / 8;
                                }
                                break;
                            case PendulumTypeEnum.Platform:
                                // The platform ramps down gradually instead: past 65% of the
                                // limit, it loses speed/32 each frame until it reaches speed/8.
                                // With speed 1.5, it steps by 0.046875 from 1.5 down to 0.1875
                                // over 28 frames.
                                if (pivot.MotorSpeed > Math.Abs(speed) / 8 && pivot.JointAngle > limitAngle * 0.65f) {
                                    pivot.MotorSpeed -= Math.Abs(speed) / 32;
                                }
                                break;
                        }
                    }
                    break;
                case PendulumStateEnum.RightApex:
                    // The motor waits apexDelay seconds, then ramps toward -|speed| by speed/32
                    // per frame. With speed 14, that is 0.4375 per frame over 32 frames before the
                    // sound plays and the clockwise state starts. apexTime is cleared only once
                    // the ramp ends.
                    apexTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (apexTime > apexDelay) {
                        if (pivot.MotorSpeed > -Math.Abs(speed)) {
                            pivot.MotorSpeed -= Math.Abs(speed) / 32;
                        } else {
                            sfx.Play = true;
                            apexTime = 0;
                            pendulumState = PendulumStateEnum.ClockwiseMotion;
                        }
                    }
                    break;
                case PendulumStateEnum.ClockwiseMotion:
                    // Mirror of the counter-clockwise case: the motor stops and enters the left
                    // apex within 0.01 of the lower limit.
                    if (pivot.JointAngle <= -limitAngle + 0.01f) {
                        pivot.MotorSpeed = 0;
                        pendulumState = PendulumStateEnum.LeftApex;
                    } else if (pendulumType == PendulumTypeEnum.Catapult && speed > 0 && pivot.JointAngle < 0.01f) {
                        pivot.MotorSpeed = 0;
                        pendulumState = PendulumStateEnum.Untriggered;
                    } else {
                        switch (pendulumType) {
                            case PendulumTypeEnum.Blade:
                                if (pivot.MotorSpeed < -Math.Abs(speed) / 8 && pivot.JointAngle < -limitAngle / 2) {
                                    pivot.MotorSpeed = -Math.Abs(speed) / 8;
                                }
                                break;
                            case PendulumTypeEnum.Platform:
                                if (pivot.MotorSpeed < -Math.Abs(speed) / 8 && pivot.JointAngle < -limitAngle * 0.65f) {
                                    pivot.MotorSpeed += Math.Abs(speed) / 32;
                                }
                                break;
                        }
                    }
                    break;
                case PendulumStateEnum.LeftApex:
                    // Mirror of the right apex, ramping up to +|speed| after the pause. A catapult
                    // plays no sound here. It keeps the motor running until the arm has swung back
                    // above -0.01, then rearms.
                    apexTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (apexTime > apexDelay) {
                        if (pivot.MotorSpeed < Math.Abs(speed)) {
                            pivot.MotorSpeed += Math.Abs(speed) / 32;
                        } else {
                            if (pendulumType != PendulumTypeEnum.Catapult) {
                                sfx.Play = true;
                                apexTime = 0;
                                pendulumState = PendulumStateEnum.CClockwiseMotion;
                            } else if (pivot.JointAngle > -0.01f) {
                                apexTime = 0;
                                pendulumState = PendulumStateEnum.Untriggered;
                            }
                        }
                    }
                    break;
                case PendulumStateEnum.Untriggered:
                    // Holds the motor still every frame while waiting, so the arm doesn't drift.
                    pivot.MotorSpeed = 0;
                    break;
                case PendulumStateEnum.Triggered:
                    // The swing starts half a second after the trigger: the sound plays and the
                    // motor runs at full speed in the direction of its sign.
                    triggerTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (triggerTime > 0.5f) {
                        sfx.Play = true;
                        pivot.MotorSpeed = speed;
                        if (speed > 0) {
                            pendulumState = PendulumStateEnum.CClockwiseMotion;
                        } else if (speed < 0) {
                            pendulumState = PendulumStateEnum.ClockwiseMotion;
                        }
                        triggerTime = 0;
                    }
                    break;
            }
            // The trigonometry is recomputed only when the angle has changed.
            if (axis.Rotation != rotation) {
                rotation = axis.Rotation;
                sinRotation = Math.Sin(axis.Rotation);
                cosRotation = Math.Cos(axis.Rotation);
            }
        }

        /// <summary>
        /// Chain tiles are 32 pixels square but spaced 31 apart, so neighbours overlap by one
        /// pixel. There are ceil(axisLength/32) of them; an axis of 160 pixels gives five. Each
        /// tile's corner is the axis centre plus the local offset (-16, x*31 - axisLength/2 + 16)
        /// rotated by the cached sine and cosine. The tile is then drawn rotated about that corner.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch) {
            switch (pendulumType) {
                case PendulumTypeEnum.Blade:
                    for (int x = 0; x < axisLength / 32f; x++) {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * -16f - sinRotation * ((x * 31) - (axisLength / 2) + 16)), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * ((x * 31) - (axisLength / 2) + 16) + sinRotation * -16f), 32, 32), sourceTextureList[0], Color.White, axis.Rotation, Vector2.Zero, SpriteEffects.None, 0.701f);
                    }
                    // The 128×64 blade sprite is drawn with origin (64, 35) so that it centres on
                    // the blade body and turns with it.
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(blade.Position.X), (int)ConvertUnits.ToDisplayUnits(blade.Position.Y), 128, 64), sourceTextureList[1], Color.White, blade.Rotation, Vector2.UnitX * 64 + Vector2.UnitY * 35, SpriteEffects.None, 0.7f);
                    break;
                case PendulumTypeEnum.Platform:
                    // Two rope columns are drawn 26 pixels either side of the rotated chain line
                    // and 8 pixels lower. These offsets are added in screen space, after the
                    // rotation.
                    for (int x = 0; x < axisLength / 32f; x++) {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * -16f - sinRotation * (x * 31 - (axisLength / 2)) - 26), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * (x * 31 - (axisLength / 2)) + sinRotation * -16f + 8), 32, 32), sourceTextureList[0], Color.White, axis.Rotation, Vector2.Zero, SpriteEffects.None, 0.701f);
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * -16f - sinRotation * (x * 31 - (axisLength / 2)) + 26), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * (x * 31 - (axisLength / 2)) + sinRotation * -16f + 8), 32, 32), sourceTextureList[0], Color.White, axis.Rotation, Vector2.Zero, SpriteEffects.None, 0.701f);
                    }
                    // The four platform tiles are drawn unrotated, from 64 pixels left of the body
                    // centre to 32 right, and 12 pixels above it.
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(blade.Position.X) - 64, (int)ConvertUnits.ToDisplayUnits(blade.Position.Y) - 12, 32, 32), sourceTextureList[1], Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.7f);
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(blade.Position.X) - 32, (int)ConvertUnits.ToDisplayUnits(blade.Position.Y) - 12, 32, 32), sourceTextureList[2], Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.7f);
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(blade.Position.X), (int)ConvertUnits.ToDisplayUnits(blade.Position.Y) - 12, 32, 32), sourceTextureList[3], Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.7f);
                    spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(blade.Position.X) + 32, (int)ConvertUnits.ToDisplayUnits(blade.Position.Y) - 12, 32, 32), sourceTextureList[4], Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.7f);
                    break;
                case PendulumTypeEnum.Catapult:
                    // With the hinge on the left, the axis tiles run along the arm, turned a
                    // quarter turn to lie along it. The loop stops one tile short so that the last
                    // two slots, at axisLength/32 - 2 and - 1, get the two cup pieces. The 192×128
                    // base is drawn unrotated at a fixed spot on the region.
                    if (speed > 0) {
                        for (int x = 0; x < axisLength / 32f - 1; x++) {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * ((x * 31) - (axisLength / 2) + 32) - sinRotation * -16f), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * -16f + sinRotation * ((x * 31) - (axisLength / 2) + 32)), 32, 32), sourceTextureList[0], Color.White, axis.Rotation + (float)(Math.PI / 2), Vector2.Zero, SpriteEffects.None, 0.701f);
                        }
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * (((axisLength / 32f - 2) * 31) - (axisLength / 2) + 32) - sinRotation * -16f), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * -16f + sinRotation * (((axisLength / 32f - 2) * 31) - (axisLength / 2) + 32)), 32, 32), sourceTextureList[1], Color.White, axis.Rotation, Vector2.Zero, SpriteEffects.None, 0.7f);
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * (((axisLength / 32f - 1) * 31) - (axisLength / 2) + 32) - sinRotation * -16f), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * -16f + sinRotation * (((axisLength / 32f - 1) * 31) - (axisLength / 2) + 32)), 32, 32), sourceTextureList[2], Color.White, axis.Rotation, Vector2.Zero, SpriteEffects.None, 0.7f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X - 4, region.Y - 63, 192, 128), sourceTextureList[3], Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.7f);
                    } else {
                        // With the hinge on the right, everything is mirrored: the loop skips slot
                        // 0, and the cup pieces and base are flipped horizontally, with the base
                        // drawn at the region's right end.
                        for (int x = 1; x < axisLength / 32f; x++) {
                            spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * ((x * 31) - (axisLength / 2) + 32) - sinRotation * -16f), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * -16f + sinRotation * ((x * 31) - (axisLength / 2) + 32)), 32, 32), sourceTextureList[0], Color.White, axis.Rotation + (float)(Math.PI / 2), Vector2.Zero, SpriteEffects.None, 0.701f);
                        }
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * (-16f - (axisLength / 2) + 32) - sinRotation * -16f), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * -16f + sinRotation * (-16f - (axisLength / 2) + 32)), 32, 32), sourceTextureList[1], Color.White, axis.Rotation, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.7f);
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(ConvertUnits.ToDisplayUnits(axis.Position.X) + cosRotation * (-47f - (axisLength / 2) + 32) - sinRotation * -16f), (int)(ConvertUnits.ToDisplayUnits(axis.Position.Y) + cosRotation * -16f + sinRotation * (-47f - (axisLength / 2) + 32)), 32, 32), sourceTextureList[2], Color.White, axis.Rotation, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.7f);
                        spriteBatch.Draw(textureSheet, new Rectangle((int)(region.X + axisLength - 188f), region.Y - 63, 192, 128), sourceTextureList[3], Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0.7f);
                    }
                    break;
            }
        }

        /// <summary>
        /// The motor is disabled while both bodies are stopped and moved back. The end body returns
        /// to its saved start, and the axis returns to the centre of the region, where the
        /// constructor placed it, with zero rotation. The motor is then re-enabled at full speed. A
        /// catapult also loses its "death" tag and sensor state and goes back to waiting, and
        /// Update then holds its motor at zero. Blades and platforms restart in the direction of
        /// the sign of speed.
        /// </summary>
        public void Reset() {
            triggerTime = 0;
            pivot.MotorEnabled = false;
            pivot.ReferenceAngle = 0;
            axis.AngularVelocity = 0;
            axis.LinearVelocity = Vector2.Zero;
            blade.AngularVelocity = 0;
            blade.LinearVelocity = Vector2.Zero;
            blade.Position = position;
            axis.Position = ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + (region.Width / 2)) + Vector2.UnitY * (region.Y + (region.Height / 2)));
            axis.Rotation = 0;
            pivot.MotorEnabled = true;
            pivot.MotorSpeed = speed;
            apexTime = 0;
            if (pendulumType == PendulumTypeEnum.Catapult) {
                pendulumState = PendulumStateEnum.Untriggered;
                axis.IsSensor = false;
                axis.UserData = "";
            } else {
                if (speed > 0) {
                    pendulumState = PendulumStateEnum.CClockwiseMotion;
                } else if (speed < 0) {
                    pendulumState = PendulumStateEnum.ClockwiseMotion;
                }
            }
        }
    }
}
