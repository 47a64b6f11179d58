/*
 * Shows a tutorial hint near a map region: a green bar rotated to the player's current angle,
 * brighter as that angle nears a target angle, plus a glow over the region. Update runs each frame
 * with the player's position and angle. Through the public tutorify flag it decides whether
 * anything is drawn, and it stores the values Draw uses. Direction picks which side of the
 * region's centre the player must be on, and both sprites fade with the player's distance from the
 * region.
 */
namespace Afterdeath
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft;
    using Microsoft.Xna.Framework.Graphics;


    class Tutor
    {
        Rectangle region;
        public bool tutorify;
        Vector2 position;
        /// <summary>
        /// 1 at the region centre, falling to 0 about 361 pixels away.
        /// </summary>
        float distance;

        float tutangle;
        float diff;
        float angle;

        int direction;

        Texture2D glow;
        Texture2D white;

        public Tutor(Rectangle region, float tutangle, int direction, Texture2D glow ,Texture2D white)
        {
            this.region = region;
            this.tutangle = tutangle;
            this.glow = glow;
            this.white = white;
            this.direction = direction;

        }

        public void Update(GameTime gameTime, Vector2 position,float angle)
        {
            // Divides the squared pixel distance by 130000. A player 200 pixels from the centre
            // gives 40000 / 130000 ≈ 0.31, so distance ≈ 0.69.
            distance = 1 - MathHelper.Clamp((float)((Math.Pow((region.X+region.Width/2)-position.X, 2) + Math.Pow((region.Y+region.Height/2) - position.Y, 2)) / 130000), 0,1);

            if (distance > 0)
            {

                this.angle = angle;
                // A direction of 0 needs the player above the centre, 1 to the right, 2 below and
                // 3 to the left. Any other value leaves tutorify as it was.
                switch (direction)
                {
                    case 0:
                        {

                            if (position.Y < region.Y + (region.Height / 2))
                            {
                                tutorify = true;
                                // The position is stored only while the hint is shown.
                                this.position = position;
                                // diff is 0.8 when the angle matches tutangle and drops to 0 at
                                // 0.8 radians off; an error of 0.3 gives 0.5.
                                diff = 0.8f - MathHelper.Clamp(Math.Abs((angle - tutangle)), 0, 0.8f);
                            }
                            else
                            {
                                tutorify = false;
                            }
                        } break;
                    case 1:
                        {
                            if (position.X > region.X + (region.Width / 2))
                            {
                                tutorify = true;
                                this.position = position;
                                diff = 0.8f - MathHelper.Clamp(Math.Abs((angle - tutangle)), 0, 0.8f); 
                            }
                            else
                            {
                                tutorify = false;
                            }
                        } break;
                    case 2:
                        {
                            if (position.Y > region.Y + (region.Height / 2))
                            {
                                tutorify = true;
                                this.position = position;
                                diff = 0.8f - MathHelper.Clamp(Math.Abs((angle - tutangle)), 0, 0.8f);
                            }
                            else
                            {
                                tutorify = false;
                            }
                        } break;
                    case 3:
                        {

                            if (position.X < region.X + (region.Width / 2))
                            {
                                tutorify = true;
                                this.position = position;
                                diff = 0.8f - MathHelper.Clamp(Math.Abs((angle - tutangle)), 0, 0.8f);    
                            }
                            else
                            {
                                tutorify = false;
                            }
                        } break;

                }
            }
            else
            {
                tutorify = false;
            }
          

        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (tutorify)
            {
                // The bar's alpha is diff * distance * 0.5, so it peaks at 0.4. The bar rotates
                // with the player's angle around an origin set well outside its 5 by 20 rectangle.
                spriteBatch.Draw(white, new Rectangle((int)position.X, (int)position.Y - 20, 5, 20), null, (Color.Green * diff * distance * 0.5f), angle, Vector2.UnitX * 16 + Vector2.UnitY * 280, SpriteEffects.None, 0f);
                // Regions taller than they are wide get the glow turned a quarter turn and
                // anchored at their right edge. Other regions get it unrotated, three pixels above
                // and to the left of their corner.
                if (region.Height > region.Width)
                {
                    spriteBatch.Draw(glow, new Rectangle(region.X + region.Width, region.Y + 2, 32 * 6, 32 * 5), null, Color.White * distance, (float)Math.PI / 2, Vector2.Zero, SpriteEffects.None, 0f);
                }
                else
                {

                    spriteBatch.Draw(glow, new Rectangle(region.X - 3, region.Y - 3, 32 * 6, 32 * 5), null, Color.White * distance, (float)Math.PI * 0, Vector2.Zero, SpriteEffects.None, 0f);

                }

            }

            
        }
    }
}
