// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics.Joints;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;

namespace FarseerPhysics.Dynamics
{
    #region RayCastCallback
    /// <summary>
    /// Called for each fixture a ray crosses. Returning -1 ignores the fixture, 0 ends the cast,
    /// the fraction clips the ray there and 1 goes on.
    /// </summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);
    #endregion

    #region World
    /// <summary>
    /// The physics world, handing the work on to one Aether world. Aether refuses changes to
    /// bodies and joints while it steps (inside collision handlers); such changes are kept in
    /// order and made as soon as Step returns.
    /// </summary>
    public class World
    {
        #region Fields
        /// <summary>
        /// The Aether world this world stands for.
        /// </summary>
        internal readonly AWorld Aether;

        /// <summary>
        /// A static body without fixtures at the origin, the other end of the fixed joints.
        /// </summary>
        internal readonly ABody Ground;

        /// <summary>
        /// Changes asked for while the world was locked, in the order asked.
        /// </summary>
        private readonly List<Action> deferred = new List<Action>();
        #endregion

        #region Initialization
        public World(Vector2 gravity)
        {
            Aether = new AWorld(gravity);
            Aether.ContactManager.ContactFilter = ShouldCollide;
            Ground = Aether.CreateBody();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Advances the world by dt seconds, then makes the changes asked for during the step.
        /// </summary>
        public void Step(float dt)
        {
            Aether.Step(dt);
            for (int i = 0; i < deferred.Count; i++)
            {
                deferred[i]();
            }
            deferred.Clear();
        }

        /// <summary>
        /// Adds a joint to the world. A joint already in it stays as it is.
        /// </summary>
        public void AddJoint(Joint joint)
        {
            Change(() =>
            {
                if (joint.Aether.World == null)
                    Aether.Add(joint.Aether);
            });
        }

        /// <summary>
        /// Takes a joint out of the world. A joint not in it is passed over.
        /// </summary>
        public void RemoveJoint(Joint joint)
        {
            Change(() =>
            {
                if (joint.Aether.World == Aether)
                    Aether.Remove(joint.Aether);
            });
        }

        /// <summary>
        /// Casts a ray from point1 to point2, calling back with the game's fixture for each hit.
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            Aether.RayCast((f, p, n, fr) => callback((Fixture)f.Tag, p, n, fr), point1, point2);
        }

        /// <summary>
        /// Makes a change now, or once Step returns if the world is stepping.
        /// </summary>
        internal void Change(Action change)
        {
            if (Aether.IsLocked)
                deferred.Add(change);
            else
                change();
        }

        /// <summary>
        /// Keeps apart two bodies told to ignore each other.
        /// </summary>
        private bool ShouldCollide(AFixture fixtureA, AFixture fixtureB)
        {
            Body bodyA = (Body)fixtureA.Body.Tag;
            Body bodyB = (Body)fixtureB.Body.Tag;
            return !bodyA.Ignores(bodyB) && !bodyB.Ignores(bodyA);
        }
        #endregion
    }
    #endregion
}
