/*
 * Polls keyboard and gamepad state once per frame and answers whether a key or button went down
 * since the previous poll or is held now. Update copies every current snapshot into the matching
 * last slot before reading fresh ones, so it must run once per frame before any query, and the
 * new-press checks compare those two snapshots. Slots 0 to 3 read pads through XNA and slots 4 to
 * 7 through the Nuclex input manager. The named action checks use either fixed buttons or entries
 * of Global.remapButtons, depending on Global.remapControls. The stick and connection checks poll
 * the hardware directly instead of reading the cached arrays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Nuclex.Input;


namespace Afterdeath
{
    public class InputState
    {
        /// <summary>
        /// Size of every per-player array; lookups index them by casting ExtendedPlayerIndex to
        /// int, so valid slots are 0 to 7.
        /// </summary>
        public const int MaxInputs = 8;

        public KeyboardState[] CurrentKeyboardStates;
        public GamePadState[] CurrentGamePadStates;

        /// <summary>
        /// These hold the snapshots from the previous Update; the array references are readonly but
        /// their elements are overwritten on every poll.
        /// </summary>
        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;
        /// <summary>
        /// Latches true the first time a slot reports a connected pad; Update never clears it, so
        /// it records that a pad was seen at some point, not that one is attached now.
        /// </summary>
        public readonly bool[] GamePadWasConnected;
        public InputManager inputManager;
        private bool remappedControls = false;


        /// <summary>
        /// All snapshot arrays start as default structs with nothing pressed, so a key or button
        /// already held when the first Update runs reads as a new press on that frame.
        /// </summary>
        public InputState() {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];
            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];
            GamePadWasConnected = new bool[MaxInputs];
            this.inputManager = new InputManager();
        }

        public void Update() {

            // The Nuclex state is refreshed only when the fifth pad slot is attached; any
            // exception from the check or the refresh is discarded and polling of all slots still
            // goes on.
            try {
                if (inputManager.GamePads[4].IsAttached)
                    inputManager.Update();
            }
            catch {
            }

            // The old current state must be copied into the last slot before the fresh read, or
            // the new-press checks would compare a state with itself and never fire.
            for (int i = 0; i < MaxInputs; i++) {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                // Pads split by index: slots 0 to 3 come from XNA GamePad, slots 4 to 7 from the
                // Nuclex manager.
                if (i < 4)
                    CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
                else
                    CurrentGamePadStates[i] = inputManager.GetGamePad((ExtendedPlayerIndex)i).GetState();

                if (CurrentGamePadStates[i].IsConnected) {
                    GamePadWasConnected[i] = true;
                }
            }
        }


       

        /// <summary>
        /// True for a key that is down now but was up at the previous Update. With a player given
        /// only that slot is checked; with null, slots One to Four are tried in order and the ||
        /// stops at the first hit, so playerIndex names the first player who pressed it, and on a
        /// miss it is left as Four, the last one tried.
        /// </summary>
        public bool IsNewKeyPress(Keys key, ExtendedPlayerIndex? controllingPlayer, out ExtendedPlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {

                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else {
                // The keyboard search covers the first four slots only, while the button search
                // covers all eight.
                return (IsNewKeyPress(key, ExtendedPlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, ExtendedPlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, ExtendedPlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, ExtendedPlayerIndex.Four, out playerIndex));
            }
        }


        /// <summary>
        /// Held counterpart of IsNewKeyPress: true whenever the key is down in the latest snapshot,
        /// with the same slot selection and playerIndex rules.
        /// </summary>
        public bool IsKeyPress(Keys key, ExtendedPlayerIndex? controllingPlayer, out ExtendedPlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {

                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key));
            }
            else {
                return (IsKeyPress(key, ExtendedPlayerIndex.One, out playerIndex) ||
                        IsKeyPress(key, ExtendedPlayerIndex.Two, out playerIndex) ||
                        IsKeyPress(key, ExtendedPlayerIndex.Three, out playerIndex) ||
                        IsKeyPress(key, ExtendedPlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Checks for a "button action" on any controller or any particular controller.
        /// </summary>
        /// <param name="button">Button to check.</param>
        /// <param name="controllingPlayer">If not null, checks for controller associated with that player; otherwise, checks any controller.</param>
        /// <param name="playerIndex">Output PlayerIndex, reporting which player pressed the button(s).</param>
        /// <returns>True if the action occurred.</returns>
        public bool IsNewButtonPress(Buttons button, ExtendedPlayerIndex? controllingPlayer, out ExtendedPlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {

                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                // setCurrentGamePadStates also shifts current into last, so calling it between
                // Update and this check changes which two states are compared.
                return (CurrentGamePadStates[i].IsButtonDown(button) &&
                        LastGamePadStates[i].IsButtonUp(button));
            }
            else {
                // With null all eight slots are tried in order; a new press on the sixth
                // controller alone leaves playerIndex as SixthController, and no press leaves it
                // as EightController.
                return (IsNewButtonPress(button, ExtendedPlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, ExtendedPlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, ExtendedPlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, ExtendedPlayerIndex.Four, out playerIndex) ||
                        IsNewButtonPress(button, ExtendedPlayerIndex.FifthController, out playerIndex) ||
                        IsNewButtonPress(button, ExtendedPlayerIndex.SixthController, out playerIndex) ||
                        IsNewButtonPress(button, ExtendedPlayerIndex.SeventhController, out playerIndex) ||
                        IsNewButtonPress(button, ExtendedPlayerIndex.EightController, out playerIndex));
            }
        }

        /// <summary>
        /// Held check, true on every frame the button is down; the stick, jump and run checks below
        /// build on it for continuous actions.
        /// </summary>
        public bool IsButtonPress(Buttons button, ExtendedPlayerIndex? controllingPlayer, out ExtendedPlayerIndex playerIndex) {
            if (controllingPlayer.HasValue) {

                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentGamePadStates[i].IsButtonDown(button));

            }
            else {
                return (IsButtonPress(button, ExtendedPlayerIndex.One, out playerIndex) ||
                        IsButtonPress(button, ExtendedPlayerIndex.Two, out playerIndex) ||
                        IsButtonPress(button, ExtendedPlayerIndex.Three, out playerIndex) ||
                        IsButtonPress(button, ExtendedPlayerIndex.Four, out playerIndex) ||
                        IsButtonPress(button, ExtendedPlayerIndex.FifthController, out playerIndex) ||
                        IsButtonPress(button, ExtendedPlayerIndex.SixthController, out playerIndex) ||
                        IsButtonPress(button, ExtendedPlayerIndex.SeventhController, out playerIndex) ||
                        IsButtonPress(button, ExtendedPlayerIndex.EightController, out playerIndex));
            }
        }

        /// <summary>
        /// Accepts Space or Enter, plus the pad button in remap slot 0 or slot 8 when remapping is
        /// on, otherwise A or Start. Each || call writes playerIndex, so on a miss it holds the
        /// result of the last pad search.
        /// </summary>
        public bool IsMenuSelect(ExtendedPlayerIndex? controllingPlayer, out ExtendedPlayerIndex playerIndex) {

            if (Global.remapControls)
                return (IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                    IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Global.remapButtons[0], controllingPlayer, out playerIndex) || //A button remapped -- jump!
                    IsNewButtonPress(Global.remapButtons[8], controllingPlayer, out playerIndex));  //Start button remapped at present

            else
                return (IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }

        
        /// <summary>
        /// Escape always cancels; when remapped only remap slot 3 counts on the pad, otherwise both
        /// B and Back do.
        /// </summary>
        public bool IsMenuCancel(ExtendedPlayerIndex? controllingPlayer, out ExtendedPlayerIndex playerIndex) {

            if (Global.remapControls)
                return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.remapButtons[3], controllingPlayer, out playerIndex)); //B button is remapped is Global.remapButtons[3]
            else
                return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Menu directions take a new press of the arrow key, the D-pad or the left stick pushed
        /// that way; the playerIndex out value is thrown away.
        /// </summary>
        public bool IsMenuUp(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            return (IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex));
        }

        public bool IsMenuDown(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            return (IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex));
        }

        public bool IsMenuLeft(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            return (IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex));
        }

        public bool IsMenuRight(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            return (IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                    IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Escape always pauses; remapped pads use slot 8 only, while unmapped pads accept Back or
        /// Start, so in the default layout Back both cancels menus and pauses.
        /// </summary>
        public bool IsPauseGame(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Global.remapButtons[8], controllingPlayer, out playerIndex));  //Start button remapped.
            else
                return (IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                        IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Shoulder and trigger checks each read one remap slot: left shoulder 7, right shoulder 6,
        /// left trigger 5, right trigger 4. All are new-press checks that fire once per press.
        /// </summary>
        public bool IsShoulderLeft(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsNewButtonPress(Global.remapButtons[7], controllingPlayer, out playerIndex)); //LeftShoulder is remapped at present
            else
                return (IsNewButtonPress(Buttons.LeftShoulder, controllingPlayer, out playerIndex));
        }

        public bool IsShoulderRight(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsNewButtonPress(Global.remapButtons[6], controllingPlayer, out playerIndex));  //RightShoulder is remapped at present
            else
                return (IsNewButtonPress(Buttons.RightShoulder, controllingPlayer, out playerIndex));
        }

        public bool IsTriggerLeft(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsNewButtonPress(Global.remapButtons[5], controllingPlayer, out playerIndex));  //LeftTrigger is remapped at present
            else
                return (IsNewButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex));
        }

        public bool IsTriggerRight(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsNewButtonPress(Global.remapButtons[4], controllingPlayer, out playerIndex));  //RightTrigger is remapped at present
            else
                return (IsNewButtonPress(Buttons.RightTrigger, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Stick directions use the held test, so they stay true for as long as the left stick is
        /// pushed that way; unlike the menu versions they ignore the keyboard and the D-pad.
        /// </summary>
        public bool IsInputUp(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;
            return (IsButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex));
        }

        public bool IsInputDown(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;
            return (IsButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex));
        }

        public bool IsInputLeft(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;
            return (IsButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex));
        }

        public bool IsInputRight(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;
            return (IsButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex));
        }


        /// <summary>
        /// Reads remap slot 0, the same slot IsMenuSelect accepts, so one press answers true to
        /// both when both are checked on the same frame.
        /// </summary>
        public bool IsInputNewJump(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsNewButtonPress(Global.remapButtons[0], controllingPlayer, out playerIndex));  //buttons.A is remapped at present
            else
                return (IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Held form of the jump check, true on every frame the jump button stays down.
        /// </summary>
        public bool IsInputJump(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsButtonPress(Global.remapButtons[0], controllingPlayer, out playerIndex));  //buttons.A is remapped at present
            else
                return (IsButtonPress(Buttons.A, controllingPlayer, out playerIndex));
        }

        /// <summary>
        /// Run holds while either trigger is down; when remapped these are slots 4 and 5, the same
        /// slots the trigger checks read.
        /// </summary>
        public bool IsInputRun(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;
            if (Global.remapControls)
                return (IsButtonPress(Global.remapButtons[4], controllingPlayer, out playerIndex) ||  //Right trigger is remapped at present
                        IsButtonPress(Global.remapButtons[5], controllingPlayer, out playerIndex));  //Left trigger is remapped at present
            else
                return (IsButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex) ||
                        IsButtonPress(Buttons.RightTrigger, controllingPlayer, out playerIndex));

        }

        /// <summary>
        /// Held counterpart of IsTriggerLeft, reading the same remap slot 5 when remapping is on.
        /// </summary>
        public bool IsInputLeftTrigger(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;
            if (Global.remapControls)
                return (IsButtonPress(Global.remapButtons[5], controllingPlayer, out playerIndex));  //Left trigger is remapped at present
            else
                return (IsButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex));

        }

        /// <summary>
        /// Polls the pad live instead of reading CurrentGamePadStates, so the answer does not wait
        /// for Update. controllingPlayer must have a value, since casting a null nullable throws
        /// InvalidOperationException; the index split matches Update.
        /// </summary>
        public bool IsGamepadConnected(ExtendedPlayerIndex? controllingPlayer) {
            GamePadState state;
            if ((int)(ExtendedPlayerIndex)controllingPlayer < 4)
                state = GamePad.GetState((PlayerIndex)controllingPlayer);
            else
                state = inputManager.GetGamePad(controllingPlayer.Value).GetState();
            if (state.IsConnected)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Returns thumbstick values as a Vector2.  Just (X,Left.Y) no fancy stuff.
        /// </summary>
        public Vector2 getLeftStick(ExtendedPlayerIndex? controllingPlayer) {
            // Like IsGamepadConnected this reads live state, so the vector can differ from what
            // the cached button checks saw this frame; X and Y are the left stick axes as
            // GamePadState reports them.
            GamePadState state;
            if ((int)(ExtendedPlayerIndex)controllingPlayer < 4)
                state = GamePad.GetState((PlayerIndex)controllingPlayer);
            else
                state = inputManager.GetGamePad(controllingPlayer.Value).GetState();
            return new Vector2(state.ThumbSticks.Left.X, state.ThumbSticks.Left.Y);
        }

        /// <summary>
        /// Returns thumbstick values as a Vector2.  Just (X,Right.Y) no fancy stuff.
        /// </summary>
        public Vector2 getRightStick(ExtendedPlayerIndex? controllingPlayer) {
            // Same live read as getLeftStick, returning the right stick's axes.
            GamePadState state;
            if ((int)(ExtendedPlayerIndex)controllingPlayer < 4)
                state = GamePad.GetState((PlayerIndex)controllingPlayer);
            else
                state = inputManager.GetGamePad(controllingPlayer.Value).GetState();
            return new Vector2(state.ThumbSticks.Right.X, state.ThumbSticks.Right.Y);
        }

        /// <summary>
        /// Reset is a new press of Y, or of remap slot 2 when remapping is on.
        /// </summary>
        public bool IsReset(ExtendedPlayerIndex? controllingPlayer) {
            ExtendedPlayerIndex playerIndex;

            if (Global.remapControls)
                return (IsNewButtonPress(Global.remapButtons[2], controllingPlayer, out playerIndex));  //buttons.Y is remapped at present
            else
                return (IsNewButtonPress(Buttons.Y, controllingPlayer, out playerIndex));
        }

        public bool RemapControls {
            get { return remappedControls; }
            set { remappedControls = value; }
        }

        /// <summary>
        /// Injects a keyboard snapshot for slot i and shifts the old current one into last just as
        /// Update does, so a following IsNewKeyPress compares against the state it replaced; i must
        /// be 0 to 7.
        /// </summary>
        public void setCurrentKeyboardStates(KeyboardState currentKeyboardStates, int i) {
            LastKeyboardStates[i] = CurrentKeyboardStates[i];
            CurrentKeyboardStates[i] = currentKeyboardStates;
        }

        /// <summary>
        /// Pad counterpart of setCurrentKeyboardStates, with the same shifting and index range.
        /// </summary>
        public void setCurrentGamePadStates(GamePadState currentGamePadStates, int i) {
            LastGamePadStates[i] = CurrentGamePadStates[i];
            CurrentGamePadStates[i] = currentGamePadStates;
        }


    }
}
