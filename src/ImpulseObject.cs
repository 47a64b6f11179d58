/*
 * A static jump pad that, on contact, replaces the vertical velocity of a non-sensor body with a
 * fixed impulse and animates two stacked 32-pixel sprites. The constructors fill textureList with
 * two bottom frames and then two top frames, and they hook LaunchPhysicsObject to the body's
 * OnCollision event. Update must run each frame. It cycles the bottom frames, returns the top
 * sprite to its resting frame after a launch, and stores the visible area that the collision
 * handler checks before playing the launch sound. Draw renders whichever frames Update and the
 * handler last chose.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using System.Collections.Generic;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;

namespace Afterdeath
{
    public class ImpulseObject : StaticPhysicsObject
    {
        /// <summary>
        /// Impulse given to launched bodies; the shorter constructor sets it to (0, -400), purely
        /// along negative Y.
        /// </summary>
        Vector2 impulseVector;
        Vector2 position;

        FixedArray2<Vector2> contacts;
        Vector2 normal;

        /// <summary>
        /// Frames in fixed order: indices 0 and 1 are the bottom animation, 2 is the resting top
        /// frame and 3 is the launched top frame.
        /// </summary>
        List<Rectangle> textureList = new List<Rectangle>();

        float animTime;
        /// <summary>
        /// Seconds since the last launch; it stops growing once it passes animInterval, so only a
        /// collision resets it.
        /// </summary>
        float launchAnimTime;
        float animInterval;
        int activeTexture;



        Texture2D textureSheet;
        SoundEffectInstance launchSound;

        /// <summary>
        /// Copied in Update; until the first Update it is an empty rectangle, so no collision can
        /// play the sound.
        /// </summary>
        Rectangle visibleArea;

        Rectangle jumppadTexture;
        Rectangle jumppadTexture2;


 
        public ImpulseObject(World world, Vector2 position, float width, float height, Texture2D textureSheet, Dictionary<string,Rectangle> textureLookup, SoundEffect soundEffect)
            : base(world, position, width, height, textureSheet)
        {

            this.impulseVector = new Vector2(0f, -400f);
            this.position = position;

            this.textureSheet = textureSheet;

            animTime = 0f;
            launchAnimTime = 0f;
            animInterval = 0.25f;
  
            // A missing key stores an empty Rectangle rather than failing; both texture fields
            // only serve as scratch here and are reset to the first frames below.
            textureLookup.TryGetValue("jumpbottom1", out jumppadTexture);

            textureList.Add(jumppadTexture);

            textureLookup.TryGetValue("jumpbottom2", out jumppadTexture);

            textureList.Add(jumppadTexture);

            textureLookup.TryGetValue("jumptop1", out jumppadTexture2);
            textureList.Add(jumppadTexture2);

            textureLookup.TryGetValue("jumptop2", out jumppadTexture2);

            textureList.Add(jumppadTexture2);

            jumppadTexture = textureList[0];

            jumppadTexture2 = textureList[2];

            body.UserData = "jumppad";

            body.OnCollision += LaunchPhysicsObject;

            launchSound = soundEffect.CreateInstance();
            // The volume is read once here, so later changes to the global effects volume do not
            // reach this instance.
            launchSound.Volume = Global.effectsVolume;


        }  

        /// <summary>
        /// Same setup as the constructor above, except that the caller supplies the impulse.
        /// </summary>
        public ImpulseObject(World world, Vector2 position, float width, float height, Texture2D textureSheet, Dictionary<string,Rectangle> textureLookup, Vector2 impulseVector, SoundEffect soundEffect)
            : base(world, position, width, height, textureSheet)
        {

            this.impulseVector = impulseVector;
            this.position = position;
            this.textureSheet = textureSheet;

            animTime = 0f;
            launchAnimTime = 0f;
            animInterval = 0.25f;

            textureLookup.TryGetValue("jumpbottom1",out jumppadTexture);

            textureList.Add(jumppadTexture);

            textureLookup.TryGetValue("jumpbottom2", out jumppadTexture);

            textureList.Add(jumppadTexture);

            textureLookup.TryGetValue("jumptop1", out jumppadTexture2);
            textureList.Add(jumppadTexture2);

            textureLookup.TryGetValue("jumptop2", out jumppadTexture2);

            textureList.Add(jumppadTexture2);

            jumppadTexture = textureList[0];

            jumppadTexture2 = textureList[2];

            body.UserData = "jumppad";

            body.OnCollision += LaunchPhysicsObject;
            launchSound = soundEffect.CreateInstance();
            launchSound.Volume = Global.effectsVolume;

        }



        public bool LaunchPhysicsObject(Fixture fix1, Fixture fix2, Contact contact)
        {
            // Sensor fixtures are ignored entirely, so they neither launch nor start the animation
            // or sound.
            if (!fix2.IsSensor)
            {
                contact.GetWorldManifold(out normal, out contacts);

                float diff = Vector2.Dot(normal, -Vector2.UnitY);

                // Bodies tagged "wheel" are not pushed, but they still trigger the animation and
                // sound below.
                if ((string)fix2.Body.UserData != "wheel")
                {
                    // Vertical velocity is zeroed first and only X is kept, so the launch does not
                    // depend on how fast the body was moving vertically.
                    fix2.Body.LinearVelocity = Vector2.UnitX * fix2.Body.LinearVelocity.X;
                    fix2.Body.ApplyLinearImpulse(impulseVector);
                }

                jumppadTexture2 = textureList[3];

                launchAnimTime = 0f;


                // The bounds are strict, so a pad exactly on the edge of the visible area stays
                // silent. Stopping before Play restarts the sound if an earlier launch is still
                // sounding.
                if (position.X < visibleArea.X + visibleArea.Width && position.X > visibleArea.X && position.Y < visibleArea.Y + visibleArea.Height && position.Y > visibleArea.Y)
                {
                    launchSound.Stop();
                    launchSound.Play();
                }

            }

            // Returning true keeps the contact, so the pad still acts as a solid surface.
            return true;
        }

        public void Update(GameTime gameTime, Rectangle visibleArea)
        {
            this.visibleArea = visibleArea;

            animTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // With animInterval at 0.25, the bottom frame alternates 0, 1, 0, 1 about four times a
            // second; time past the interval is dropped, not carried over.
            if (animTime > animInterval)
            {
                activeTexture++;

                animTime = 0f; 

                if (activeTexture == 2)
                {
                    activeTexture = 0;

                }

                jumppadTexture = textureList[activeTexture];
            }



            // After a launch resets launchAnimTime to 0, the launched frame shows until more than
            // 0.25 s has built up, about 16 frames at 60 fps, and then the resting frame returns.
            if (launchAnimTime > animInterval)
            {
                jumppadTexture2 = textureList[2];
            }
            else
            {
                launchAnimTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Both sprites use origin (16,16) of the source region, and the top one sits 32 pixels
            // above the bottom one.
            spriteBatch.Draw(textureSheet, new Rectangle((int)position.X, (int)position.Y, 32, 32), jumppadTexture, Color.White, 0f, Vector2.One * 16, SpriteEffects.None, 0f);
            spriteBatch.Draw(textureSheet, new Rectangle((int)position.X, (int)position.Y - 32, 32, 32), jumppadTexture2, Color.White, 0f, Vector2.One * 16, SpriteEffects.None, 0f);
        }
    }
}
