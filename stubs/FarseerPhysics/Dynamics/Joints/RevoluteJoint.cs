// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using ARevoluteJoint = nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;

namespace FarseerPhysics.Dynamics.Joints
{
    #region RevoluteJoint
    /// <summary>
    /// Lets two bodies turn about a shared point, with an optional motor and angle limits.
    /// </summary>
    public class RevoluteJoint : Joint
    {
        #region Fields
        private readonly ARevoluteJoint revolute;
        #endregion

        #region Initialization
        internal RevoluteJoint(ARevoluteJoint revolute)
            : base(revolute)
        {
            this.revolute = revolute;
        }
        #endregion

        #region Properties
        public float JointAngle
        {
            get { return revolute.JointAngle; }
        }

        /// <summary>
        /// ReferenceAngle, LimitEnabled, LowerLimit, UpperLimit and MaxMotorTorque can only be set
        /// in this stub, unlike Farseer, whose RevoluteJoint also lets them be read.
        /// </summary>
        public float ReferenceAngle
        {
            set { revolute.ReferenceAngle = value; }
        }

        public bool LimitEnabled
        {
            set { revolute.LimitEnabled = value; }
        }

        public float LowerLimit
        {
            set { revolute.LowerLimit = value; }
        }

        public float UpperLimit
        {
            set { revolute.UpperLimit = value; }
        }

        public bool MotorEnabled
        {
            get { return revolute.MotorEnabled; }
            set { revolute.MotorEnabled = value; }
        }

        public float MotorSpeed
        {
            get { return revolute.MotorSpeed; }
            set { revolute.MotorSpeed = value; }
        }

        public float MaxMotorTorque
        {
            set { revolute.MaxMotorTorque = value; }
        }
        #endregion
    }
    #endregion
}
