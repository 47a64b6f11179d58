/*
 * Places a static rectangular sensor body tagged "exit" in a Farseer world and draws a sprite over
 * it. The size and position come in display units and are converted to simulation units for the
 * body. Draw converts the body position back to display units and offsets it by half the size,
 * because the body position is the rectangle's centre.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;

namespace Afterdeath
{
    public class ExitObject
    {
        Body exitObject;
        Texture2D texture;
        float width;
        float height;
        Rectangle sourceTexture; 

        public ExitObject(World world, Vector2 position, float width, float height, Texture2D texture, Rectangle sourceTexture)
        {
            this.texture = texture;
            this.width = width; this.height = height;
            this.sourceTexture = sourceTexture;

            // The rectangle is centred on the given position; the density of 1 does not matter for
            // a static body.
            exitObject = BodyFactory.CreateRectangle(world,
                ConvertUnits.ToSimUnits(width),ConvertUnits.ToSimUnits(height), 1f,
                ConvertUnits.ToSimUnits(position));
            exitObject.BodyType = BodyType.Static;
            // The string tag lets other collision handlers recognise this body as the exit.
            exitObject.UserData = "exit";
            exitObject.IsSensor= true; //ignore collisions with the exit object
            exitObject.OnCollision += new OnCollisionEventHandler(OnExitCollision);
            



        }

        /// <summary>
        /// Returning true keeps the contact enabled, so the overlap is still reported; because the
        /// body is a sensor, nothing is pushed apart. The method is virtual so a subclass can react
        /// to whatever touched the exit.
        /// </summary>
        public virtual bool OnExitCollision(Fixture fix1, Fixture fix2, Contact contact)
        {
            object data = fix2.UserData;
            return true;
        }
        public void Update(GameTime gameTime)
        {

        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The top-left corner is the centre minus half the size, plus one pixel downward; e.g.
            // a 64x64 exit centred at display (320, 240) draws at (288, 209). Layer depth 0.1
            // decides its order when the batch sorts sprites by depth.
            spriteBatch.Draw(texture,
                        new Rectangle(
                        (int)(ConvertUnits.ToDisplayUnits(exitObject.Position.X) - width / 2),
                        (int)(ConvertUnits.ToDisplayUnits(exitObject.Position.Y) - height / 2 + 1),
                            (int)(width), (int)(height)),
                            sourceTexture,
                            Color.White,0.0f, Vector2.Zero, SpriteEffects.None, 0.1f
                        );
        }

    }
}
