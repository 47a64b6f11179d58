/*
 * Runs a first-time gamepad mapping pass for one player. On each call, HandleInput looks for a
 * newly pressed button on that player's pad, stores it in the shared Global.remapButtons slot
 * chosen by the remapButton counter, and advances the counter. Draw shows the prompt that the same
 * counter selects. When the counter reaches Done, the mapping is flagged as active and written to
 * storage if the save device is ready. The screen then swaps itself for the main menu.
 */
using System;
using System.Linq;
using Nuclex.Input;

namespace Afterdeath
{
    /// <summary>
    /// The screen manager calls HandleInput and Draw on this screen. The MenuScreen base is given
    /// an empty title.
    /// </summary>
    class ControllerSetupScreen : MenuScreen
    {
        #region Initialization
        string headerMessage = "First Time Controller Setup";
        /// <summary>
        /// Drawn at half scale, under the first header line.
        /// </summary>
        string headerMessage2 = "You can remap these controls from the options menu later.";
        private ExtendedPlayerIndex controllingPlayer;

        private ControllerDetectScreen2 returnScreen;
        /// <summary>
        /// The prompt for the current step, indexed by the integer value of remapButton. A prompt
        /// names one button, but HandleInput records whichever button is actually pressed.
        /// </summary>
        string[] message = new String[] { "Non-standard controller detected. Press A to set the jump button.", 
                                "Press X to set a menu button.", 
                                "Press Y to set a menu button.", 
                                "Press B to set a menu button.", 
                                "Press the right trigger to set the run button.", 
                                "Press the left trigger to set an action button.", 
                                "Press the right bumper to set a menu button.", 
                                "Press the left bumper to set a menu button.", 
                                "Press Start to play the game!" };
        /// <summary>
        /// Progress counter that indexes both Global.remapButtons and message. As a field it starts
        /// at the enum's zero value, and it only moves forward by one per accepted press.
        /// </summary>
        Global.RemapButtonsEnum remapButton;

        public ControllerSetupScreen(ExtendedPlayerIndex? controllingPlayer) : base("")
        {
            // Reading .Value throws InvalidOperationException when the argument is null, so
            // callers must supply a player.
            this.controllingPlayer = controllingPlayer.Value;
        }

        #endregion


        public override void HandleInput(InputState input, Microsoft.Xna.Framework.GameTime gameTime)
        {
            ExtendedPlayerIndex player;

            // Nothing is read or recorded while this player's pad is disconnected. The player
            // enum's integer value is used directly as the index into the pad states.
            if (input.CurrentGamePadStates[(int)controllingPlayer].IsConnected)
            {
                // The else-if chain accepts at most one button per call, so pressing two buttons
                // together fills only one slot. Earlier checks win: A over B, B over X, and so on
                // down the list. The out player value is not used afterwards.
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.A, controllingPlayer, out player))
                {
                    // Example: with remapButton at 0, pressing A stores Buttons.A in slot 0 and
                    // moves the counter to 1, so the next press fills slot 1.
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.A;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.B, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.B;
                    remapButton++;
                }
                else 
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.X, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.X;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Y, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.Y;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.LeftShoulder;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.RightShoulder, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.RightShoulder;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftTrigger, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.LeftTrigger;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.RightTrigger, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.RightTrigger;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Back, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.Back;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Start, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.Start;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.BigButton, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.BigButton;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadDown, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.DPadDown;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadUp, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.DPadUp;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadLeft, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.DPadLeft;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadRight, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.DPadRight;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftStick, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.LeftStick;
                    remapButton++;
                }
                else
                if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.RightStick, controllingPlayer, out player))
                {
                    Global.remapButtons[(int)remapButton] = Microsoft.Xna.Framework.Input.Buttons.RightStick;
                    remapButton++;
                }

                // This runs in the same call as the recording step, so the final press both fills
                // the last slot and ends the setup.
                if (remapButton == Global.RemapButtonsEnum.Done)
                {
                    // The flag is set even when the save below is skipped.
                    Global.remapControls = true;

                    // If the device is not ready, no file is written for this mapping.
                    if(Global.SaveDevice.IsReady)
                    {
                        // SaveAsync is given a delegate that writes to the provided stream. The
                        // screen switch below follows straight after this call in the same method.
                        Global.SaveDevice.SaveAsync(Global.containerName, Global.fileName_controls,
                        delegate(System.IO.Stream stream)
                        {
                            // Disposing the writer at the end of the block flushes the written
                            // lines into the stream.
                            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(stream))
                            {
                                //store control mappings.
                                for (int i = 0; i < (int)Global.RemapButtonsEnum.Done; i++)
                                {                                    
                                    // Each slot becomes one line holding the integer value of its
                                    // Buttons flag, in slot order from 0 up to Done minus one.
                                    // Anything loading this file must read the lines in that same
                                    // order.
                                    writer.WriteLine((int)Global.remapButtons[i]);
                                }
                            }
                        });
                    }

                    // The main menu is added before this screen is removed, and it keeps the same
                    // controlling player.
                    ScreenManager.AddScreen(new MainMenuScreen(), controllingPlayer);
                    ScreenManager.RemoveScreen(this);
                }
            }
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Both objects come from the screen manager, so this screen creates no drawing
            // resources of its own.
            Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Microsoft.Xna.Framework.Graphics.SpriteFont font = ScreenManager.Font;

            spriteBatch.Begin();

            //Draw the header message
            spriteBatch.DrawString(font, headerMessage, new Microsoft.Xna.Framework.Vector2(640 - font.MeasureString(headerMessage).X / 2, 300), Microsoft.Xna.Framework.Color.White);
            // Each string is centred on x = 640 by subtracting half of its drawn width. At scale
            // 0.5 the drawn width is half the measured width, so the offset is X/4. For example, a
            // 400-pixel measure starts at 540.
            spriteBatch.DrawString(font, headerMessage2, new Microsoft.Xna.Framework.Vector2(640 - font.MeasureString(headerMessage2).X / 4, 360), Microsoft.Xna.Framework.Color.White, 0, Microsoft.Xna.Framework.Vector2.Zero, .5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // At scale 0.75, half the drawn width is X × 0.75 / 2 = 3X/8. A 320-pixel measure
            // therefore starts at 640 − 120 = 520. The string shown is the prompt for the current
            // counter value.
            spriteBatch.DrawString(font, message[(int)remapButton], new Microsoft.Xna.Framework.Vector2(640 - font.MeasureString(message[(int)remapButton]).X * 3 / 8, 460), Microsoft.Xna.Framework.Color.White, 0, Microsoft.Xna.Framework.Vector2.Zero, .75f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            
            // Closes the Begin call above; every DrawString in this method must come between the
            // two calls.
            spriteBatch.End();
        }

        #region Data2Save
        private static EasyStorage.FileAction bd;
        #endregion
    }
}
