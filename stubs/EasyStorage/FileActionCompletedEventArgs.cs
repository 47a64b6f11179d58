// Stand-in for the outside library EasyStorage, written from the game's calls to it.
using System;

namespace EasyStorage
{
    #region FileActionCompletedEventArgs
    /// <summary>
    /// Arguments of SaveCompleted.
    /// </summary>
    public class FileActionCompletedEventArgs : EventArgs
    {
    }
    #endregion
}
