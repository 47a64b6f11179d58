/*
 * Plays a positional sound while the player's character is inside a region taken from a tile map,
 * using a static sensor body in the physics world to detect entry and exit. The collision and
 * separation callbacks only set flags (inRegion, playing, firstRun) and record the character's
 * body. Update runs each frame and turns those flags into playback: it scales volume and pan by
 * the character's distance from the region centre, and it fades the sound out once playing is
 * cleared. Untriggered regions start on entry, while triggered ones wait for the Play property;
 * map properties can override looping and panning.
 */
namespace Afterdeath
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Audio;
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Dynamics.Contacts;
    using FuncWorks.XNA.XTiled;

    public class SFXRegion
    {
        float minVolume = 0.1f;
        float maxVolume = 1f;

        World world;
        Vector2 position;
        /// <summary>
        /// X and Y are the lowest and highest pitch chosen from when a play starts.
        /// </summary>
        Vector2 pitchRange;
        Rectangle region;

        Body body;
        Body charBody;

        SoundEffect soundEffect;
        SoundEffectInstance soundEffectInstance;

        /// <summary>
        /// Reference distance in simulation units; it turns the character's distance from the
        /// centre into the ratio used for volume and pan.
        /// </summary>
        float distance;
        float volume;

        bool enabled = true;
        bool playing;
        bool inRegion;
        bool loop;
        bool triggered;
        bool firstRun = true;
        bool pan = true;
        
        int numSFX = 1;
        int currentSFX = 1;

        Property objProp;
        string name;
        Texture2D texture;
        Random rand;

        public SFXRegion(World world, Rectangle region, String name,  Dictionary<string, Property> objectProperties, Dictionary<string, SoundEffect> soundEffectList, bool loop, bool triggered, Random rand, Vector2 pitchRange)
        {
            this.world = world;
            this.region = region;
            this.triggered = triggered;
            this.rand = rand;
            this.pitchRange = pitchRange;

            // Centre of the region in simulation units; the integer halving drops half a pixel for
            // odd sizes.
            position = new Vector2(ConvertUnits.ToSimUnits(region.X + region.Width / 2), ConvertUnits.ToSimUnits(region.Y + region.Height / 2));

            objectProperties.TryGetValue("soundloop", out objProp);

            // A soundloop property with a boolean value wins over the loop argument; pan falls
            // back to true in the same way below.
            if (objProp.AsBoolean != null)
            {
                this.loop = (bool)objProp.AsBoolean;
            }
            else
            {
                this.loop = loop;
            }

            objectProperties.TryGetValue("pan", out objProp);

            if (objProp.AsBoolean != null)
            {
                this.pan = (bool)objProp.AsBoolean;
            }
            else
            {
                this.pan = true;
            }

            // An explicit name wins; otherwise the map's name property is used, or an empty
            // string.
            if (name == null)
            {
                objectProperties.TryGetValue("name", out objProp);

                if (objProp.Value!= null)
                {
                    name = objProp.Value;
                }
                else
                {
                    name = "";
                }

            }

            this.name = name;

            // The name selects the sound from the supplied list, so it must match a key there.
            soundEffectList.TryGetValue(name, out soundEffect);

            soundEffectInstance = soundEffect.CreateInstance();

            if (this.loop)
            {
                soundEffectInstance.IsLooped = true;
            }

            // A square region becomes a circle whose radius is the full width, and that width is
            // also the distance reference. Other regions become a rectangle. Because position is
            // the centre, their distance is the larger half-size: a 200 by 100 pixel region gives
            // the sim-unit length of 100 pixels.
            if (region.Width == region.Height) // Circle
            {
                body = FarseerPhysics.Factories.BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(region.Width), 1, position);

                distance = ConvertUnits.ToSimUnits(region.Width);
            }
            else // Rectangle
            {
                body = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(region.Width), ConvertUnits.ToSimUnits(region.Height), 1, position);

                distance = Math.Max(Math.Abs(ConvertUnits.ToSimUnits(region.X) - position.X), Math.Abs(ConvertUnits.ToSimUnits(region.Y) - position.Y));
            }

            body.BodyType = BodyType.Static;
            // The body is a sensor, so it detects the character without pushing it.
            body.IsSensor = true;
            body.Restitution = 0f;
            body.Friction = 0f;
            body.OnCollision += EnableAudio;
            body.OnSeparation += OnSeparation;
            body.IsBullet = true;
        
        }

        public bool EnableAudio(Fixture fix1, Fixture fix2, Contact contact)
        {
            if (enabled && !playing)
            {
                // Only a non-sensor fixture whose body carries the tag "body" counts.
                if (!fix2.IsSensor && (string)fix2.Body.UserData != null && (string)fix2.Body.UserData == "body")
                {
                    charBody = fix2.Body;

                    // Triggered regions only mark the character as inside; playback waits for the
                    // Play setter.
                    if (!triggered)
                    {
                        playing = true;
                        firstRun = true;
                    }                   

                    inRegion = true;

                }          
            }
          

            return true;
        }

        /// <summary>
        /// Any separating fixture of a body tagged "body" clears inRegion. The playing flag stays
        /// set, and Update clears it once the instance is no longer playing.
        /// </summary>
        public virtual void OnSeparation(Fixture fix1, Fixture fix2)
        {
            if ((string)fix2.Body.UserData != null)
            {
                if ((string)fix2.Body.UserData == "body")
                {
                    inRegion = false;
                }
            }

        }

        public void Update(GameTime gameTime)
        {
          
            if (playing)
            {
                // diff is the character's distance divided by the reference distance. It is 0 at
                // the centre, 1 at the reference distance and above 1 further out.
                float diff = (float)Math.Sqrt(Math.Pow(position.X - charBody.Position.X, 2) + Math.Pow(position.Y - charBody.Position.Y, 2)) / distance;
                // Example: a diff of 0.5, music volume 0.4 and effects volume 1 give 1 - 0.5 + 0.1
                // + 0.1 = 0.7. The result is capped at the effects volume and then multiplied by
                // it again below.
                this.volume = MathHelper.Clamp((1f - diff) + 0.1f + (Global.musicVolume / 4), 0f, Global.effectsVolume);

                if (name == "lavalake")
                    volume = 0.5f * volume;

                soundEffectInstance.Volume = (volume * Global.effectsVolume);

                // If the instance is stopped while the character is outside, the play ends.
                // Inside, the sound starts once per firstRun, so a non-looping sound does not
                // repeat until firstRun is set again.
                if (soundEffectInstance.State != SoundState.Playing)
                {
                    if (!inRegion)
                    {
                        playing = false;

                        return;
                    }
                    if (firstRun)
                    {
                        // Picks a random pitch in 1% steps across pitchRange. With a range of
                        // (-0.2, 0.2) and a roll of 75, the pitch is 0.4 * 0.75 - 0.2 = 0.1.
                        soundEffectInstance.Pitch = (pitchRange.Y - pitchRange.X) * rand.Next(0, 101) / 100f + pitchRange.X;
                        soundEffectInstance.Play();
                        firstRun = false;
                        return;
                    }


                }
                else
                {
                    if (pan)
                    {
                        // Pan follows diff clamped to 0..1. It is negative when the character is
                        // to the right of the centre and positive when the character is to the
                        // left or level with it.
                        if (charBody.Position.X > position.X)
                        {
                            soundEffectInstance.Pan = (-MathHelper.Clamp(diff, 0f, 1f));

                        }
                        else
                        {
                            soundEffectInstance.Pan = (MathHelper.Clamp(diff, 0f, 1f));
                        }
                    }
                }
              
            }
            else
            {
               
                // Once playing is cleared, a still-sounding instance fades by 0.05 per Update and
                // stops below 0.05; starting from 0.3, that takes about seven updates.
                if (soundEffectInstance.State == SoundState.Playing)
                {
                    if (soundEffectInstance.Volume >= 0.05f)
                    {
                        soundEffectInstance.Volume -= 0.05f;
                    }
                    else
                    {
                        soundEffectInstance.Stop();
                    }

                }
            }

        }

        /// <summary>
        /// Moving the region also moves its sensor body, so detection stays aligned.
        /// </summary>
        public Vector2 Position { set { position = value; body.Position = value; } get { return position; } }
        /// <summary>
        /// Disabling clears all three flags. A looping sound stops at once, while a non-looping one
        /// is left to the fade in Update.
        /// </summary>
        public bool Enabled { set { enabled = value; if (!value) { inRegion = false; playing = false; firstRun = false; if (loop) soundEffectInstance.Stop(); } } get { return enabled; } }
        /// <summary>
        /// Setting true starts playback only if the character is already inside, and setting false
        /// clears playing so that Update fades the sound. Both re-arm firstRun.
        /// </summary>
        public bool Play { set { firstRun = true; if (value) { if (inRegion) playing = true; } else playing = false; } get { return playing; } }
        public bool InRegion { set { inRegion = value; } get { return inRegion; } }

    }

}
