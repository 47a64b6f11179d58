// Stand-in for the outside library Nuclex.Input, written from the game's calls to it.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
    #region KeyboardGamePad
    /// <summary>
    /// A pad slot read through MonoGame's GamePad at the same index while a real pad is there,
    /// and otherwise made up from keys the game itself never reads, so it is always attached.
    /// </summary>
    public class KeyboardGamePad : IGamePad
    {
        #region Fields
        private readonly int index;
        private GamePadState state;

        /// <summary>
        /// The key for each button. A trigger's button is down, and the trigger pulled all the
        /// way, while its key is down.
        /// </summary>
        private static readonly Keys[] buttonKeys =
        {
            Keys.A, Keys.B, Keys.X, Keys.Y,
            Keys.Q, Keys.P, Keys.W, Keys.O,
            Keys.Back, Keys.Tab,
            Keys.D1, Keys.D2, Keys.D3, Keys.D4
        };
        private static readonly Buttons[] keyButtons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftTrigger, Buttons.RightTrigger,
            Buttons.Back, Buttons.Start,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };
        #endregion

        #region Initialization
        public KeyboardGamePad(int index)
        {
            this.index = index;
        }
        #endregion

        #region IGamePad
        public bool IsAttached
        {
            get { return true; }
        }

        public GamePadState GetState()
        {
            return state;
        }

        public void Update()
        {
            state = GamePad.GetState(index);
            if (!state.IsConnected)
                state = FromKeyboard(Keyboard.GetState());
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Left stick E S D F, right stick on the number pad's 8 4 2 6.
        /// </summary>
        private static GamePadState FromKeyboard(KeyboardState keys)
        {
            Buttons buttons = 0;
            for (int i = 0; i < buttonKeys.Length; i++)
            {
                if (keys.IsKeyDown(buttonKeys[i]))
                    buttons |= keyButtons[i];
            }

            Vector2 leftStick = Stick(keys, Keys.E, Keys.D, Keys.S, Keys.F);
            Vector2 rightStick = Stick(keys, Keys.NumPad8, Keys.NumPad2, Keys.NumPad4, Keys.NumPad6);
            float leftTrigger = (buttons & Buttons.LeftTrigger) != 0 ? 1f : 0f;
            float rightTrigger = (buttons & Buttons.RightTrigger) != 0 ? 1f : 0f;

            return new GamePadState(leftStick, rightStick, leftTrigger, rightTrigger, buttons);
        }

        /// <summary>
        /// A stick pushed fully towards each held key, with up as positive Y.
        /// </summary>
        private static Vector2 Stick(KeyboardState keys, Keys up, Keys down, Keys left, Keys right)
        {
            Vector2 stick = Vector2.Zero;
            if (keys.IsKeyDown(up))
                stick.Y += 1f;
            if (keys.IsKeyDown(down))
                stick.Y -= 1f;
            if (keys.IsKeyDown(left))
                stick.X -= 1f;
            if (keys.IsKeyDown(right))
                stick.X += 1f;
            return stick;
        }
        #endregion
    }
    #endregion
}
