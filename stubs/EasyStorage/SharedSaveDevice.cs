// Stand-in for the outside library EasyStorage, written from the game's calls to it.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    #region SharedSaveDevice
    /// <summary>
    /// One save device for all players, keeping each container in a folder of that name under
    /// the user's local data folder. There is no device to choose: the device counts as chosen
    /// on the first Update after PromptForDevice, which raises DeviceSelected.
    /// </summary>
    public class SharedSaveDevice : SaveDevice
    {
        #region Fields
        private bool promptPending;
        private bool deviceSelected;
        #endregion

        #region Events
        /// <summary>
        /// Never raised, so handlers are not kept: there is no selector to cancel.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Never raised, so handlers are not kept: the folder cannot be unplugged.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Raised on the first Update after PromptForDevice, with this device as sender.
        /// </summary>
        public event EventHandler DeviceSelected;
        #endregion

        #region Properties
        public override bool IsReady
        {
            get { return deviceSelected; }
        }
        #endregion

        #region Device
        /// <summary>
        /// Asks for the device to be chosen on the next Update.
        /// </summary>
        public void PromptForDevice()
        {
            promptPending = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (promptPending)
            {
                promptPending = false;
                deviceSelected = true;
                if (DeviceSelected != null)
                    DeviceSelected(this, EventArgs.Empty);
            }
        }

        protected override string GetContainerFolder(string containerName)
        {
            // DoNotVerify: without it the path is empty while the data folder does not exist yet.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), containerName);
        }
        #endregion
    }
    #endregion
}
