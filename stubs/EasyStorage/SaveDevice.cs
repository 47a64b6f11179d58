// Stand-in for the outside library EasyStorage, written from the game's calls to it.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    #region SaveDevice
    /// <summary>
    /// A game component keeping each container's files in a folder. Saves are done at once,
    /// before SaveAsync returns.
    /// </summary>
    public abstract class SaveDevice : GameComponent, IAsyncSaveDevice
    {
        #region Initialization
        protected SaveDevice()
            : base(null)
        {
        }
        #endregion

        #region Events
        public event EventHandler<FileActionCompletedEventArgs> SaveCompleted;
        #endregion

        #region Properties
        public abstract bool IsReady { get; }
        #endregion

        #region Files
        /// <summary>
        /// The folder that holds the container's files.
        /// </summary>
        protected abstract string GetContainerFolder(string containerName);

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(Path.Combine(GetContainerFolder(containerName), fileName));
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (FileStream stream = File.OpenRead(Path.Combine(GetContainerFolder(containerName), fileName)))
            {
                loadAction(stream);
            }
        }

        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            string folder = GetContainerFolder(containerName);
            Directory.CreateDirectory(folder);
            using (FileStream stream = File.Create(Path.Combine(folder, fileName)))
            {
                saveAction(stream);
            }

            if (SaveCompleted != null)
                SaveCompleted(this, new FileActionCompletedEventArgs());
        }
        #endregion
    }
    #endregion
}
