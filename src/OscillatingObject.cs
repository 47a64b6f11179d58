/*
 * Draws a strip of animated water over a rectangular map region. When the deathable property is
 * set, it also adds a static sensor tagged death, which the player's collision handler treats as a
 * kill. Settings come from the map object's properties, with defaults, and frames come from the
 * texture lookup. DrawBack draws the back layer and is the only place the shared counter oscCount
 * advances: it runs from 0 to 31, and increase flips at each wrap. DrawFore reads both values to
 * scroll and bob the front layers, so the animation moves one step per DrawBack call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

using System.Collections.Generic;
using FuncWorks.XNA.XTiled;

namespace Afterdeath
{
   public class OscillatingObject
   {
       private World world;
       private float apexTime;
       private float apexDelay;
       private float speed;
       private float height;
       private float width;
       private float length;
       private float dropTime;
       private float delayTime;
       private bool deathable;
       private bool increase = true;
       private Vector2 startPosition;
       private Vector2 lowerApex;
       private Vector2 upperApex;

       private Rectangle back1;
       private Rectangle back2;
       private Rectangle fore1;
       private Rectangle fore2;
       private int oscCount;

       private Vector2 origin;
       private Vector2 direction;
       public PhysicsObject loopbody;
       private SoundEffectInstance collisionSound;
       private Property objProp;
       private Texture2D textureSheet;
       private Dictionary<string, Rectangle> textureLookup;

       public OscillatingObject(World world, Rectangle region, string data, SoundEffect soundEffect, Texture2D textureSheet,
           Dictionary<string, Rectangle> textureLookup, Dictionary<string, Property> objectProperties)
       {
           origin.X = region.X;
           origin.Y = region.Y;
           this.world = world;
           this.width = region.Width;
           this.height = region.Height;
           this.textureSheet = textureSheet;
           this.textureLookup = textureLookup;

           if (soundEffect != null)
           {
               collisionSound = soundEffect.CreateInstance();
           }

           // Each property falls back to a default when its Value is null: not deadly, speed 14,
           // direction (1, 0).
           objectProperties.TryGetValue("deathable", out objProp);
           if (objProp.Value != null)
           {
               deathable = objProp.AsBoolean.Value;
           }
           else
           {
               deathable = false;
           }
           objectProperties.TryGetValue("speed", out objProp);
           if (objProp.Value != null)
           {
               speed = objProp.AsSingle.Value;
           }
           else
           {
               speed = 14;
           }
           objectProperties.TryGetValue("direction.X", out objProp);
           if (objProp.Value != null)
           {
               direction.X = objProp.AsSingle.Value;
           }
           else
           {
               direction.X = 1;
           }
           objectProperties.TryGetValue("direction.Y", out objProp);
           if (objProp.Value != null)
           {
               direction.Y = objProp.AsSingle.Value;
           }
           else
           {
               direction.Y = 0;
           }

           // A missing key leaves the rectangle at its default empty value.
           textureLookup.TryGetValue("water2a", out back1);
           textureLookup.TryGetValue("water2b", out back2);
           textureLookup.TryGetValue("water1a", out fore1);
           textureLookup.TryGetValue("water1b", out fore2);

           // The sensor is given the region's centre and size. It is a sensor, so the player
           // passes through it, but the player's handler checks the death tag before it ignores
           // sensors.
           if (deathable)
           {
               this.loopbody = new PhysicsObject(world, new Vector2(region.X + width / 2, region.Y + height / 2), width, height, 5, null, 0, 0);
               this.loopbody.body.UserData = "death";
               this.loopbody.body.BodyType = BodyType.Static;
               this.loopbody.body.IsSensor = true;
           }
       }

       public void Update(GameTime gameTime)
       {
           
       }

       public void DrawBack(SpriteBatch spriteBatch)
       {
           // Tiles 32-pixel frames across the width plus one extra, so a shift of up to 31 pixels
           // still covers it; width 100 gives i from 0 to 4, which is five tiles.
           for (int i = 0; i < width / 32.0f + 1; i++)
           {
               // The scroll offset is (oscCount × 2) mod 32 times the truncated direction.X, so
               // the back surface moves 2 pixels per step and repeats every 16 steps.
               spriteBatch.Draw(textureSheet,
                   new Rectangle((int)origin.X + i*32 + (int)direction.X*((oscCount*2)%32), (int)origin.Y, 32, 32),
                   back1, Color.White, 0, Vector2.One*16, SpriteEffects.None, 0.9f);
           }

           // Fill below the surface row, starting 16 pixels down and using the full region size.
           spriteBatch.Draw(textureSheet,
               new Rectangle((int)origin.X, (int)origin.Y + 16, (int)width, (int)height),
               back2, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.9f);

           // After 31 the counter wraps to 0 and flips increase, so each half of the bob lasts 32
           // calls.
           if (oscCount >= 31)
           {
               this.oscCount = 0;
               increase = !increase;
           }
           else
           {
               oscCount++;
           }          
       }

       public void DrawFore(SpriteBatch spriteBatch)
       {
           // Two surface rows scroll at 5 and 3 pixels per step. While increase is set, the first
           // row's vertical offset grows from 20 to 35; otherwise it falls from 36 to 21, because
           // oscCount/2 is integer division. The second row follows 64 pixels lower.
           for (int i = 0; i < width / 32.0f + 1; i++)
           {
               if (increase)
               {
                   spriteBatch.Draw(textureSheet,
                       new Rectangle((int)origin.X + i * 32 + (int)direction.X * ((oscCount*5) % 32),
                           (int)origin.Y + 20 + oscCount/2, 32, 32),
                       fore1, Color.White, 0, Vector2.One * 16, SpriteEffects.None, 0.47f);
                   spriteBatch.Draw(textureSheet,
                       new Rectangle((int)origin.X + i * 32 + (int)direction.X * ((oscCount*3) % 32),
                           (int)origin.Y + 84 + oscCount/2, 32, 32),
                       fore1, Color.White, 0, Vector2.One * 16, SpriteEffects.None, 0.46f);
               }
               else
               {
                   spriteBatch.Draw(textureSheet,
                       new Rectangle((int)origin.X + i * 32 + (int)direction.X * ((oscCount*5) % 32), 
                           (int)origin.Y + 36 - oscCount/2, 32, 32),
                       fore1, Color.White, 0, Vector2.One * 16, SpriteEffects.None, 0.47f);
                   spriteBatch.Draw(textureSheet,
                       new Rectangle((int)origin.X + i * 32 + (int)direction.X * ((oscCount*3) % 32), 
                           (int)origin.Y + 100 - oscCount/2, 32, 32),
                       fore1, Color.White, 0, Vector2.One * 16, SpriteEffects.None, 0.46f);
               }
           }
           // The fill bobs with the same offset, 16 pixels below the first surface row.
           if (increase)
           {
               spriteBatch.Draw(textureSheet,
                           new Rectangle((int)origin.X, (int)origin.Y + 36 + oscCount/2, (int)width, (int)height),
                           fore2, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.48f);
           }
           else
           {
               spriteBatch.Draw(textureSheet,
                           new Rectangle((int)origin.X, (int)origin.Y + 52 - oscCount/2, (int)width, (int)height),
                           fore2, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.48f);
           }
       }
   }
}
