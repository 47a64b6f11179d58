// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using ARevoluteJoint = nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;
using AWeldJoint = nkast.Aether.Physics2D.Dynamics.Joints.WeldJoint;

namespace FarseerPhysics.Factories
{
    #region JointFactory
    /// <summary>
    /// Makes joints and adds them to the world. Anchors are in each body's own coordinates.
    /// </summary>
    public static class JointFactory
    {
        #region Methods
        /// <summary>
        /// Joins the bodies at the point anchorB of bodyB, wherever that point now lies.
        /// </summary>
        public static RevoluteJoint CreateRevoluteJoint(World world, Body bodyA, Body bodyB, Vector2 anchorB)
        {
            Vector2 anchorA = bodyA.Aether.GetLocalPoint(bodyB.Aether.GetWorldPoint(anchorB));
            RevoluteJoint joint = new RevoluteJoint(new ARevoluteJoint(bodyA.Aether, bodyB.Aether, anchorA, anchorB));
            world.AddJoint(joint);
            return joint;
        }

        /// <summary>
        /// Welds the point anchorA of bodyA to the point anchorB of bodyB.
        /// </summary>
        public static WeldJoint CreateWeldJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA, Vector2 anchorB)
        {
            WeldJoint joint = new WeldJoint(new AWeldJoint(bodyA.Aether, bodyB.Aether, anchorA, anchorB));
            world.AddJoint(joint);
            return joint;
        }
        #endregion
    }
    #endregion
}
