// Stand-in for the outside library EasyStorage, written from the game's calls to it.
namespace EasyStorage
{
    #region ISaveDevice
    /// <summary>
    /// Reads files kept in named containers.
    /// </summary>
    public interface ISaveDevice
    {
        /// <summary>
        /// Whether a device has been chosen, so files can be written.
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Whether the container holds the file.
        /// </summary>
        bool FileExists(string containerName, string fileName);

        /// <summary>
        /// Runs the action on a stream reading the file; its exceptions are let out.
        /// </summary>
        void Load(string containerName, string fileName, FileAction loadAction);
    }
    #endregion
}
