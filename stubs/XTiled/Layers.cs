// Stand-in for FuncWorks.XNA.XTiled, an outside library no package registry serves; written
// from the game's calls.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FuncWorks.XNA.XTiled
{
    /// <summary>
    /// A Tiled tile layer.
    /// </summary>
    public class TileLayer
    {
        #region Members

        public string Name { get; internal set; }

        /// <summary>
        /// Cells indexed [x][y], null where the layer is empty.
        /// </summary>
        public TileData[][] Tiles { get; internal set; }

        internal bool Visible;
        internal float Opacity;

        #endregion
    }

    /// <summary>
    /// A Tiled object group.
    /// </summary>
    public class ObjectLayer
    {
        #region Members

        public string Name { get; internal set; }
        public MapObject[] MapObjects { get; internal set; }

        #endregion
    }

    /// <summary>
    /// One object of an object group.
    /// </summary>
    public class MapObject
    {
        #region Members

        public string Name { get; internal set; }

        /// <summary>
        /// Position and size in map pixels.
        /// </summary>
        public Rectangle Bounds { get; internal set; }

        /// <summary>
        /// Custom properties of the object, empty when it has none.
        /// </summary>
        public Dictionary<string, Property> Properties { get; internal set; }

        /// <summary>
        /// The object's polyline, null unless it is one.
        /// </summary>
        public Polyline Polyline { get; internal set; }

        #endregion
    }

    /// <summary>
    /// Points of a polyline object.
    /// </summary>
    public class Polyline
    {
        #region Members

        /// <summary>
        /// The points in absolute map pixels.
        /// </summary>
        public Vector2[] Points { get; internal set; }

        #endregion
    }
}
