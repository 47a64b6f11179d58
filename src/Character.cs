/*
 * Turns the controlling player's directional input into one linear impulse on the inherited
 * physics body each update. Character extends PhysicsObject, so the base constructor has already
 * created the body that Update pushes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;
using Nuclex.Input;
using Microsoft.Xna.Framework.Media;
using Krypton;
using Krypton.Lights;
using FuncWorks.XNA.XTiled;

namespace Afterdeath {
    public class Character : PhysicsObject {
        /// <summary>
        /// Impulse strength per held direction. It defaults to zero, so Update pushes nothing until
        /// this is set. Holding up and right together gives (forcePower, -forcePower).
        /// </summary>
        public float forcePower;

        protected KeyboardState keyState;
        protected KeyboardState oldState;

        public Character(World world, Vector2 position, float width, float height, float mass, Texture2D texture) : base(world, position, width, height, mass, texture) { }

        /// <summary>
        /// Each of the four directions is checked on its own and added into one vector. Opposite
        /// directions cancel. Up subtracts from Y because screen Y grows downward.
        /// </summary>
        public virtual void Update(InputState input, GameTime gameTime, ExtendedPlayerIndex? ControllingPlayer) {
            Vector2 impulseVector = Vector2.Zero;

            if (input.IsInputLeft(ControllingPlayer)) {
                impulseVector.X -= forcePower;
            }

            if (input.IsInputRight(ControllingPlayer)) {
                impulseVector.X += forcePower;
            }

            if (input.IsInputUp(ControllingPlayer)) {
                impulseVector.Y -= forcePower;
            }

            if (input.IsInputDown(ControllingPlayer)) {
                impulseVector.Y += forcePower;
            }

            // The summed impulse is applied at the body's own position. With no input held, the
            // vector is zero.
            body.ApplyLinearImpulse(impulseVector, body.Position);
        }
    }
}
