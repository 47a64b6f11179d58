using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

using Krypton;
using Krypton.Lights;

namespace Afterdeath
{
    /// <summary>
    /// The collectable soul of a level: a sensor with its own light. When the character touches
    /// it, it plays its sound, disappears, puts out its light and is marked collected in the
    /// player's progress. Reset puts it back for a new attempt.
    /// </summary>
    public class SoulObject
    {
        Body soulObject;
        Texture2D texture;
        float width;
        float height;
        Rectangle sourceTexture;
        int index;
        Light2D soulLight;
        SoundEffect soundEffect;

        // Set by the collision, acted on in the next Update.
        bool touched;
        bool collected;

        #region Constructors

        /// <summary>
        /// Builds the soul centred on position (pixels) and adds its light to the lights list.
        /// </summary>
        public SoulObject(World world, Vector2 position, float width, float height, Texture2D texture, Rectangle sourceTexture, int index, Texture2D lightTexture, List<Light2D> lights, SoundEffect soundEffect)
        {
            this.texture = texture;
            this.width = width; this.height = height;
            this.sourceTexture = sourceTexture;
            this.index = index;
            this.soundEffect = soundEffect;

            soulObject = BodyFactory.CreateRectangle(world,
                ConvertUnits.ToSimUnits(width), ConvertUnits.ToSimUnits(height), 1f,
                ConvertUnits.ToSimUnits(position));
            soulObject.BodyType = BodyType.Static;
            soulObject.UserData = "soul";
            soulObject.IsSensor = true; //ignore collisions with the soul object
            soulObject.CollidesWith = Category.Cat2; //only the characters can touch it
            soulObject.OnCollision += new OnCollisionEventHandler(OnSoulCollision);

            soulLight = new Light2D
            {
                Texture = lightTexture,
                Range = 150,
                Color = Color.White,
                Intensity = 0.8f,
                Angle = 0,
                X = position.X,
                Y = position.Y,
                Fov = MathHelper.TwoPi,
            };
            lights.Add(soulLight);
        }

        #endregion

        #region Collisions

        public virtual bool OnSoulCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            touched = true;
            return true;
        }

        #endregion

        /// <summary>
        /// Collects the soul once the character has touched it.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (touched && !collected)
            {
                collected = true;
                Global.playerProgress.SoulCollection.soul[index].collected = true;
                soulLight.IsOn = false;
                soundEffect.Play(Global.effectsVolume, 0f, 0f);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (collected)
                return;

            spriteBatch.Draw(texture,
                        new Rectangle(
                        (int)(ConvertUnits.ToDisplayUnits(soulObject.Position.X) - width / 2),
                        (int)(ConvertUnits.ToDisplayUnits(soulObject.Position.Y) - height / 2 + 1),
                            (int)(width), (int)(height)),
                            sourceTexture,
                            Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.1f
                        );
        }

        /// <summary>
        /// Puts the soul back for a new attempt: it shows again, its light comes back on and it is
        /// no longer marked collected.
        /// </summary>
        public void Reset()
        {
            touched = false;
            if (collected)
            {
                collected = false;
                soulLight.IsOn = true;
                Global.playerProgress.SoulCollection.soul[index].collected = false;
            }
        }

        /// <summary>
        /// The soul's index when it was collected in this attempt, else -1.
        /// </summary>
        public int Collected()
        {
            if (collected)
                return index;
            return -1;
        }
    }
}
