// Stand-in for the outside library FarseerPhysics, written from the game's calls to it.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using nkast.Aether.Physics2D.Diagnostics;
using ADebugViewFlags = nkast.Aether.Physics2D.Diagnostics.DebugViewFlags;

namespace FarseerPhysics.DebugViews
{
    #region DebugViewXNA
    /// <summary>
    /// Draws the world's shapes, joints, contacts and a panel of figures, handed on to Aether's
    /// debug view. LoadContent loads the SpriteFont "DiagnosticsFont" through the content
    /// manager it is given.
    /// </summary>
    public class DebugViewXNA
    {
        #region Fields
        private readonly DebugView view;
        #endregion

        #region Initialization
        public DebugViewXNA(World world)
        {
            view = new DebugView(world.Aether);
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            view.LoadContent(device, content);
        }
        #endregion

        #region Properties
        public Color DefaultShapeColor
        {
            set { view.DefaultShapeColor = value; }
        }

        public Color SleepingShapeColor
        {
            set { view.SleepingShapeColor = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds to what the view draws.
        /// </summary>
        public void AppendFlags(FarseerPhysics.DebugViewFlags flags)
        {
            view.AppendFlags((ADebugViewFlags)flags);
        }

        /// <summary>
        /// Draws the world in simulation units through the given projection and view.
        /// </summary>
        public void RenderDebugData(ref Matrix projection, ref Matrix view)
        {
            this.view.RenderDebugData(ref projection, ref view);
        }
        #endregion
    }
    #endregion
}
