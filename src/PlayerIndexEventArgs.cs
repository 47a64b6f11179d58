using System;

namespace Afterdeath
{
    /// <summary>
    /// Custom EventArgs which includes the player index responsible.
    /// </summary>
    class PlayerIndexEventArgs : EventArgs
    {
        private Nuclex.Input.ExtendedPlayerIndex playerIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlayerIndexEventArgs(Nuclex.Input.ExtendedPlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Gets the player who performed the action.
        /// </summary>
        public Nuclex.Input.ExtendedPlayerIndex ExtendedPlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
