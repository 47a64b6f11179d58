/*
 * Drops circular physics bodies from a fixed point at timed intervals, reusing a fixed pool of
 * three Farseer bodies. Bodies move between an idle list and an active list. Update releases one
 * idle body per interval and returns any body that leaves the vertical bounds to the idle pool.
 * Draw renders only active bodies, and resetDropHazard pulls every active body back into the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;

/*
 *  Handles Drop Hazard Object and Update Logic
 */

namespace Afterdeath
{
    public class DropHazard
    {
        private float dropTime;
        /// <summary>
        /// Seconds that must accumulate in dropTime before the next idle body is released.
        /// </summary>
        private float dropInterval;
        private Vector2 startPosition;
        /// <summary>
        /// Stored in simulation units; only its Y component is used, as the lower fall limit.
        /// </summary>
        private Vector2 cameraBoundMax;
        /// <summary>
        /// Used only as a scratch reference while the constructors build the pool.
        /// </summary>
        private Body dropHazard;
        /// <summary>
        /// Idle bodies, which are disabled and waiting to drop; index 0 is released first.
        /// </summary>
        private List<Body> hazardList = new List<Body>();
        /// <summary>
        /// Bodies currently falling, which are enabled and drawn.
        /// </summary>
        private List<Body> activeHazardList = new List<Body>();
        private Texture2D hazardTexture;

        #region Constructors

        /**
         *  Constructor Method
         * 
         *  world - farseer world to build the drop hazard in
         *  startPosition - position to drop the hazard from
         *  hazardTexture - texture to build drop hazard from
         */
        public DropHazard(World world, Vector2 startPosition, Vector2 cameraBoundMax, Texture2D hazardTexture)
        {
            this.startPosition = ConvertUnits.ToSimUnits(startPosition);
            this.cameraBoundMax = ConvertUnits.ToSimUnits(cameraBoundMax);
            this.hazardTexture = hazardTexture;

            //Initialize the drop hazard values
            dropTime = 0.0f;
            dropInterval = 2.0f;
            
            // Builds exactly three bodies, so at most three hazards are ever on screen at once.
            for (int i = 0; i < 3; i++)
            {
                //Create Drop Hazard
                dropHazard = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 5f, startPosition);
                dropHazard.UserData = "death";
                dropHazard.OnCollision += new OnCollisionEventHandler(OnHazardCollision);
                // Starts disabled so the body takes no part in the simulation until Update
                // releases it.
                dropHazard.Enabled = false;
                dropHazard.CollidesWith = Category.Cat2;

                hazardList.Add(dropHazard);
            }
            
        }

        /// <summary>
        /// Same as the first constructor, but takes a caller-chosen interval and creates bodies
        /// with density 10 rather than 5.
        /// </summary>
        public DropHazard(World world, Vector2 startPosition, Vector2 cameraBoundMax, float dropInterval, Texture2D hazardTexture)
        {
            this.startPosition = ConvertUnits.ToSimUnits(startPosition);
            this.cameraBoundMax = ConvertUnits.ToSimUnits(cameraBoundMax);
            this.hazardTexture = hazardTexture;

            //Initialize the drop hazard values
            dropTime = 0.0f;
            this.dropInterval = dropInterval;

            for (int i = 0; i < 3; i++)
            {
                //Create Drop Hazard
                dropHazard = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(15), 10f, startPosition);
                dropHazard.UserData = "death";
                dropHazard.OnCollision += new OnCollisionEventHandler(OnHazardCollision);
                dropHazard.Enabled = false;
                dropHazard.CollidesWith = Category.Cat2;

                hazardList.Add(dropHazard);
            }

        }

        #endregion

        #region Collisions
        /**
         * Make a drop hazard non-collidable once it hits the ground or another hazard
         * 
         */
        public bool OnHazardCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            // Bodies without UserData are ignored, so the hazard keeps colliding normally with
            // them.
            if (fix2.Body.UserData != null)
            {
                if (fix2.Body.UserData.Equals("ground") || fix2.Body.UserData.Equals("death") || fix2.Body.UserData.Equals("drop"))
                {
                    // Turns the hazard into a sensor so it passes through the ground and other
                    // hazards. Update and resetDropHazard clear this flag when the body is
                    // recycled.
                    fix1.IsSensor = true;
                }
            }
            // Returning true keeps the contact, so the first touch still counts as a collision.
            return true;
        }
        #endregion

        /**
         *  Update Method for Drop Hazards
         *  
         *  gameTime - game timer
         */
        public void Update(GameTime gameTime)
        {
            // The timer resets only when a body spawns. If the pool is empty, it keeps growing,
            // and the next returned body drops on the following frame.
            dropTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            //Check to see when the drop hazard needs to be spawned
            if (dropTime > dropInterval && hazardList.Count > 0)
            {
                // The position is set on each release because bodies recycled by Update keep
                // wherever they fell to.
                hazardList[0].Position = startPosition;
                hazardList[0].Enabled = true;
                hazardList[0].BodyType = BodyType.Dynamic;
                activeHazardList.Add(hazardList[0]);
                hazardList.RemoveAt(0);

                dropTime = 0.0f;
            }

            //Clean up drop hazards that fall off the world
            for (int i = 0; i < activeHazardList.Count; i++)
            {
                // Recycles a body once it is more than 20 sim units past cameraBoundMax.Y or above
                // Y = -5.
                if (activeHazardList[i].Position.Y > (cameraBoundMax.Y) + 20f || activeHazardList[i].Position.Y < -5f)
                {
                    activeHazardList[i].ResetDynamics();
                    activeHazardList[i].Enabled = false;
                    activeHazardList[i].IsSensor = false;
                    hazardList.Add(activeHazardList[i]);
                    activeHazardList.RemoveAt(i);
                    // Steps back because RemoveAt shifts the next body into slot i.
                    i--;
                }
            }
        }

        /**
         *  Method to draw the drop hazard
         *  
         *  Spritebatch - object to draw to
         */
        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < activeHazardList.Count; i++)
            {
                // A 32x32 sprite is offset by 16 pixels to centre it on the body. The body's
                // radius is 15 display units.
                spriteBatch.Draw(hazardTexture, new Rectangle((int)ConvertUnits.ToDisplayUnits(activeHazardList[i].Position.X) - 16,
                    (int)ConvertUnits.ToDisplayUnits(activeHazardList[i].Position.Y) - 16, 32, 32),
                    null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.0f);
            }
        }

        public void resetDropHazard()
        {
            this.dropTime = 0f;
            
            // Recycles every active body, clearing velocity, sensor state and position.
            while (activeHazardList.Count != 0)
            {
                activeHazardList[0].ResetDynamics();
                activeHazardList[0].Enabled = false;
                activeHazardList[0].Position = startPosition;
                activeHazardList[0].IsSensor = false;
                hazardList.Add(activeHazardList[0]);
                activeHazardList.RemoveAt(0);
            }
        }
    }

}
