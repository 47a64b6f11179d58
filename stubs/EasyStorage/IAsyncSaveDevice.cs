// Stand-in for the outside library EasyStorage, written from the game's calls to it.
using System;

namespace EasyStorage
{
    #region IAsyncSaveDevice
    /// <summary>
    /// A save device that also writes files and tells when a write is done.
    /// </summary>
    public interface IAsyncSaveDevice : ISaveDevice
    {
        /// <summary>
        /// Raised when a SaveAsync has written its file.
        /// </summary>
        event EventHandler<FileActionCompletedEventArgs> SaveCompleted;

        /// <summary>
        /// Runs the action on a stream writing the file, replacing what it held.
        /// </summary>
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
    }
    #endregion
}
