// Stand-in for the outside library Nuclex.Input, written from the game's calls to it.
using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
    #region IGamePad
    /// <summary>
    /// One pad slot of the InputManager.
    /// </summary>
    public interface IGamePad
    {
        /// <summary>
        /// Whether the pad can be read now.
        /// </summary>
        bool IsAttached { get; }

        /// <summary>
        /// The state taken at the manager's last Update.
        /// </summary>
        GamePadState GetState();

        /// <summary>
        /// Takes a fresh state.
        /// </summary>
        void Update();
    }
    #endregion
}
