using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics;

using FuncWorks.XNA.XTiled;
using System;

using Krypton;
using Krypton.Lights;

namespace Afterdeath {
	public class SpawnObject {

		Vector2 nudgeForce  = Vector2.UnitX * 40;

		/// <summary>
		/// Time since object was last spawned
		/// </summary>
		private float spawnTime;

		/// <summary>
		/// Delay before first spawn of this object
		/// </summary>
		private float initialDelay;

		/// <summary>
		/// Time interval between spawns
		/// </summary>
		private float spawnInterval;

		/// <summary>
		/// How many objects to create in spawn
		/// </summary>
		private int spawnCount;

		/// <summary>
		/// Use initial delay for first spawn
		/// </summary>
		private bool firstRun;

		/// <summary>
		/// For rotObject, determine whether it should reflect off terrain
		/// </summary>
		private bool reflect;

		/// <summary>
		/// Position on which to spawn object
		/// </summary>
		private Vector2 startPosition;

		/// <summary>
		/// Optional force to be applied to spawned object in this vector
		/// </summary>
		private Vector2 impulseVector;

		/// <summary>
		/// Optional instantaneous present force (narrow pressure wave)
		/// </summary>
		private Vector2 forceVector;

		/// <summary>
		/// Value which indicates type of object being spawned
		/// </summary>
		private System.Type objectType;

		/// <summary>
		/// Lookup of spawn object properties which are name-value pairs
		/// </summary>
		private Property objProp;

		/// <summary>
		/// Object class which moves according to apices set in fxml content
		/// </summary>
		private MovingObject movingObject;

		/// <summary>
		/// List of MovingObjects spanwed by this object spawner for check lookup
		/// </summary>
		private List<MovingObject> movingList = new List<MovingObject>();

		/// <summary>
		/// Object class which descends at a constant pace according to input velocity
		/// </summary>
		private Projectile projectile;

		/// <summary>
		/// List of Projectiles spanwed by this object for check lookup
		/// </summary>
		private List<Projectile> projectileList = new List<Projectile>();

		/// <summary>
		/// Walking monster object
		/// </summary>
		private Minotaur minotaur;

		/// <summary>
		/// List of Minotaurs spanwed by this object for check lookup
		/// </summary>
		private List<Minotaur> minotaurList = new List<Minotaur>();

		/// <summary>
		/// Object class which rotatates at a constant speed according to input rotation radius
		/// </summary>
		private RotationObject rotObject;

		/// <summary>
		/// List of RotationObjects spanwed by this object for check lookup
		/// </summary>
		private List<RotationObject> rotList = new List<RotationObject>();

		/// <summary>
		/// String subtype containing further specify of object to be spawned
		/// </summary>
		private string data;

		/// <summary>
		/// Source texture for static spawned objects
		/// </summary>
		private Rectangle sourceTexture1;
		private Rectangle sourceTexture2;

		/// <summary>
		/// Type string for overall and type of individual object
		/// </summary>
		private string texture;
		private string objectTypeString;

		/// <summary>
		/// Obj bounding box dimensions read from objProps
		/// </summary>
		private float width;
		private float height;
		private float diameter;

		// Spritesheet and image data
		private Dictionary<string, Rectangle> textureLookup;
		private List<Rectangle> sourceTextureList = new List<Rectangle>();
		private Texture2D commonTextureSheet;
		private Texture2D worldTextureSheet;
		private Texture2D rotObjectTexture;
		private Texture2D mLightTexture;
		private List<Texture2D> textureList;
		private int bansheeLight;
		private SpriteEffects effects;

		// Shadow and light objects to be updated during game
		private ShadowHull objectShadow;
		private List<ShadowHull> objectShadows;
		private List<Vector2> objectShadowOffsets;

		// Any random-dependent data
		private Random random;

		// Engine for creating and editing shadows and lights
		KryptonEngine krypton;

		// Light to complement to flash of lightning, which passes by which each banshee
		Light2D light;
		float minIntensity = 0.2f;
		float maxIntensity = 0.3f;
		bool decreasing = true;

		public SpawnObject(World world, Rectangle spawn, Vector2 cameraBoundMin, Vector2 cameraBoundMax, string objectTypeString, Dictionary<string, Microsoft.Xna.Framework.Audio.SoundEffect> soundEffectList, Texture2D commonTextureSheet, Texture2D worldTextureSheet, Dictionary<string, Rectangle> textureLookup, Dictionary<string, Property> objectProperties, KryptonEngine krypton, Texture2D mLightTexture, Texture2D rotObjectTexture, Random random) {

			// Get start position
			startPosition = ConvertUnits.ToSimUnits(new Vector2(spawn.X + spawn.Width / 2, spawn.Y + spawn.Height / 2));

			this.commonTextureSheet = commonTextureSheet;
			this.worldTextureSheet = worldTextureSheet;
			this.rotObjectTexture = rotObjectTexture;
			this.textureLookup = textureLookup;
			this.objectTypeString = objectTypeString;
			this.krypton = krypton;
			this.mLightTexture = mLightTexture;

            spawnTime = 0;
            firstRun = true;

			// Get initial delay, which determines the amount of time before the object is first spawned
			objectProperties.TryGetValue("initialDelay", out objProp);
			if (objProp.AsSingle != null) {
				initialDelay = (float)objProp.AsSingle;
			}
			// default value
			else {
				initialDelay = 0;
			}
            
			// Get spawn interval, which determines the amount of time between spawning this particular object, currently only one object may be spawend any one time
			objectProperties.TryGetValue("spawnInterval", out objProp);
			if (objProp.AsSingle != null) {
				spawnInterval = (float)objProp.AsSingle;
			}
			// default value
			else {
				spawnInterval = 2;
			}

			// Get spawn count, which determines the number of these objects which are spawned in quick succession
			objectProperties.TryGetValue("spawnCount", out objProp);
			if (objProp.AsInt32 != null) {
				spawnCount = objProp.AsInt32.Value;
			}
			// default value
			else {
				spawnCount = 3;
			}

			// Get vector which gives spawned object added impluse as it is initial created; should be thought of as fire from cannon
			objectProperties.TryGetValue("impulseVector.X", out objProp);
            if (objProp.AsSingle != null) {
				impulseVector.X = (float)objProp.AsSingle;
			}
			// default value
			else {
				impulseVector.X = 0;
			}                

            objectProperties.TryGetValue("impulseVector.Y", out objProp);
            if (objProp.AsSingle != null) {
                impulseVector.Y = (float)objProp.AsSingle;
            }
			// default value
            else
            {
                impulseVector.Y = 0;
            }

			// Get vector which gives spawned object added force during game; should be thought of as as wind applied to traversing object
			objectProperties.TryGetValue("forceVector.X", out objProp);
			if (objProp.AsSingle != null) {
				forceVector.X = (float)objProp.AsSingle;
			}
			// default value
			else {
				forceVector.X = 0;
			}                

            objectProperties.TryGetValue("forceVector.Y", out objProp);
            if (objProp.AsSingle != null) {
                forceVector.Y = (float)objProp.AsSingle;
            }
			// default value
            else {
                forceVector.Y = 0;
            }

			// Determine shadow lists are the same size as spawned objects. This would be unnecessary if Krypton hulls worked
			objectShadows = new List<ShadowHull>(spawnCount);

            switch (objectTypeString) {
                // Moving object which moves between apices
                case "movingObject":
					objectProperties.TryGetValue("data", out objProp);
					data = objProp.Value;    

                    for (int i = 0; i < spawnCount; i++) {
						// get specific texture value to determine sprite type prior to check instantiation. Will need to convert Xtiled values to enabled texture search during read
						objectProperties.TryGetValue("texture", out objProp);

						if (objProp.Value != null) {
							// create representative moving object and add to list of moving objects for Update
							movingObject = new MovingObject(world, spawn, null, objProp.Value, cameraBoundMin, cameraBoundMax, soundEffectList, commonTextureSheet, worldTextureSheet, textureLookup, objectProperties, mLightTexture, random);
							movingObject.setApices();
							movingObject.Enabled = false;
							movingList.Add(movingObject);

							// create representative shadows so that moving objects cast shadows when on screen
							texture = objProp.Value;

							switch (texture) {
								case "spark":
									objectShadow = ShadowHull.CreateCircle(10, 11);
									objectShadow.Position.X = movingObject.loopbody.Position.X;
									objectShadow.Position.Y = movingObject.loopbody.Position.Y - 2;
									objectShadow.Visible = false;
									objectShadows.Add(objectShadow);
                                    krypton.Hulls.Add(objectShadow);
									continue;
								case "anvil":
									objectShadow = ShadowHull.CreateCircle(23, 11);
									objectShadow.Position.X = movingObject.loopbody.Position.X;
									objectShadow.Position.Y = movingObject.loopbody.Position.Y - 9;
									objectShadow.Visible = false;
									objectShadows.Add(objectShadow);
                                    krypton.Hulls.Add(objectShadow);
									continue;
								case "star":
									objectShadow = ShadowHull.CreateCircle(11, 5);
									objectShadow.Position.X = movingObject.loopbody.Position.X;
									objectShadow.Position.Y = movingObject.loopbody.Position.Y;
									objectShadow.Visible = false;
									objectShadows.Add(objectShadow);
                                    krypton.Hulls.Add(objectShadow);
									continue;
								case "eagle":
									objectShadow = ShadowHull.CreateRectangle((Vector2.UnitX * spawn.Width) + (Vector2.UnitY * 16));
									objectShadow.Position.X = movingObject.loopbody.Position.X;
									objectShadow.Position.Y = movingObject.loopbody.Position.Y;
									objectShadow.Visible = false;
									objectShadows.Add(objectShadow);
                                    krypton.Hulls.Add(objectShadow);
									continue;
							}
							objectShadow = ShadowHull.CreateRectangle((Vector2.UnitX * spawn.Width) + (Vector2.UnitY * spawn.Height));
							objectShadow.Position.X = movingObject.loopbody.Position.X;
							objectShadow.Position.Y = movingObject.loopbody.Position.Y;
							objectShadow.Visible = false;
							objectShadows.Add(objectShadow);
                            krypton.Hulls.Add(objectShadow);
						}
						else {
							// create representative moving object and add to list of moving objects for Update
							texture = "wooden_raft";
							movingObject = new MovingObject(world, spawn, null, texture, cameraBoundMin, cameraBoundMax, soundEffectList, commonTextureSheet, worldTextureSheet, textureLookup, objectProperties, mLightTexture, random);
							movingObject.setApices();
							movingObject.Enabled = false;
							movingList.Add(movingObject);

							// create representative shadows so that moving objects cast shadows when on screen
							objectShadow = ShadowHull.CreateRectangle((Vector2.UnitX * spawn.Width) + (Vector2.UnitY * spawn.Height));
							objectShadow.Position.X = movingObject.loopbody.Position.X;
							objectShadow.Position.Y = movingObject.loopbody.Position.Y;
							objectShadow.Visible = false;
							objectShadows.Add(objectShadow);
                            krypton.Hulls.Add(objectShadow);
						}
                    }

                    break;

                // Projectile which moves at linear velocity toward target
                case "projectile":
					// Static texture types are available from the world sprite sheet, while moving objects are from common sprite sheet
					objectProperties.TryGetValue("data", out objProp);
					if (objProp.Value != null) {
						switch (objProp.Value) {
							case "arrows":
								textureLookup.TryGetValue("arrows", out sourceTexture1);
								sourceTextureList.Add(sourceTexture1);
								break;
							case "candy":
								// randomize type
									textureLookup.TryGetValue("candy" + random.Next(1, 7).ToString(), out sourceTexture1);
								sourceTextureList.Add(sourceTexture1);
								break;
							case "volcanic_boulder":
								textureLookup.TryGetValue("volcanic_boulder", out sourceTexture1);
								sourceTextureList.Add(sourceTexture1);
								textureLookup.TryGetValue("flame1", out sourceTexture1);
								sourceTextureList.Add(sourceTexture1);
								textureLookup.TryGetValue("flame2", out sourceTexture1);
								sourceTextureList.Add(sourceTexture1);
								textureLookup.TryGetValue("flame3", out sourceTexture1);
								sourceTextureList.Add(sourceTexture1);
								break;
							default:
								textureLookup.TryGetValue(objProp.Value, out sourceTexture1);
								sourceTextureList.Add(sourceTexture1);
								break;
						}
					}
					else {
						textureLookup.TryGetValue("boulder", out sourceTexture1);
						sourceTextureList.Add(sourceTexture1);
						objProp.Value = "boulder";
					}

                    for (int i = 0; i < spawnCount; i++) {
                        
                        projectile = new Projectile(world, new Vector2(spawn.X + spawn.Width / 2, spawn.Y + spawn.Height / 2), objProp.Value, cameraBoundMin, cameraBoundMax, soundEffectList, worldTextureSheet, sourceTextureList, objectProperties, true, random, i);
                        projectile.Enabled = false;
                        projectileList.Add(projectile);

						// create to mirror object of volume equalivent to circle bounding rect
						objectShadow = ShadowHull.CreateCircle(spawn.Height / 2, 20);
						objectShadow.Position.X = projectile.Position.X;
						objectShadow.Position.Y = projectile.Position.Y;
						objectShadow.Visible = false;
						objectShadows.Add(objectShadow);                        
                        krypton.Hulls.Add(objectShadow);

                    }

                    break;

				// Projectile with specific alternating implementation to maintain spawning of two phases
                case "banshee":
					objectProperties.TryGetValue("data", out objProp);

					if (objProp.Value != null) {
						data = objProp.Value;
					}
					else {
						data = "banshee";
					}

					textureLookup.TryGetValue("banshee", out sourceTexture1);
					sourceTextureList.Add(sourceTexture1);

					for (int i = 0; i < spawnCount; i++) {
                        projectile = new Projectile(world, new Vector2(spawn.X + spawn.Width / 2, spawn.Y + spawn.Height / 2), data, cameraBoundMin, cameraBoundMax, soundEffectList, worldTextureSheet, sourceTextureList, objectProperties, true, random);
                        projectileList.Add(projectile);

						// create to mirror object of volume equalivent to circle bounding rect
						objectShadow = ShadowHull.CreateCircle(spawn.Height / 2, 20);
						objectShadow.Position.X = projectile.Position.X;
						objectShadow.Position.Y = projectile.Position.Y;
						objectShadow.Visible = false;
						objectShadows.Add(objectShadow);
                        krypton.Hulls.Add(objectShadow);

						projectile = new Projectile(world, new Vector2(spawn.X + spawn.Width / 2, spawn.Y + spawn.Height / 2 + 32), data, cameraBoundMin, cameraBoundMax, soundEffectList, worldTextureSheet, null, objectProperties, false, random);
						projectileList.Add(projectile);

						// create to mirror object of volume equalivent to circle bounding rect
						objectShadow = ShadowHull.CreateCircle(spawn.Height / 2, 20);
						objectShadow.Position.X = projectile.Position.X;
						objectShadow.Position.Y = projectile.Position.Y;
						objectShadow.Visible = false;
						objectShadows.Add(objectShadow);
                        krypton.Hulls.Add(objectShadow);

					}

                    light = new Light2D() {
                        Texture = mLightTexture,
                        Range = 600,
                        Color = Color.Blue,
                        Intensity = .2f,
                        Angle = 4.71f,
                        X = spawn.X + spawn.Width / 2,
                        Y = spawn.Y,
                        Fov = 6.2f
                    };

                    bansheeLight = krypton.Lights.Count;
                    krypton.Lights.Add(light);

                    break;
                
                // Projectile which rotates around a point according to specified degree and rotational radius
                case "rotObject":
					// get radius from propeties dictionary
					objectProperties.TryGetValue("data", out objProp);
					data = objProp.Value;

					// get reflect from propeties dictionary
					objectProperties.TryGetValue("reflect", out objProp);
					reflect = objProp.AsBoolean != null && (bool)objProp.AsBoolean;

                    textureLookup.TryGetValue("stone", out sourceTexture1);

					for (int i = 0; i < spawnCount; i++) {
						rotObject = new RotationObject(world, new Vector2(spawn.X + spawn.Width / 2, spawn.Y + spawn.Height / 2), data, cameraBoundMin, cameraBoundMax, soundEffectList, rotObjectTexture, objectProperties, reflect, random);
						rotObject.Enabled = false;
						rotList.Add(rotObject);

						// create to mirror object of volume equalivent to circle bounding rect
						objectShadow = ShadowHull.CreateCircle(spawn.Height / 2, 20);
						objectShadow.Position.X = rotObject.Position.X;
						objectShadow.Position.Y = rotObject.Position.Y;
						objectShadow.Visible = false;
						objectShadows.Add(objectShadow);
						krypton.Hulls.Add(objectShadow);
					}

					break;
                
                // Projectile which moves and turns corners such as fence (no need to process since static collidable objects now exist)
                case "minotaur":
					for (int i = 0; i < spawnCount; i++) {
						minotaur = new Minotaur(world, new Vector2(spawn.X + spawn.Width / 2, spawn.Y + spawn.Height / 2), worldTextureSheet, textureLookup, cameraBoundMin, cameraBoundMax, krypton);
						minotaurList.Add(minotaur);
					}
                    break;
                
                case "spikedPlatform":
                    break;
            }

		}

		public void Update(GameTime gameTime) {
            switch (objectTypeString) {

                // Moving objects for Update
                case "movingObject":
					spawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    for (int i = 0; i < movingList.Count; i++) {
                        if (movingList[i].Enabled) {
							movingList[i].Update(gameTime);

							// Update shadow objects
							objectShadows[i].Position = ConvertUnits.ToDisplayUnits(movingList[i].loopbody.Position);
                        }
                    }

                    if (firstRun) {
                        if (spawnTime > initialDelay) {
							firstRun = false;

                            for (int i = 0; i < movingList.Count; i++) {
                                if (!movingList[i].Enabled) {
									movingList[i].Reset();
                                    movingList[i].Enabled = true;
									movingList[i].LevelTime = spawnTime;
                                    spawnTime = 0;
									
									// Turn on corresponding shadow
									objectShadows[i].Visible = true;

									break;
								}
							}
						}
					}
                    else if (spawnInterval != 0 && spawnTime > spawnInterval) {
                        
                        for (int i = 0; i < movingList.Count; i++) {
                            if (!movingList[i].Enabled) {
                                movingList[i].Reset();
                                movingList[i].Enabled = true;
                                movingList[i].LevelTime = spawnTime;
                                spawnTime = 0;

								// Turn on corresponding shadow
								objectShadows[i].Visible = true;

                                break;
                            }
                        }
                    }

                    break;

				// Projectile which moves fast below terrain
				case "projectile":
					spawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    for (int i = 0; i < projectileList.Count; i++) {
                        if (projectileList[i].Enabled) {
                            projectileList[i].Update(gameTime);

							// Update shadow objects
							objectShadows[i].Position = ConvertUnits.ToDisplayUnits(projectileList[i].Position);

							// Add to presently existing projectile force if it exists
							if (forceVector.Length() > 0) {
								projectileList[i].ApplyForce(forceVector);
							}
                        }
						else if (objectShadows[i].Visible) {
							objectShadows[i].Visible = false;
						}
                    }
                                       
                    if (firstRun) {
                        if (spawnTime > initialDelay) {
							spawnTime = 0;
							firstRun = false;

                            for (int i = 0; i < projectileList.Count; i++) {
                                if (!projectileList[i].Enabled) {
									projectileList[i].Position = startPosition;
									projectileList[i].Reset();
                                    projectileList[i].Enabled = true;
									objectShadows[i].Visible = true;

									if (impulseVector.Length() > 0) {
										projectileList[i].ApplyImpulse(impulseVector);
									}

                                    break;
								}
							}
						}
					}
                    else if (spawnInterval != 0 && spawnTime > spawnInterval) {
						spawnTime = 0;

                        for (int i = 0; i < projectileList.Count; i++) {
                            if (!projectileList[i].Enabled) {
                                projectileList[i].Position = startPosition;
								projectileList[i].Reset();
                                projectileList[i].Enabled = true;
								objectShadows[i].Visible = true;

								if (impulseVector.Length() > 0) {
									projectileList[i].ApplyImpulse(impulseVector);
								}

								break;
                            }
                        }
                    }

                    break;
                
                // Banshee sprite projectile
                case "banshee":
                    spawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (decreasing) {
                        if (spawnTime > spawnInterval || (spawnTime > spawnInterval / 2 && spawnTime < spawnInterval * 3 / 4)) {
                            decreasing = false;
                        }
                        if (spawnTime > (spawnInterval * 3) / 4) {
                            krypton.Lights[bansheeLight].Intensity -= .004f;
                        }
                        else {
                            if (krypton.Lights[bansheeLight].Intensity > minIntensity) {
                                krypton.Lights[bansheeLight].Intensity -= .004f;
                            }
                        }
                    }
                    else {
                        if ((spawnTime > (spawnInterval / 4) && spawnTime < spawnInterval / 2) || 
                            (spawnTime > spawnInterval * 3 / 4 && spawnTime < spawnInterval)) {
                            decreasing = true;
                        }
                        if (krypton.Lights[bansheeLight].Intensity < maxIntensity) {
                            krypton.Lights[bansheeLight].Intensity += .004f;
                        }
                    }

                    for (int i = 0; i < projectileList.Count; i += 2)
                    {
                        projectileList[i].Update(gameTime);
                        projectileList[i + 1].Update(gameTime);

                        objectShadows[i].Position = ConvertUnits.ToDisplayUnits(projectileList[i].Position) + Vector2.UnitY * 5;
                        objectShadows[i + 1].Position = ConvertUnits.ToDisplayUnits(projectileList[i + 1].Position) - Vector2.UnitY * 5;

                        // Add to presently existing projectile force if it exists
                        if (forceVector.Length() > 0)
                        {
                            projectileList[i].ApplyForce(forceVector);
                            projectileList[i + 1].ApplyForce(forceVector);
                        }

                        // rough logic for changing nudge on banshee swerving
                        if (projectileList[i].Position.X > startPosition.X + ConvertUnits.ToSimUnits(15))
                        {
                            nudgeForce = Vector2.UnitX * -80;
                        }
                        else if (projectileList[i].Position.X < startPosition.X - ConvertUnits.ToSimUnits(15))
                        {
                            nudgeForce = Vector2.UnitX * 80;
                        }

                        // nudge
                        if (projectileList[i].Position.Y < startPosition.Y - ConvertUnits.ToSimUnits(52))
                        {
                            projectileList[i].ApplyForce(nudgeForce);
                            projectileList[i + 1].ApplyForce(nudgeForce);
                        }
                    }
                    if (firstRun)
                    {
                        if (spawnTime > initialDelay)
                        {
                            spawnTime = 0;
                            firstRun = false;

                            for (int i = 0; i < projectileList.Count; i += 2)
                            {
                                if (!projectileList[i].Enabled && !projectileList[i + 1].Enabled)
                                {
                                    projectileList[i].Position = startPosition;
                                    projectileList[i].Reset();
                                    projectileList[i].Enabled = true;
                                    objectShadows[i].Visible = true;

                                    if (impulseVector.Length() > 0)
                                    {
                                        projectileList[i].ApplyImpulse(impulseVector);
                                    }

                                    projectileList[i + 1].Position = startPosition + ConvertUnits.ToSimUnits(Vector2.UnitY * 32);
                                    projectileList[i + 1].Enabled = true;
                                    projectileList[i + 1].Reset();
                                    objectShadows[i + 1].Visible = true;

                                    if (impulseVector.Length() > 0)
                                    {
                                        projectileList[i + 1].ApplyImpulse(impulseVector);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                    else if (spawnInterval != 0 && spawnTime > spawnInterval)
                    {
                        spawnTime = 0;

                        for (int i = 0; i < projectileList.Count; i += 2)
                        {
                            if (!projectileList[i].Enabled)
                            {
                                projectileList[i].Position = startPosition;
                                projectileList[i].Reset();
                                projectileList[i].Enabled = true;
                                objectShadows[i].Visible = true;

                                if (impulseVector.Length() > 0)
                                {
                                    projectileList[i].ApplyImpulse(impulseVector);
                                }

                                projectileList[i + 1].Position = startPosition + ConvertUnits.ToSimUnits(Vector2.UnitY * 32);
                                projectileList[i + 1].Enabled = true;
                                projectileList[i + 1].Reset();
                                objectShadows[i + 1].Visible = true;

                                if (impulseVector.Length() > 0)
                                {
                                    projectileList[i + 1].ApplyImpulse(impulseVector);
                                }

                                break;
                            }
                        }
                    }

                    break;

				// Rotating projectile
				case "rotObject":
					spawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    for (int i = 0; i < rotList.Count; i++) {
                        if (rotList[i].Enabled) {
                            rotList[i].Update(gameTime);

							// Update shadow objects on rotObjects which are enabled
							objectShadows[i].Position = ConvertUnits.ToDisplayUnits(rotList[i].Position);

							// Add to presently existing rotObject force if it exists
							if (forceVector.Length() > 0) {
								rotList[i].ApplyForce(forceVector);
							}
                        }
						else if (objectShadows[i].Visible) {
							objectShadows[i].Visible = false;
						}
                    }
                    if (firstRun) {
                        if (spawnTime > initialDelay) {
							spawnTime = 0;
							firstRun = false;

                            for (int i = 0; i < rotList.Count; i++) {
                                if (!rotList[i].Enabled) {
									rotList[i].Position = startPosition;
                                    rotList[i].Enabled = true;
									objectShadows[i].Visible = true;

									if (impulseVector.Length() > 0) {
										rotList[i].ApplyImpulse(impulseVector);
									}

									break;
								}
							}
						}
					}
                    else if (spawnInterval != 0 && spawnTime > spawnInterval) {
						spawnTime = 0;

                        for (int i = 0; i < rotList.Count; i++) {
                            if (!rotList[i].Enabled) {
                                rotList[i].Position = startPosition;
                                rotList[i].Enabled = true;
								objectShadows[i].Visible = true;

								if (impulseVector.Length() > 0) {
									rotList[i].ApplyImpulse(impulseVector);
								}

                                break;
                            }
                        }
                    }

                    break;

				// Specific minotaur walking monster
				case "minotaur":
					spawnTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    for (int i = 0; i < minotaurList.Count; i++) {
						minotaurList[i].Update(gameTime);
                    }

					if (firstRun && spawnTime > initialDelay) {
						spawnTime = 0;
						firstRun = false;

						for (int i = 0; i < minotaurList.Count; i++) {
							if (!minotaurList[i].Enabled) {
								minotaurList[i].enableCharacter();

								break;
							}
						}
					}

					if (!firstRun && spawnInterval != 0 && spawnTime > spawnInterval) {
						spawnTime = 0;

						for (int i = 0; i < minotaurList.Count; i++) {
							if (!minotaurList[i].Enabled) {
								minotaurList[i].enableCharacter();

								break;
							}
						}
					}

                    break;
            }
		}

		public void Draw(SpriteBatch spriteBatch) {
            switch (objectTypeString) {

                // Objects represented as physics sprites
                case "movingObject":
                    for (int i = 0; i < movingList.Count; i++) {
                        if (movingList[i].Enabled) {
                            movingList[i].Draw(spriteBatch);
                        }
                    }

                    break;

				// Objects represented as physics sprites
				case "projectile":
                    for (int i = 0; i < projectileList.Count; i++) {
                        if (projectileList[i].Enabled) {
                            projectileList[i].Draw(spriteBatch);
                        }
                    }

                    break;

                // Objects represented as physics sprites
                case "banshee":
                    for (int i = 0; i < projectileList.Count; i++) {
                        if (projectileList[i].Enabled) {
							// Stupid shortcut to not adding effect parameter from queue to texture strings
							projectileList[i].Draw(spriteBatch, 0);
                        }
                    }

                    break;

				// Specific minotaur walking monster
				case "minotaur":
					for (int i = 0; i < minotaurList.Count; i++) {
						if (minotaurList[i].Enabled) {
							minotaurList[i].Draw(spriteBatch);
						}
					}

                    break;

				// Objects represented as physics sprites
				case "rotObject":
					for (int i = 0; i < rotList.Count; i++) {
                        if (rotList[i].Enabled) {
                            rotList[i].Draw(spriteBatch);
                        }
                    }

                    break;
            }

		}

		public void Reset() {
            // Reset all objects

			// Reset spawn timer
            spawnTime = 0;
            firstRun = true;

            switch (objectTypeString) {
                case "movingObject":

					// Reset all objects
					for (int i = 0; i < movingList.Count; i++) {
						movingList[i].Reset();
                        movingList[i].Enabled = false;
                        objectShadows[i].Visible = false;
                    }

                    break;


				case "projectile":

					// Reset all objects
					for (int i = 0; i < projectileList.Count; i++) {
						projectileList[i].Position = startPosition;
						projectileList[i].Enabled = false;
						projectileList[i].Reset();
						objectShadows[i].Visible = false;
					}
					
					break;

				// Banshee sprite projectile
				case "banshee":
					for (int i = 0; i < projectileList.Count; i += 2) {
						projectileList[i].Position = startPosition;
						projectileList[i + 1].Position = startPosition + ConvertUnits.ToSimUnits(Vector2.UnitY * 32);
						projectileList[i].Enabled = false;
						projectileList[i + 1].Enabled = false;
						objectShadows[i].Visible = false;
						objectShadows[i + 1].Visible = false;
					}

                    break;				
                case "minotaur":
                    for (int i = 0; i < minotaurList.Count; i++) {
						minotaurList[i].disableCharacter();
					}

                    break;

				// Rotating projectiles
				case "rotObject":
					for (int i = 0; i < rotList.Count; i++) {
						rotList[i].reset();

                        rotList[i].Position = startPosition;
						rotList[i].Enabled = false;
						objectShadows[i].Visible = false;
					}

                    break;
            }

		}

	}
}
