// Content pipeline side of the FuncWorks.XNA.XTiled stand-in, an outside library no package
// registry serves; written from the game's calls.
using System.Collections.Generic;

namespace FuncWorks.XNA.XTiled.Pipeline
{
    /// <summary>
    /// A Tiled map as read by TmxImporter and written by MapWriter. Plain data only, so the
    /// extension needs no reference to the runtime assembly.
    /// </summary>
    public class MapContent
    {
        #region Members

        public int Width;
        public int Height;
        public int TileWidth;
        public int TileHeight;

        /// <summary>
        /// Tileset image asset names, relative to the map's folder, '/'-separated, no extension.
        /// </summary>
        public List<string> Images = new List<string>();

        /// <summary>
        /// Every tile of every tileset, in tileset order.
        /// </summary>
        public List<TileContent> SourceTiles = new List<TileContent>();

        public List<TileLayerContent> TileLayers = new List<TileLayerContent>();
        public List<ObjectLayerContent> ObjectLayers = new List<ObjectLayerContent>();

        #endregion
    }

    /// <summary>
    /// One tileset tile: its image, its rectangle there and its properties.
    /// </summary>
    public class TileContent
    {
        #region Members

        public int Image;
        public int X, Y, Width, Height;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();

        #endregion
    }

    /// <summary>
    /// A tile layer. SourceIDs holds row-major indices into SourceTiles, -1 where empty; Flags
    /// holds Tiled's horizontal, vertical and diagonal flip bits as 4, 2 and 1.
    /// </summary>
    public class TileLayerContent
    {
        #region Members

        public string Name;
        public bool Visible;
        public float Opacity;
        public int Width, Height;
        public int[] SourceIDs;
        public byte[] Flags;

        #endregion
    }

    /// <summary>
    /// An object group.
    /// </summary>
    public class ObjectLayerContent
    {
        #region Members

        public string Name;
        public List<ObjectContent> Objects = new List<ObjectContent>();

        #endregion
    }

    /// <summary>
    /// One object. Polyline holds absolute map pixel points (x, y pairs), null unless the object
    /// is a polyline.
    /// </summary>
    public class ObjectContent
    {
        #region Members

        public string Name;
        public int X, Y, Width, Height;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public List<float> Polyline;

        #endregion
    }
}
