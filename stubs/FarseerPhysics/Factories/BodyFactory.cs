// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using AVertices = nkast.Aether.Physics2D.Common.Vertices;

namespace FarseerPhysics.Factories
{
    #region BodyFactory
    /// <summary>
    /// Makes static bodies with their fixtures. The user data, where given, goes on the body
    /// and on its fixture.
    /// </summary>
    public static class BodyFactory
    {
        #region Methods
        /// <summary>
        /// A body with one circle of the given radius, centred on the body.
        /// </summary>
        public static Body CreateCircle(World world, float radius, float density, Vector2 position = default(Vector2), object userData = null)
        {
            Body body = new Body(world, position, userData);
            new Fixture(body, body.Aether.CreateCircle(radius, density), userData);
            return body;
        }

        /// <summary>
        /// A body with one rectangle of the given size, centred on the body.
        /// </summary>
        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position = default(Vector2), object userData = null)
        {
            Body body = new Body(world, position, userData);
            new Fixture(body, body.Aether.CreateRectangle(width, height, density, Vector2.Zero), userData);
            return body;
        }

        /// <summary>
        /// A body with one closed chain through the vertices.
        /// </summary>
        public static Body CreateLoopShape(World world, Vertices vertices)
        {
            Body body = new Body(world, Vector2.Zero, null);
            new Fixture(body, body.Aether.CreateLoopShape(new AVertices(vertices)), null);
            return body;
        }

        /// <summary>
        /// A body with one convex polygon fixture for each list of vertices.
        /// </summary>
        public static Body CreateCompoundPolygon(World world, List<Vertices> list, float density)
        {
            Body body = new Body(world, Vector2.Zero, null);
            foreach (Vertices vertices in list)
                new Fixture(body, body.Aether.CreatePolygon(new AVertices(vertices), density), null);
            return body;
        }
        #endregion
    }
    #endregion
}
