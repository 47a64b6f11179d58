// Stand-in for the outside library Nuclex.Input, written from the game's calls to it.
using System.Collections.ObjectModel;
using Nuclex.Input.Devices;

namespace Nuclex.Input
{
    #region InputManager
    /// <summary>
    /// Holds one pad per ExtendedPlayerIndex slot. Every slot hands on to MonoGame's GamePad at
    /// the same index, except FifthController, which falls back to the keyboard while no real
    /// fifth pad is attached.
    /// </summary>
    public class InputManager
    {
        #region Fields
        private readonly ReadOnlyCollection<IGamePad> gamePads;
        #endregion

        #region Initialization
        public InputManager()
        {
            IGamePad[] pads = new IGamePad[8];
            for (int i = 0; i < pads.Length; i++)
            {
                if (i == (int)ExtendedPlayerIndex.FifthController)
                    pads[i] = new KeyboardGamePad(i);
                else
                    pads[i] = new XnaGamePad(i);
            }
            gamePads = new ReadOnlyCollection<IGamePad>(pads);
        }
        #endregion

        #region Pads
        /// <summary>
        /// The pads, indexed by the value of their ExtendedPlayerIndex.
        /// </summary>
        public ReadOnlyCollection<IGamePad> GamePads
        {
            get { return gamePads; }
        }

        /// <summary>
        /// The pad in the given slot.
        /// </summary>
        public IGamePad GetGamePad(ExtendedPlayerIndex playerIndex)
        {
            return gamePads[(int)playerIndex];
        }

        /// <summary>
        /// Takes a fresh state from every pad; GetState returns it until the next Update.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < gamePads.Count; i++)
                gamePads[i].Update();
        }
        #endregion
    }
    #endregion
}
