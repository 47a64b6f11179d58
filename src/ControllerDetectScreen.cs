/*
 * Shows a "Press Start" screen that waits for any connected gamepad, then has that player pick a
 * storage device. HandleInput checks pads 0 to 7 each frame and passes the pressing pad's index to
 * PromptSaveDevice, which creates a shared EasyStorage device; once a device is selected it is
 * stored in Global.SaveDevice and ControllerDetectScreen2 is pushed for that pad. The menu entry
 * route pushes MainMenuScreen instead, cancelling asks before exiting the game, and
 * CheckForRemappedControls loads saved button remaps from the chosen device.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Nuclex.Input;
using EasyStorage;

namespace Afterdeath
{
    #region Controller Detect Screen
    class ControllerDetectScreen : MenuScreen
    {
        #region Fields
        /// <summary>
        /// Player chosen through the menu entry; kept apart from the inherited ControllingPlayer
        /// that the second constructor sets.
        /// </summary>
        ExtendedPlayerIndex controllingPlayer;

        IAsyncSaveDevice saveDevice;

        string activeControllers;

        string APressed;
        string BPressed;
        string XPressed;
        string YPressed;
        string StartPressed;
        string thumbstickMoved;
        #endregion
        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public ControllerDetectScreen()
            : base("")
        {
            // Create our menu entry.
            MenuEntry playGameMenuEntry = new MenuEntry("Press Start");

            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;

            // Add entry to the menu.
            MenuEntries.Add(playGameMenuEntry);
        }

        public ControllerDetectScreen(ExtendedPlayerIndex? controllingPlayer)
            : base("")
        {
            this.ControllingPlayer = controllingPlayer;

            // Create our menu entry.
            MenuEntry playGameMenuEntry = new MenuEntry("Press Start");

            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;

            // Add entry to the menu.
            MenuEntries.Add(playGameMenuEntry);
        }

        /// <summary>
        /// Reads nine button codes, one integer per line in order, into Global.remapButtons[0] to
        /// [8] and turns remapping on. The return value reflects only whether the controls file
        /// exists; a missing or non-numeric line makes Int32.Parse throw.
        /// </summary>
        private bool CheckForRemappedControls()
        {
            if (Global.SaveDevice.FileExists(Global.containerName, Global.fileName_controls))
            {
                Global.SaveDevice.Load(Global.containerName, Global.fileName_controls, stream =>
                {
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        Global.remapButtons[0] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[1] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[2] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[3] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[4] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[5] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[6] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[7] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapButtons[8] = (Buttons)(Int32.Parse(reader.ReadLine()));
                        Global.remapControls = true;
                    }
                });
                return true;
            }
            return false;
        }
        #endregion

        #region Handle Input


        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            ExtendedPlayerIndex selectingPlayer;

            // The extra controllers respond to any face, shoulder, trigger, back or start button.
            for (int i = 4; i < 8; i++)
            {
                // Pads 4 to 7 are the extended indices; each connected one is checked for a new
                // press of any of ten buttons. The || chain stops at the first match, so one pad
                // prompts once per frame, but several pads pressing in the same frame each start
                // their own prompt.
                if (input.CurrentGamePadStates[i].IsConnected)
                {
                    if (input.IsNewButtonPress(Buttons.A, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.B, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.X, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.Y, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.LeftShoulder, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.RightShoulder, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.LeftTrigger, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.RightTrigger, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.Back, (ExtendedPlayerIndex)i, out selectingPlayer) || input.IsNewButtonPress(Buttons.Start, (ExtendedPlayerIndex)i, out selectingPlayer))
                    {
                        PromptSaveDevice(i);
                    }
                }
            }

            // The first four controllers use the regular menu select.
            for (int i = 0; i < 4; i++)
            {
                // Pads 0 to 3 use InputState's menu-select check instead; a connected pad that
                // selects starts the prompt with its own index.
                if (input.CurrentGamePadStates[i].IsConnected && input.IsMenuSelect((ExtendedPlayerIndex)i, out selectingPlayer))
                {
                    PromptSaveDevice(i);
                }
            }
        }

        /// <summary>
        /// Overload taking the player directly; it and the event handler below both push
        /// MainMenuScreen only while this screen is active.
        /// </summary>
        public void PlayGameMenuEntrySelected(ExtendedPlayerIndex e)
        {
            controllingPlayer = e;

            if (this.IsActive)
            {
                this.ScreenManager.AddScreen(new MainMenuScreen(), controllingPlayer);
            }
        }
        #endregion
        #region Play Game Menu Entry
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            controllingPlayer = e.ExtendedPlayerIndex;

            if (IsActive)
            {
                this.ScreenManager.AddScreen(new MainMenuScreen(), controllingPlayer);
            }
        }

        #endregion



        #region Cancel

        protected override void OnCancel(ExtendedPlayerIndex playerIndex)
        {
            // Cancel asks for confirmation first; accepting ends the game through Game.Exit.
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen("Are you sure you want to exit?");

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }


        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Each call creates a new SharedSaveDevice and adds it to Game.Components, so it updates
        /// and shows its selector in later frames; saveDevice keeps only the latest one.
        /// </summary>
        private void PromptSaveDevice(int playerIndex)
        {
            SharedSaveDevice device = new SharedSaveDevice();

            // Add it to the Game.Components collection, which enables it to update itself every frame.
            ScreenManager.Game.Components.Add(device);

            saveDevice = device;

            // Answering Force to a cancelled selector or a lost device makes EasyStorage require a
            // device again instead of carrying on without one.
            device.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;

            device.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;

            device.PromptForDevice();

            // Attached after PromptForDevice; the handler keeps the chosen device in
            // Global.SaveDevice for later file access, then pushes ControllerDetectScreen2 for the
            // pad that pressed, but only if this screen is still active.
            device.DeviceSelected += (s, e) =>
            {
                Global.SaveDevice = (SaveDevice)s;
                if(this.IsActive)
                    this.ScreenManager.AddScreen(new ControllerDetectScreen2((ExtendedPlayerIndex)playerIndex), (ExtendedPlayerIndex)playerIndex);
            };


            saveDevice.SaveCompleted += saveDevice_SaveCompleted;
        }

        /// <summary>
        /// Only writes a trace line when a save on this device finishes.
        /// </summary>
        void saveDevice_SaveCompleted(object sender, FileActionCompletedEventArgs args)
        {
            System.Diagnostics.Trace.WriteLine("========= Save Completed! =========");
        }

        public override void Draw(GameTime gameTime)
        {
            // The menu is drawn only while IsActive is true.
            if (IsActive)
            {
                base.Draw(gameTime);
            }
        }
        #endregion
    }
    #endregion
}
