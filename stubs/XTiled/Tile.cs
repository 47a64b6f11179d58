// Stand-in for FuncWorks.XNA.XTiled, an outside library no package registry serves; written
// from the game's calls.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FuncWorks.XNA.XTiled
{
    /// <summary>
    /// One tile of a tileset, as listed in Map.SourceTiles: its image and its custom properties.
    /// </summary>
    public class Tile
    {
        #region Members

        /// <summary>
        /// Custom properties of the tile, empty when it has none.
        /// </summary>
        public Dictionary<string, Property> Properties { get; internal set; }

        /// <summary>
        /// Tileset image and the tile's rectangle on it.
        /// </summary>
        internal Texture2D Texture;
        internal Rectangle Source;

        #endregion
    }

    /// <summary>
    /// A tile placed in a layer cell: which source tile, and how Tiled's flip flags turn it.
    /// </summary>
    public class TileData
    {
        #region Members

        /// <summary>
        /// Index of the tile in Map.SourceTiles.
        /// </summary>
        public int SourceID { get; internal set; }

        /// <summary>
        /// Clockwise rotation in radians about the tile's centre.
        /// </summary>
        public float Rotation { get; internal set; }

        /// <summary>
        /// Flips applied to the image before the rotation.
        /// </summary>
        public SpriteEffects Effects { get; internal set; }

        #endregion
    }
}
