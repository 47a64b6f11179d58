// Stand-in for the outside library EasyStorage, written from the game's calls to it.
using System.IO;

namespace EasyStorage
{
    #region FileAction
    /// <summary>
    /// Reads or writes one save file through the stream it is given.
    /// </summary>
    public delegate void FileAction(Stream stream);
    #endregion
}
