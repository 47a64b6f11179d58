#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Nuclex.Input;
using EasyStorage;
using System.IO;
#endregion

namespace Afterdeath
{
    /// <summary>
    /// Checks the controlling player's input device for saved control remaps
    /// and then moves on to the controller setup or the main menu.
    /// </summary>
    class ControllerDetectScreen2 : MenuScreen
    {
        ExtendedPlayerIndex controllingPlayer;
        bool forceRemap;

        #region Initialization
        

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public ControllerDetectScreen2(ExtendedPlayerIndex? controllingPlayer)
            : base("")
        {
            this.controllingPlayer = controllingPlayer.Value;
            if (controllingPlayer.Value > ExtendedPlayerIndex.Four)
            {
                forceRemap = true;
                
            }
            else forceRemap = false;

        }


        //mainscreen doesn't have direct access to the controllingplayer so it receives it from the ControllerScreen
        public void PlayGameMenuEntrySelected(ExtendedPlayerIndex e)
        {
            controllingPlayer = e;

            if (IsActive)
            {
                ScreenManager.AddScreen(new MainMenuScreen(), controllingPlayer);
                return;

            }       
            else return;
        }
        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            controllingPlayer = (e.ExtendedPlayerIndex);

            if (IsActive)
            {
                ScreenManager.AddScreen(new MainMenuScreen(), controllingPlayer);
                return;

            }

            else return;
           
        }

        public void RunControllerSetup(ExtendedPlayerIndex e)
        {
            controllingPlayer = e;
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Loads any remapped controls and moves on to the controller setup or the main menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            //if not found check for remapped controls, load if found
            if (!CheckForRemappedControls())
            {
                if (forceRemap)
                    {
                        ScreenManager.AddScreen(new ControllerSetupScreen(controllingPlayer), controllingPlayer);
                    }
                    else ScreenManager.AddScreen(new MainMenuScreen(), controllingPlayer);
              }
            else ScreenManager.AddScreen(new MainMenuScreen(), controllingPlayer);

            forceRemap = false;
            ScreenManager.RemoveScreen(this);    
        }


        /// <summary>
        /// This is a method that checks if there is an entry for the controlls for the controller that was just plugged in and loads it if found
        /// </summary>
        private bool CheckForRemappedControls()
        {
            if(Global.SaveDevice.FileExists(Global.containerName, Global.fileName_controls))
            {
                Global.SaveDevice.Load(Global.containerName,Global.fileName_controls,delegate(Stream stream)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        Global.remapButtons[0] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[1] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[2] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[3] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[4] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[5] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[6] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[7] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());
                        Global.remapButtons[8] = (Microsoft.Xna.Framework.Input.Buttons)Int32.Parse(reader.ReadLine());

                        if (ControllingPlayer.Value > ExtendedPlayerIndex.Four)
                        {
                            Global.remapControls = true;
                        }
                    }

                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the user cancels, ask if they want to exit the game.
        /// </summary>
        protected override void OnCancel(ExtendedPlayerIndex playerIndex)
        {
            const string message = "Are you sure you want to exit?";

            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(message);

            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;

            ScreenManager.AddScreen(confirmExitMessageBox, playerIndex);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        /// you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }


        #endregion
    }
}
