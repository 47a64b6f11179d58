/*
 * Turns a closed list of vertices into a static Farseer loop-shape body. Each constructor calls
 * one of the two SetupLoopObject overloads. Those overloads recentre the vertices on their
 * centroid, build the loop, and move the body to that centroid, so the shape ends up where the
 * vertices were. The overloads that take restitution and friction set those values on the body
 * afterwards.
 */
using System.Linq;

using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace Afterdeath
{
    /// <summary>
    /// This is a loop physics object that will all popluated from a Vert/Vectors list associated with a farseer World instance
    /// </summary>
    public class LoopPhysicsObject
    {
        /// <summary>
        /// The body created by SetupLoopObject, exposed so callers can reach it after construction.
        /// </summary>
        public Body loopbody;
        private Vector2 origin;
        

        public LoopPhysicsObject(World world, Vertices vertList)
        {
            SetupLoopObject(world,vertList);
        }

        public LoopPhysicsObject(World world, Vertices vertList,string data)
        {
            SetupLoopObject(world, vertList, data);
        }

        public LoopPhysicsObject(World world, Vertices vertList, float restitution, float friction)
        {
            SetupLoopObject(world, vertList);
            // Friction and restitution are set after setup because the body does not exist until
            // SetupLoopObject has run.
            loopbody.Friction = friction;
            loopbody.Restitution = restitution;
        }

        public LoopPhysicsObject(World world, Vertices vertList, string data, float restitution, float friction)
        {
            SetupLoopObject(world, vertList, data);
            loopbody.Friction = friction;
            loopbody.Restitution = restitution;
        }



        protected virtual void SetupLoopObject(World world, Vertices vertList)
        {
            // Recentring keeps the local shape around the body origin. For example, a square from
            // (0,0) to (2,2) has centroid (1,1); its vertices become (-1,-1) to (1,1) and the body
            // is placed at (1,1). The caller's Vertices list is modified in place.
            origin = vertList.GetCentroid();
            for (int i = 0; i <vertList.Count; i++)
            {
                vertList[i] = vertList[i] - origin;
            }
            loopbody = BodyFactory.CreateLoopShape(world, vertList);
            loopbody.Position = origin;

            // Static, so the loop is never moved by the simulation.
            loopbody.BodyType = BodyType.Static;
            Trace.WriteLine("LoopPhysicsObject ");



        }


        /// <summary>
        /// Sets up a loop object with a string "data" value attached to its body
        /// </summary>
        /// <param name="world"></param>
        /// <param name="vertList"></param>
        /// <param name="data"></param>


        protected virtual void SetupLoopObject(World world, Vertices vertList, string data)
        {
            origin = vertList.GetCentroid();
            for (int i = 0; i < vertList.Count; i++)
            {
                vertList[i] = vertList[i] - origin;
            }
            loopbody = BodyFactory.CreateLoopShape(world, vertList);
            loopbody.Position = origin;
            // Attaches the string tag to the body so collision code can identify this surface by
            // it.
            loopbody.UserData = data;

            loopbody.BodyType = BodyType.Static;
            // A null tag skips the trace line.
            if (data != null)
                 Trace.WriteLine("LoopPhysicsObject " + (data).ToString());
        }
    }
}
