/*
 * Physics object whose body is switched to static after the base constructor builds it. Both
 * constructors pass 1 as the fifth base argument and otherwise forward their arguments unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

namespace Afterdeath
{
    public class StaticPhysicsObject : PhysicsObject
    {

        public StaticPhysicsObject(World world, Vector2 position, float width, float height, Texture2D texture)
            : base(world, position, width, height, 1, texture)
        {
            // The switch happens after the base constructor has built the body.
            body.BodyType = BodyType.Static;
        }

        public StaticPhysicsObject(World world, Vector2 position, float width, float height, Texture2D texture, float restitution, float friction)
            : base(world, position, width, height, 1, texture, restitution, friction)
        {
            body.BodyType = BodyType.Static;
        }
    }
}
