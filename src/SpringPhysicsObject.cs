using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;

namespace Afterdeath
{
    /// <summary>
    /// The springy joint between a springboard's anchor and its board. The board is held at the
    /// joint point but may turn about it; the turn is a spring, so a board pressed down swings
    /// back to rest.
    /// </summary>
    public class SpringPhysicsObject
    {
        WeldJoint springJoint;

        #region Constructors

        /// <summary>
        /// Joins the board to the anchor.
        /// </summary>
        /// <param name="world">The world the anchor and the board are in.</param>
        /// <param name="anchor">The fixed post the board hangs on.</param>
        /// <param name="board">The board that swings.</param>
        /// <param name="offset">The joint point in pixels from the board's centre: its anchored end.</param>
        /// <param name="dampingRatio">How fast the swinging dies away: 0 never, 1 without overshoot.</param>
        /// <param name="frequency">The spring's frequency in hertz: the higher, the stiffer the board.</param>
        public SpringPhysicsObject(World world, StaticPhysicsObject anchor, PhysicsObject board, Vector2 offset, float dampingRatio, int frequency)
        {
            Vector2 boardAnchor = ConvertUnits.ToSimUnits(offset);

            springJoint = JointFactory.CreateWeldJoint(world, anchor.body, board.body,
                anchor.body.GetLocalPoint(board.body.Position + boardAnchor), boardAnchor);
            springJoint.FrequencyHz = frequency;
            springJoint.DampingRatio = dampingRatio;
        }

        #endregion
    }
}
