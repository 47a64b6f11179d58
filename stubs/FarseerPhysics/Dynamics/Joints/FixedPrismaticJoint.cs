// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using Microsoft.Xna.Framework;
using APrismaticJoint = nkast.Aether.Physics2D.Dynamics.Joints.PrismaticJoint;

namespace FarseerPhysics.Dynamics.Joints
{
    #region FixedPrismaticJoint
    /// <summary>
    /// Lets one body slide along an axis fixed in the world, without turning, with an optional
    /// motor and translation limits. Aether has no fixed prismatic joint, so the world's fixed
    /// ground body holds the other end.
    /// </summary>
    public class FixedPrismaticJoint : Joint
    {
        #region Fields
        private readonly APrismaticJoint prismatic;
        #endregion

        #region Initialization
        /// <summary>
        /// Makes the joint; World.AddJoint puts it in the world. Positive translation and motor
        /// speed run along the axis.
        /// </summary>
        public FixedPrismaticJoint(Body body, Vector2 worldAnchor, Vector2 axis)
            : this(new APrismaticJoint(body.World.Ground, body.Aether, worldAnchor, axis, true))
        {
        }

        private FixedPrismaticJoint(APrismaticJoint prismatic)
            : base(prismatic)
        {
            this.prismatic = prismatic;
        }
        #endregion

        #region Properties
        public float JointTranslation
        {
            get { return prismatic.JointTranslation; }
        }

        public bool LimitEnabled
        {
            set { prismatic.LimitEnabled = value; }
        }

        public float LowerLimit
        {
            get { return prismatic.LowerLimit; }
            set { prismatic.LowerLimit = value; }
        }

        public float UpperLimit
        {
            get { return prismatic.UpperLimit; }
            set { prismatic.UpperLimit = value; }
        }

        public bool MotorEnabled
        {
            set { prismatic.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            set { prismatic.MotorSpeed = value; }
        }

        public float MaxMotorForce
        {
            set { prismatic.MaxMotorForce = value; }
        }
        #endregion
    }
    #endregion
}
