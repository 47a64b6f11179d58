// Stand-in for the outside library Nuclex.Input, written from the game's calls to it.
using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
    #region XnaGamePad
    /// <summary>
    /// A pad slot read through MonoGame's GamePad at the same index.
    /// </summary>
    public class XnaGamePad : IGamePad
    {
        #region Fields
        private readonly int index;
        private GamePadState state;
        #endregion

        #region Initialization
        public XnaGamePad(int index)
        {
            this.index = index;
        }
        #endregion

        #region IGamePad
        public bool IsAttached
        {
            get { return GamePad.GetState(index).IsConnected; }
        }

        public GamePadState GetState()
        {
            return state;
        }

        public void Update()
        {
            state = GamePad.GetState(index);
        }
        #endregion
    }
    #endregion
}
