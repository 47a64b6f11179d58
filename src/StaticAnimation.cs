/*
 * Animates fixed scenery sprites from one texture sheet, choosing its frames by an animation type
 * string. The constructor copies the source rectangles for that type from the shared lookup into
 * an ordered list. Update advances a timer in seconds and, for the charon type only, moves a
 * position. Draw picks frames by comparing that timer with fixed thresholds and sets it back to
 * zero at the end of each cycle. Because that wrap happens in Draw, a cycle only restarts when
 * Draw runs. reset() re-randomizes the timer and restores the starting position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;

namespace Afterdeath
{
    /// <summary>
    /// One instance per placed animation; the Random passed in is kept so reset() can give each
    /// instance its own phase again.
    /// </summary>
    public class StaticAnimation
    {
        //movement per update of the moving animation
        private Vector2 deltaPosition = new Vector2(-1, 0);

        /* List of source Tex Rectangles */
        private List<Rectangle> sourceTextureList = new List<Rectangle>();

        //elapsed time in the current animation cycle
        private float animTime;

        private int activeTexture;
        
        private int currentOrder;
        /// <summary>
        /// startPosition is the region's top-left corner; position starts there, and only the
        /// charon type moves it, by way of Update.
        /// </summary>
        private Vector2 startPosition, position;
        /// <summary>
        /// For the named types X and Y are a pixel top-left; the default type converts X and Y with
        /// ConvertUnits and treats them as a center, while Width and Height are used as pixels in
        /// every case.
        /// </summary>
        private Rectangle region;
        private List<int> order;
        private List<float> timing;

        private Dictionary<string, Rectangle> textureLookup;
        private Texture2D textureSheet;
        private SpriteEffects effects;
        private Random rand;
        private string animationType;
        /// <summary>
        /// Scratch out-parameter for the constructor's lookups; a key missing from the dictionary
        /// leaves it as default(Rectangle), which is still added to the list.
        /// </summary>
        private Rectangle sourceTexture;

        /* Constructor */
        public StaticAnimation(World world, Rectangle region, string animationType, Texture2D textureSheet, Dictionary<String, Rectangle> textureLookup, SpriteEffects effects, Random rand)
        {
            this.region = region;
            this.textureLookup = textureLookup;
            this.effects = effects;
            this.textureSheet = textureSheet;
            //start at a random time to make the fire flicker
            this.animTime = (rand.Next(100) * .15f / 80);
            this.rand = rand;
            this.animationType = animationType;
            // Builds the vector from region.X and region.Y; Width and Height play no part in the
            // position.
            startPosition = Vector2.UnitX * region.X + Vector2.UnitY * region.Y;
            position = startPosition;

            // The order of the Add calls fixes the indices Draw relies on: for the fountain, 0 to
            // 3 are the "a" tiles and 4 to 7 the "b" tiles, each set in top-left, top-right,
            // bottom-left, bottom-right order.
            switch (animationType)
            {
                case "fountain":
                    textureLookup.TryGetValue("fountain1a", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fountain2a", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fountain3a", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fountain4a", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);

                    textureLookup.TryGetValue("fountain1b", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fountain2b", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fountain3b", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fountain4b", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    break;


                case "lavafire":

                    textureLookup.TryGetValue("flame1", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("flame2", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("flame3", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);

                    break;

                case "bonfire":

                    textureLookup.TryGetValue("fire1", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fire2", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("fire3", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);

                    break;

                // Index 0 is charon1 and index 1 is charon2; Draw shows index 1 for most of the
                // cycle.
                case "charon":
                    textureLookup.TryGetValue("charon1", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    textureLookup.TryGetValue("charon2", out sourceTexture);
                    sourceTextureList.Add(sourceTexture);

                    break;

                default:
                    // Any other type string is itself the lookup key and yields a single frame,
                    // which Draw tiles over the region.
                    textureLookup.TryGetValue(animationType, out sourceTexture);
                    sourceTextureList.Add(sourceTexture);
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            // Accumulates real elapsed seconds, so frame timing does not depend on the frame rate.
            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (animationType == "charon")
            {
                // Movement is applied once per Update, so speed is per update rather than per
                // second: starting at -1 and rising by 0.05 each time, the drift stops after about
                // 20 updates; the -5 kick set in Draw takes about 100 updates to die out and moves
                // the sprite roughly 250 pixels left.
                position += deltaPosition;
                if (deltaPosition.X < 0)
                {
                    deltaPosition.X += 0.05f;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            switch (animationType)
            {
                case "fountain":

                    // Frame set "a" is shown before 0.15 s and set "b" before 0.3 s; the four
                    // tiles form a 64 by 64 block.
                    if (animTime < 0.15f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 32, 32), sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X + 32, region.Y, 32, 32), sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + 32, 32, 32), sourceTextureList[2], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X + 32, region.Y + 32, 32, 32), sourceTextureList[3], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else if (animTime < 0.3f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 32, 32), sourceTextureList[4], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X + 32, region.Y, 32, 32), sourceTextureList[5], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + 32, 32, 32), sourceTextureList[6], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X + 32, region.Y + 32, 32, 32), sourceTextureList[7], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 32, 32), sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X + 32, region.Y, 32, 32), sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + 32, 32, 32), sourceTextureList[2], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X + 32, region.Y + 32, 32, 32), sourceTextureList[3], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        // Any draw at or after 0.3 s shows set "a" and restarts the cycle, so one
                        // cycle lasts a little over 0.3 s.
                        animTime = 0;
                    }

                    break;

                case "lavafire":
                    
                    if (animTime < 0.15f)
                    {
                        // Drawn 16 pixels below the region's top, at 32 by 64.
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + 16, 32, 64),
                            sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else if ( animTime < 0.3f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + 16, 32, 64),
                            sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else if (animTime < 0.45f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + 16, 32, 64),
                            sourceTextureList[2], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else
                    {
                        // At or after 0.45 s the last frame is drawn once more before the timer
                        // wraps, so the sequence runs 0, 1, 2.
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + 16, 32, 64),
                            sourceTextureList[2], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        animTime = 0;
                    }

                    break;

                case "bonfire":

                    // Frames run 0, 1, 2, 1, each for 0.15 s, so the fire rises and falls instead
                    // of jumping back from frame 2 to frame 0.
                    if (animTime < 0.15f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 64, 64),
                            sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else if (animTime < 0.3f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 64, 64),
                            sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else if (animTime < 0.45f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 64, 64),
                            sourceTextureList[2], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else if (animTime < 0.6f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 64, 64),
                            sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else
                    {
                        // At or after 0.6 s frame 1 is drawn and the timer wraps; the next cycle
                        // starts again at frame 0.
                        spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y, 64, 64),
                            sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        animTime = 0;
                    }

                    break;
                
                case "charon":
                    // Frame 1 is held for 1.25 s, then frame 0 for 0.15 s, giving a brief change
                    // once per cycle of about 1.4 s.
                    if (animTime < 1.25f)
                    {
                        // The size is fixed at 256 by 96 and the origin comes from the moving
                        // position rather than from the region.
                        spriteBatch.Draw(textureSheet, new Rectangle((int)position.X, (int)position.Y, 256, 96),
                            sourceTextureList[1], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else if (animTime < 1.4f)
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)position.X, (int)position.Y, 256, 96),
                            sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                    else
                    {
                        spriteBatch.Draw(textureSheet, new Rectangle((int)position.X, (int)position.Y, 256, 96),
                            sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
                        animTime = 0;
                        // Each wrap gives a new leftward push that Update then eases back toward
                        // zero, so the sprite moves in steps; position only returns to its start
                        // through reset().
                        deltaPosition.X = -5;
                    }

                    break;
                default:

                    // Integer division sets the tile count: a 96 by 64 region gives 3 by 2 tiles,
                    // and a width of 70 gives only 2 columns, leaving the remainder uncovered.
                    for (int i = 0; i < region.Width / 32; i++)
                    {
                        for (int j = 0; j < region.Height / 32; j++)
                        {
                            // Farseer's ConvertUnits turns the simulation X and Y into pixels, and
                            // half the pixel size is subtracted so that point becomes the block's
                            // center; layer depth 0 here differs from the 1 used by the other
                            // types.
                            spriteBatch.Draw(textureSheet, new Rectangle(
                                (int)ConvertUnits.ToDisplayUnits(region.X) - region.Width / 2 + i * 32,
                                (int)ConvertUnits.ToDisplayUnits(region.Y) - region.Height / 2 + j * 32, 32, 32),
                                sourceTextureList[0], Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                        }
                    }
                
                    break;
            }
       }

        /* Reseting */
        public void reset()
        {
            // rand.Next(100) divided by 100 gives a start time from 0 to 0.1485 seconds.
            this.animTime = (rand.Next(100) * .15f / 100);
            // Position is restored while deltaPosition is left as it is.
            position = startPosition;
        }
    }
}
