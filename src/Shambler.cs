/*
 * Animates a gray background figure that shuffles back and forth within 64 pixels either side of
 * its home point. Update cycles three frames from the texture lookup, holding the last frame three
 * times as long. The figure steps 5 pixels each time frame 0 is entered or left, turning at the
 * edges, and Draw renders the current frame. The shared Random gives each figure its own start
 * offset and animation phase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;

namespace Afterdeath
{
    public class Shambler
    {
        private float animTime;
        private float animInterval;
        private int activeTexture;

        private int deltaPosition = -5;
        private Vector2 startPosition;
        private Vector2 position;
        private Rectangle sourceTexture;
        private Texture2D textureSheet;
        private SpriteEffects effects;
        private List<Rectangle> textureList = new List<Rectangle>();
        private Random rand;

        public Shambler(World world, Vector2 startPosition, Texture2D textureSheet,
            Dictionary<string, Rectangle> textureLookup, SpriteEffects effects, Random rand)
        {
            // The home point is 32 pixels above the given position, and the figure starts at a
            // random offset of -64 to 63 pixels around it.
            this.startPosition = startPosition - Vector2.UnitY*32;
            this.textureSheet = textureSheet;

            textureLookup.TryGetValue("shambler1", out sourceTexture);
            textureList.Add(sourceTexture);
            textureLookup.TryGetValue("shambler2", out sourceTexture);
            textureList.Add(sourceTexture);
            textureLookup.TryGetValue("shambler3", out sourceTexture);
            textureList.Add(sourceTexture);
            animInterval = 0.2f;

            this.effects = effects;
            position = this.startPosition + Vector2.UnitX * (rand.Next(128) - 64);

            // Flipped figures step right; unflipped ones step left.
            if (effects == SpriteEffects.FlipHorizontally)
            {
                deltaPosition = -deltaPosition;
            }

            // Random phase of 0 to 0.99 s (draw × 0.2 / 20), folded into a starting frame by
            // subtracting whole intervals at most twice. Example: a draw of 50 gives 0.5 s, which
            // becomes frame 2 with 0.1 s left over.
            animTime = (rand.Next(100) * animInterval) / 20;
            for (int i = 0; i < textureList.Count-1; i++)
            {
                if (animTime > animInterval)
                {
                    animTime -= animInterval;
                    activeTexture++;
                }
            }
            sourceTexture = textureList[activeTexture];

            // Kept so reset can draw new offsets and phases.
            this.rand = rand;
        }

        public void Update(GameTime gameTime)
        {
            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The last frame is held for three intervals (0.6 s) before returning to frame 0 with
            // a step.
            if (activeTexture == textureList.Count-1)
            {
                if (animTime > animInterval*3)
                {
                    activeTexture = 0;
                    animTime = 0;
                    sourceTexture = textureList[activeTexture];

                    position += Vector2.UnitX * deltaPosition;
                    // Past +64 the figure faces unflipped and steps left; past -64 it flips and
                    // steps right. Math.Abs sets the step's sign outright, whatever it was before.
                    if (position.X - startPosition.X > 64)
                    {
                        effects = SpriteEffects.None;
                        deltaPosition = -Math.Abs(deltaPosition);
                    }
                    else if (position.X - startPosition.X < -64)
                    {
                        effects = SpriteEffects.FlipHorizontally;
                        deltaPosition = Math.Abs(deltaPosition);
                    }
                }
            }
            else if (animTime > animInterval)
            {
                if (activeTexture == 0)
                {
                    position += Vector2.UnitX * deltaPosition;
                    if (position.X - startPosition.X > 64)
                    {
                        effects = SpriteEffects.None;
                        deltaPosition = -Math.Abs(deltaPosition);
                    }
                    else if (position.X - startPosition.X < -64)
                    {
                        effects = SpriteEffects.FlipHorizontally;
                        deltaPosition = Math.Abs(deltaPosition);
                    }
                }

                activeTexture++;
                animTime = 0;
                sourceTexture = textureList[activeTexture];
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Drawn 32 by 64 pixels with a gray tint at layer depth 1.
            spriteBatch.Draw(textureSheet,
                new Rectangle((int)position.X, (int)position.Y, 32, 64),
                sourceTexture, Color.Gray, 0, Vector2.One * 16, effects, 1.0f);
        }

        /// <summary>
        /// Picks a new random offset and a phase under 0.2 s; the current frame is left unchanged.
        /// </summary>
        public void reset()
        {
            position = startPosition + Vector2.UnitX * (rand.Next(128) - 64);
            animTime = (rand.Next(100) * animInterval) / 100;
        }
    }
}
