/*
 * Animates a looping viking duel hazard: a four-step cycle over three sprite regions that, on each
 * step, moves a static sensor sword and axe tagged "death" and their Krypton shadow hulls to that
 * step's offset and angle from the start point. The constructor builds the bodies, hulls, sprite
 * regions and a sound region and picks a random starting phase; Update advances the step by
 * elapsed time and triggers the clash sound, and Draw renders the current region.
 */
using System;
using System.Collections.Generic;
using Krypton;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FuncWorks.XNA.XTiled;

namespace Afterdeath
{
    public class VikingHazard
    {
        // Animation
        float animTime;
        int activeTexture;
        /// <summary>
        /// Maps steps 0, 1, 2, 3 to sprite regions 0, 1, 2, 1; every other array here is indexed by
        /// step.
        /// </summary>
        int[] order = new[] { 0, 1, 2, 1 };
        float[] timing = new[] { 0.15f, 0.15f, 0.20f, 0.15f };
        /// <summary>
        /// Offsets are in sim units and are added to the sim-unit start position; rotations are in
        /// radians.
        /// </summary>
        Vector2[] swordPosition = new[] { new Vector2(0.14f, .63f), new Vector2(1.09f, .78f), new Vector2(1.76f, 1.05f), new Vector2(1.09f, 0.78f) };
        float[] swordRotation = new[] { -.3316f, 0f, 0.2443f, 0f };
        Vector2[] axePosition = new[] { new Vector2(3.22f, .73f), new Vector2(2.78f, .86f), new Vector2(2.48f, 1.13f), new Vector2(2.78f, .86f) };
        float[] axeRotation = new[] { .8552f, .0698f, -.6458f, .0698f };

        // Starting Position in SimUnits
        Vector2 startPosition;
        Body sword;
        Body axe;
        Texture2D textureSheet;
        Dictionary<string, Rectangle> textureLookup;

        Rectangle sourceTexture;
        List<Rectangle> sourceTextureList = new List<Rectangle>();

        // Effects
        SpriteEffects effects;

        // Random
        Random rand;

        // Engine
        KryptonEngine krypton;
        int swordHullNumber;
        int axeHullNumber;

        // Sound FX
        SFXRegion sfx;

        public VikingHazard(World world, Vector2 startPosition, Texture2D textureSheet, Dictionary<string, Rectangle> textureLookup, SpriteEffects effects, KryptonEngine krypton, Random rand, Dictionary<String, SoundEffect> soundEffectList)
        {
            // Sound region is a 400 by 400 display-unit square centred on the display-unit start
            // position, before that position is converted to sim units below.
            sfx = new SFXRegion(world, new Rectangle((int)startPosition.X - 200, (int)startPosition.Y - 200, 400, 400), "swords", new Dictionary<string, Property>(), soundEffectList, false, true, rand, new Vector2(-0.3f, 0.3f));

            this.startPosition = ConvertUnits.ToSimUnits(startPosition);
            this.textureLookup = textureLookup;
            this.effects = effects;
            this.krypton = krypton;

            activeTexture = 0;
            this.textureSheet = textureSheet;
            // Random phase in 0 to 0.65 seconds, the length of one full cycle. The loop consumes
            // step durations from it: e.g. Next gives 50, phase 0.3283, minus 0.15 twice leaves
            // 0.0283 at step 2, which is under that step's 0.20.
            animTime = rand.Next(100) * 0.65f / 99.0f;

            for (int i = 0; i < order.Length - 1; i++)
            {
                if (animTime > timing[i])
                {
                    animTime -= timing[i];
                    if (activeTexture < order.Length - 1)
                        activeTexture++;
                }
            }

            this.rand = rand;

            // Sensor bodies report overlaps without colliding; both carry "death" as user data and
            // start at step 0's pose.
            sword = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(2), ConvertUnits.ToSimUnits(26), 1f, this.startPosition + swordPosition[0], "death");
            sword.BodyType = BodyType.Static;
            sword.IsSensor = true;
            sword.Rotation = swordRotation[0];
            sword.UserData = "death";

            ShadowHull swordHull = ShadowHull.CreateRectangle(new Vector2(2, 26));
            swordHull.Position = ConvertUnits.ToDisplayUnits(this.startPosition + swordPosition[0]);
            swordHull.Angle = swordRotation[0];
            // Hull index is the list count before Add, so later updates find this hull by its
            // position in krypton.Hulls.
            swordHullNumber = krypton.Hulls.Count;
            krypton.Hulls.Add(swordHull);


            axe = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(2), ConvertUnits.ToSimUnits(47), 1f, this.startPosition + axePosition[0], "death");
            axe.BodyType = BodyType.Static;
            axe.IsSensor = true;
            axe.Rotation = axeRotation[0];
            axe.UserData = "death";

            ShadowHull axeHull = ShadowHull.CreateRectangle(new Vector2(2, 47));
            axeHull.Position = ConvertUnits.ToDisplayUnits(this.startPosition + axePosition[0]);
            axeHull.Angle = axeRotation[0];
            axeHullNumber = krypton.Hulls.Count;
            krypton.Hulls.Add(axeHull);


            // A missing name adds a default Rectangle to the list.
            textureLookup.TryGetValue("viking_duel1_1", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            textureLookup.TryGetValue("viking_duel1_2", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
            textureLookup.TryGetValue("viking_duel1_3", out sourceTexture);
            sourceTextureList.Add(sourceTexture);
        }

        public void Update(GameTime gameTime)
        {
            animTime += (float) gameTime.ElapsedGameTime.TotalSeconds;
            
            // Steps advance when time in the current step passes its duration; animTime resets to
            // zero, so any overshoot is dropped, and after step 3 the cycle wraps to 0.
            if (animTime > timing[activeTexture])
            {
                // Change active texture
                if (activeTexture < order.Length - 1)
                {
                    activeTexture++;
                    // Entering step 2 sets the sound region to play.
                    if (activeTexture == 2)
                        sfx.Play = true;
                }
                else
                    activeTexture = 0;
                animTime = 0;

                // Change sword position
                sword.Rotation = swordRotation[activeTexture];
                // Body and hull are moved together so collisions and shadows match the drawn
                // frame.
                sword.Position = startPosition + swordPosition[activeTexture];
                krypton.Hulls[swordHullNumber].Position = ConvertUnits.ToDisplayUnits(startPosition + swordPosition[activeTexture]);
                krypton.Hulls[swordHullNumber].Angle = swordRotation[activeTexture];

                axe.Rotation = axeRotation[activeTexture];
                axe.Position = startPosition + axePosition[activeTexture];
                krypton.Hulls[axeHullNumber].Position = ConvertUnits.ToDisplayUnits(startPosition + axePosition[activeTexture]);
                krypton.Hulls[axeHullNumber].Angle = axeRotation[activeTexture];
            }

            // Sound region is updated every call, not only on step changes.
            sfx.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Top-left of a fixed 128 by 96 display rectangle sits at the start point; the region
            // comes through order, at layer depth 0.72.
            spriteBatch.Draw(textureSheet, new Rectangle((int)ConvertUnits.ToDisplayUnits(startPosition.X), (int)ConvertUnits.ToDisplayUnits(startPosition.Y), 128, 96), sourceTextureList[order[activeTexture]], Color.White, 0, Vector2.Zero, effects, 0.72f);
        }
    }
}
