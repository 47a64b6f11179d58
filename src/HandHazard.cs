/*
 * Places a static sensor circle tagged "death" in the physics world and draws an animated sprite
 * on it. The sprite ping-pongs through a list of textures. Update advances one texture per 0.2
 * seconds of game time, and Draw renders whichever texture Update last chose at the start
 * position.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Krypton;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Collision;
using FarseerPhysics;
using System;

namespace Afterdeath {
    public class HandHazard {
        private float animTime;
        private float animInterval;
        private int activeTexture;
        private Vector2 startPosition;

        private Body hazardBody;
        private List<Texture2D> hazardTextures;
        private Texture2D hazardTexture;
        private bool decreasing = false;
        private float rotation;
        private SpriteEffects effects;
        

        public HandHazard(World world, Vector2 startPosition, List<Texture2D> hazardTextures, float rotation, SpriteEffects effects, KryptonEngine krypton, System.Random rand, bool async) {
            this.startPosition = startPosition;
            this.hazardTextures = hazardTextures;
            // activeTexture is still 0 here, so the first texture shows until the first step.
            hazardTexture = hazardTextures[activeTexture];            
            animInterval = 0.2f;

            this.rotation = rotation;
            this.effects = effects;

            // Radius is 12 display units converted to simulation units; startPosition is used as
            // simulation units here and converted back to display units in Draw.
            hazardBody = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(12), 1f, startPosition, "death");
            hazardBody.BodyType = BodyType.Static;
            hazardBody.IsSensor = true;
            hazardBody.UserData = "death";

            // Staggers hazards with a head start of n × 0.2 / 80 for n from 0 to 99, at most
            // 0.2475 s; for n of 81 or more the first Update already passes the interval.
            if(async)
                animTime = rand.Next(100) * animInterval / 80;
                
        }

        public void Update(GameTime gameTime) {
            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // With three textures the index runs 0,1,2,1,0,1,2 and so on; time past the interval
            // is dropped at each step, so every frame lasts at least 0.2 s.
            if (animTime > animInterval) {
                if (activeTexture == hazardTextures.Count - 1) {
                    activeTexture--;
                    decreasing = true;
                    animTime = 0;
                    hazardTexture = hazardTextures[activeTexture];
                    return;
                }
                if (decreasing) {
                    if (activeTexture == 0) {
                        decreasing = false;
                        activeTexture++;
                    }else activeTexture--;
                    animTime = 0;
                    hazardTexture = hazardTextures[activeTexture];
                    return;
                }
                activeTexture++;
                animTime = 0;
                hazardTexture = hazardTextures[activeTexture];
            }
        }

        public void Draw(SpriteBatch spriteBatch) {
            // Origin (16,16) is in texture pixels, so for a 32-pixel texture it centres the
            // 32-pixel rectangle on the position and is also the rotation pivot.
            spriteBatch.Draw(hazardTexture, new Rectangle((int)ConvertUnits.ToDisplayUnits(startPosition.X), (int)ConvertUnits.ToDisplayUnits(startPosition.Y), 32, 32),
              null, Color.White, rotation, Vector2.One * 16, effects, 0.76f);
        }
    }
}
