/*
 * Wraps one Farseer body together with its sprite size and draw origin. It creates a dynamic
 * rectangle or circle in simulation units from display-unit arguments through ConvertUnits. Each
 * constructor stores its sizes and then calls a virtual SetUpPhysics overload, so subclasses can
 * replace how the body is built. Draw converts the body position back to display pixels and
 * renders the texture rotated with the body. Position, Enabled, ApplyForce and ApplyImpulse pass
 * straight through to the body.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace Afterdeath {
    public class PhysicsObject {
        /// <summary>
        /// width and height are display-unit sizes used both for the physics body and for the draw
        /// rectangle. circleRadius is set only by the circle constructor, and restitution and
        /// friction only by the eight-argument constructor.
        /// </summary>
        protected float width, height, restitution, friction, circleRadius;

        public Body body;
        protected Texture2D texture;

        /// <summary>
        /// Draw uses a destination rectangle, so the origin is measured in source-texture pixels.
        /// That is why the textured constructors take the texture's centre rather than half of
        /// width and height; a 64-pixel texture drawn at width 32 still needs origin 32.
        /// </summary>
        protected Vector2 origin;

        //Blank object
        public PhysicsObject(World world, Vector2 position, float width, float height, float mass) {
            origin = new Vector2(width / 2, height / 2);
            this.width = width;
            this.height = height;
            // SetUpPhysics is virtual and called from the constructor, so an override runs before
            // a derived class's constructor body has set its own fields.
            SetUpPhysics(world, position, width, height, mass);
        }

        //Object with a custom texture
        public PhysicsObject(World world, Vector2 position, float width, float height, float mass, Texture2D texture) {
            this.texture = texture;
            // This is integer division: a texture 65 pixels wide gives origin X 32.
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            this.width = width;
            this.height = height;
            SetUpPhysics(world, position, width, height, mass);
        }

        //Custom texture object with custom restitution and friction
        //Still uses width and height for physics body size
        public PhysicsObject(World world, Vector2 position, float width, float height, float mass, Texture2D texture, float restitution, float friction) {
            this.texture = texture;
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            this.width = width;
            this.height = height;
            this.restitution = restitution;
            this.friction = friction;
            SetUpPhysics(world, position, width, height, mass, restitution, friction);
        }

        //Blank object, circle-based
        public PhysicsObject(World world, Vector2 position, float radius, float mass) {
            origin = new Vector2(radius, radius);
            circleRadius = radius;
            SetUpPhysics(world, position, radius, mass);
        }

        //Physics setup
        protected virtual void SetUpPhysics(World world, Vector2 position, float width, float height, float mass) {
            // CreateRectangle centres the body on the given position, so position here is the
            // centre, unlike the circle overload.
            body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(width), ConvertUnits.ToSimUnits(height), mass, ConvertUnits.ToSimUnits(position));
            body.BodyType = BodyType.Dynamic;
            // These default restitution and friction values are used by both constructors that do
            // not take them as arguments.
            body.Restitution = .3f;
            body.Friction = .5f;
        }

        protected virtual void SetUpPhysics(World world, Vector2 position, float radius, float mass) {
            // The radius offset treats position as the top-left of the circle's bounding box. For
            // example, position (100,100) with radius 20 puts the centre at display (120,120)
            // before conversion.
            body = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(radius), mass, new Vector2(ConvertUnits.ToSimUnits(position.X + radius), ConvertUnits.ToSimUnits(position.Y + radius)));
            body.BodyType = BodyType.Dynamic;
            body.Restitution = .3f;
            body.Friction = .5f;
        }

        //Physics setup for when custom restitution and friction is desired
        protected virtual void SetUpPhysics(World world, Vector2 position, float width, float height, float mass, float restitution, float friction) {
            body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(width), ConvertUnits.ToSimUnits(height), mass, ConvertUnits.ToSimUnits(position));
            body.BodyType = BodyType.Dynamic;
            body.Restitution = restitution;
            body.Friction = friction;
        }

        public virtual void Draw(SpriteBatch spriteBatch) {
            // The rectangle's X and Y are the body centre in display pixels. Combined with the
            // centred origin, this draws the sprite centred on the body and rotated around it. The
            // casts truncate toward zero.
            spriteBatch.Draw(texture, 
                new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), 
                    (int)ConvertUnits.ToDisplayUnits(body.Position.Y),
                    (int)width, (int)height),
               null, Color.White, body.Rotation, origin, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Same as the one-argument Draw, but passes the given effects through so the sprite can be
        /// flipped.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, SpriteEffects effects) {
            spriteBatch.Draw(texture,
                new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X),
                    (int)ConvertUnits.ToDisplayUnits(body.Position.Y),
                    (int)width, (int)height),
               null, Color.White, body.Rotation, origin, effects, 0);
        }

        public virtual void Draw(SpriteBatch spriteBatch, int a) {
            spriteBatch.Draw(texture,
                new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X),
                    (int)ConvertUnits.ToDisplayUnits(body.Position.Y),
                    (int)width, (int)height),
               null, Color.White, body.Rotation, origin, SpriteEffects.None, 0);
        }


        /// <summary>
        /// The value is in simulation units, not display pixels. Setting it moves the body
        /// directly, without any physics step.
        /// </summary>
        public virtual Vector2 Position {
            get { return body.Position; }
            set { body.Position = value; }
        }

        public virtual bool Enabled {
            get { return body.Enabled; }
            set { body.Enabled = value; }
        }

        /// <summary>
        /// Farseer applies the force at the centre of mass and accumulates it until the next world
        /// step. ApplyImpulse below instead changes velocity at once.
        /// </summary>
        public virtual void ApplyForce(Vector2 forceVector) {
            body.ApplyForce(forceVector);
        }

        public virtual void ApplyImpulse(Vector2 impulseVector) {
            body.ApplyLinearImpulse(impulseVector, body.Position);
        }

        private int round(float toRound) {
            float remainder = toRound - (int)toRound;
            if (remainder >= .5) {
                return (int)toRound + 1;
            } else {
                return (int)toRound;
            }
        }
    }
}
