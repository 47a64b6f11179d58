// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using AWeldJoint = nkast.Aether.Physics2D.Dynamics.Joints.WeldJoint;

namespace FarseerPhysics.Dynamics.Joints
{
    #region WeldJoint
    /// <summary>
    /// Holds two bodies together rigidly.
    /// </summary>
    public class WeldJoint : Joint
    {
        #region Fields
        private readonly AWeldJoint weld;
        #endregion

        #region Initialization
        internal WeldJoint(AWeldJoint weld)
            : base(weld)
        {
            this.weld = weld;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The spring frequency of a soft weld; 0 holds rigidly.
        /// </summary>
        public float FrequencyHz
        {
            set { weld.FrequencyHz = value; }
        }

        /// <summary>
        /// The damping of a soft weld, 0 to 1.
        /// </summary>
        public float DampingRatio
        {
            set { weld.DampingRatio = value; }
        }
        #endregion
    }
    #endregion
}
