// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using AJoint = nkast.Aether.Physics2D.Dynamics.Joints.Joint;

namespace FarseerPhysics.Dynamics.Joints
{
    #region Joint
    /// <summary>
    /// A joint between bodies, standing for one Aether joint. World.AddJoint and
    /// World.RemoveJoint put it in and out of the world.
    /// </summary>
    public abstract class Joint
    {
        #region Fields
        /// <summary>
        /// The Aether joint this joint stands for.
        /// </summary>
        internal readonly AJoint Aether;
        #endregion

        #region Initialization
        internal Joint(AJoint aether)
        {
            Aether = aether;
        }
        #endregion

        #region Properties
        public bool Enabled
        {
            set { Aether.Enabled = value; }
        }
        #endregion
    }
    #endregion
}
