/*
 * Models an updraft: a rectangle in display pixels that pushes light physics bodies with a fixed
 * force, with animated rising puffs and a vent sprite at its base. Each Update casts three rays up
 * through the rectangle, applies force to matching fixtures, then moves the puffs; Draw renders
 * the puffs and vent. forceQueue records the fixtures castRay has already pushed during the
 * current update, so a fixture crossed by more than one ray is pushed only once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace Afterdeath
{
    public class DirectedForceObject
    {
        private List<Fixture> forceQueue = new List<Fixture>();
        World world;
        Microsoft.Xna.Framework.Vector2 forceVector;
        Rectangle region;
        Rectangle texture1, texture2, texture3, ventTexture;
        Texture2D textureSheet;
        SpriteEffects effects;
        List<Rectangle> poofTextureList = new List<Rectangle>();
        List<Vector2> poofPositionList = new List<Vector2>();
        List<float> poofDriftList = new List<float>();
        List<SpriteEffects> poofEffectsList = new List<SpriteEffects>();
        Random random;
        float offset;


        public DirectedForceObject(World world, Rectangle region, Microsoft.Xna.Framework.Vector2 forceVector, Boolean pulse, Texture2D textureSheet, Dictionary<string, Rectangle> textureLookup, Random random)
        {
            this.world = world;
            // The stored force is three times the given vector, and castRay multiplies it again
            // for fast-falling bodies.
            this.forceVector = forceVector * 3;
            this.region = region;
            this.textureSheet = textureSheet;
            textureLookup.TryGetValue("updraft1", out texture1);
            textureLookup.TryGetValue("updraft2", out texture2);
            textureLookup.TryGetValue("updraft3", out texture3);
            textureLookup.TryGetValue("vent", out ventTexture);
            this.random = random;

            // Creates one puff per 16 px of height plus four, stacked 16 px apart starting at the
            // top edge. A 128 px region gets 12 puffs.
            for (int i = 0; i < region.Height / 16 + 4; i++)
            {
                // random.Next(0, 24) gives 0 to 23. This single value picks the texture by thirds
                // and also sets the x offset, the flip and the drift.
                offset = random.Next(0, 24);

                if(offset < 8)
                {
                    poofTextureList.Add(texture1);
                }
                else if(offset < 16)
                {
                    poofTextureList.Add(texture2);
                }
                else
                {
                    poofTextureList.Add(texture3);
                }

                // offset is a float, so offset / 4 keeps fractions: x runs from region.X - 4 to
                // region.X + 1.75.
                poofPositionList.Add(new Vector2(region.X - 4 + offset / 4, region.Y + i * 16));

                // Lower values face left and drift left. Offset 6 gives -6/90, about -0.067 px per
                // update, while offset 20 drifts right by about 0.22 px.
                if(offset < 12)
                {
                    poofEffectsList.Add(SpriteEffects.FlipHorizontally);
                    poofDriftList.Add(-offset / 90);
                }
                else
                {
                    poofEffectsList.Add(SpriteEffects.None);
                    poofDriftList.Add(offset / 90);
                }
                
            }
        }

        public void Update(GameTime gameTime)
        {
            // Forces are applied before the puffs move; the puffs have no effect on the physics.
            pingContacts(world);

            for (int i = 0; i < poofPositionList.Count; i++)
            {
                // Each puff rises 6 px per update plus its own drift.
                poofPositionList[i] += Vector2.UnitX * poofDriftList[i] - Vector2.UnitY * 6;

                if(poofPositionList[i].Y < region.Y)
                {
                    // Once a puff passes the top, it restarts 64 px below the region's bottom
                    // edge. Here Next(0, 24) / 4 is integer division, so the x shift is 0 to 5
                    // whole pixels.
                    poofPositionList[i] = Vector2.UnitX * (region.X - 4 + random.Next(0, 24) / 4) + Vector2.UnitY * (region.Y + region.Height + 64);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < poofPositionList.Count; i++)
            {
                // Opacity is the puff's height above the top edge divided by region.Height: 1 at
                // the bottom, 0.5 halfway and 0 at the top. Layer depths 0.71 and 0.705 only order
                // the two draws if the caller's batch sorts by depth.
                spriteBatch.Draw(textureSheet, new Rectangle((int)poofPositionList[i].X, (int)poofPositionList[i].Y, 32, 64), poofTextureList[i],
                        Color.White * ((poofPositionList[i].Y - region.Y) / (float)region.Height), 0, Vector2.Zero, poofEffectsList[i], 0.71f);
            }

            spriteBatch.Draw(textureSheet, new Rectangle(region.X, region.Y + region.Height - 32, 32, 32), ventTexture,
                        Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.705f);
        }

        public void clearQueue()
        {
            forceQueue.Clear();
        }
        public bool castRay(World world, Vector2 v2_start, Vector2 v2_end)
        {
            Vector2 v2_hit_point = Vector2.Zero;
            Vector2 v2_hit_normal = Vector2.Zero;
            bool b_ray_collides = false;


            // In a Farseer ray cast, returning fr clips the ray at this hit, so only nearer
            // fixtures are reported afterwards. Returning -1 skips the fixture and the cast
            // continues.
            world.RayCast((f, p, n, fr) =>
            {

                // Only non-sensor bodies with mass under 70 and a UserData string other than
                // "ground", "wheel2" or "body" are pushed.
                if (!f.IsSensor && (String)f.Body.UserData != null && (String)f.Body.UserData != "ground" && (String)f.Body.UserData != "wheel2" && (String)f.Body.UserData != "body" && f.Body.Mass < 70)
                {

                    b_ray_collides = true;
                    v2_hit_point = p;
                    if (!forceQueue.Contains(f) && !f.IsSensor)
                    {
                        // Positive Y velocity is downward, since the rays run from the region's
                        // bottom to its top. A body falling faster than 15 gets double force and
                        // keeps 60% of its horizontal speed; otherwise it gets single force and
                        // keeps 80%.
                        if (f.Body.LinearVelocity.Y > 15f)
                        {
                            f.Body.ApplyForce(forceVector * 2f);
                            f.Body.LinearVelocity = Vector2.UnitX * f.Body.LinearVelocity.X * 0.6f + Vector2.UnitY * f.Body.LinearVelocity.Y;
                        }
                        else
                        {
                            f.Body.ApplyForce(forceVector);
                            f.Body.LinearVelocity = Vector2.UnitX * f.Body.LinearVelocity.X * 0.8f + Vector2.UnitY * f.Body.LinearVelocity.Y;
                        }
                        forceQueue.Add(f);
                    }
                
                return fr;
                }
                return -1;
            }, v2_start, v2_end);

            if (b_ray_collides == true)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Works like castRay but has no mass limit and no forceQueue check. It acts only on bodies
        /// falling faster than 15, applying triple the stored force and keeping 80% of their
        /// horizontal speed.
        /// </summary>
        public bool castRay2(World world, Vector2 v2_start, Vector2 v2_end)
        {
            Vector2 v2_hit_point = Vector2.Zero;
            Vector2 v2_hit_normal = Vector2.Zero;
            bool b_ray_collides = false;


            world.RayCast((f, p, n, fr) =>
            {

                if (!f.IsSensor && (String)f.Body.UserData != null && (String)f.Body.UserData != "ground" && (String)f.Body.UserData != "wheel2" && (String)f.Body.UserData != "body")
                {

                    b_ray_collides = true;
                    v2_hit_point = p;
                    if (!f.IsSensor)
                    {
                        if(f.Body.LinearVelocity.Y > 15f)
                        {
                            f.Body.ApplyForce(forceVector * 3f);
                            f.Body.LinearVelocity = Vector2.UnitX * f.Body.LinearVelocity.X * 0.8f + Vector2.UnitY * f.Body.LinearVelocity.Y;
                        }
                        
                        forceQueue.Add(f);
                    }
                    return fr;
                }
                return -1;
            }, v2_start, v2_end);

            if (b_ray_collides == true)
            {
                return true;
            }

            return false;
        }
        private void pingContacts(World world)
        {
            clearQueue();
            // The single | evaluates all three rays even after one hits, so bodies at the centre
            // and at both edges are all pushed. The centre ray is vertical; each edge ray starts
            // 0.1 px inside its side at the bottom and ends 0.3 px outside it at the top. Points
            // are converted from pixels to simulation units.
            if (castRay(world, ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + region.Width / 2) + Vector2.UnitY * (region.Y + region.Height)), ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + region.Width / 2) + Vector2.UnitY * (region.Y))) |
                castRay(world, ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + 0.1f) + Vector2.UnitY * (region.Y + region.Height)), ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X - 0.3f) + Vector2.UnitY * (region.Y))) |
                castRay(world, ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + region.Width - 0.1f) + Vector2.UnitY * (region.Y + region.Height)), ConvertUnits.ToSimUnits(Vector2.UnitX * (region.X + region.Width + 0.3f) + Vector2.UnitY * (region.Y))))
            {
                // After any hit the queue ends empty, and the next update also starts from
                // clearQueue.
                while (forceQueue.Count > 0)
                {
                    forceQueue.Remove(forceQueue[0]);
                }
            }
        }
    }
}
