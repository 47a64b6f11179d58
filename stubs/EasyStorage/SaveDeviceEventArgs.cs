// Stand-in for the outside library EasyStorage, written from the game's calls to it.
using System;

namespace EasyStorage
{
    #region SaveDeviceEventResponse
    /// <summary>
    /// What a save device does after its selector was cancelled or its device went away.
    /// </summary>
    public enum SaveDeviceEventResponse
    {
        Nothing,
        Force
    }
    #endregion

    #region SaveDeviceEventArgs
    /// <summary>
    /// Arguments of DeviceSelectorCanceled and DeviceDisconnected; the handler sets Response.
    /// </summary>
    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }
    #endregion
}
