// Stand-in for FuncWorks.XNA.XTiled, an outside library no package registry serves; written
// from the game's calls.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FuncWorks.XNA.XTiled
{
    /// <summary>
    /// An orthogonal Tiled map, loaded with ContentManager.Load&lt;Map&gt; through MapReader.
    /// </summary>
    public class Map
    {
        #region Members

        /// <summary>
        /// Size in tiles.
        /// </summary>
        public int Width { get; internal set; }
        public int Height { get; internal set; }

        /// <summary>
        /// Cell size in pixels.
        /// </summary>
        public int TileWidth { get; internal set; }
        public int TileHeight { get; internal set; }

        /// <summary>
        /// Tile layers and object groups, each in file order.
        /// </summary>
        public List<TileLayer> TileLayers { get; internal set; }
        public List<ObjectLayer> ObjectLayers { get; internal set; }

        /// <summary>
        /// Every tile of every tileset, in tileset order; TileData.SourceID indexes it.
        /// </summary>
        public Tile[] SourceTiles { get; internal set; }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws the tiles of a layer at their world pixel positions. The sprite batch carries
        /// the camera; region, in world pixels, only skips the tiles off it. A tile is drawn with
        /// its bottom-left on its cell's bottom-left, turned about its centre.
        /// </summary>
        public void DrawLayer(SpriteBatch spriteBatch, int layer, Rectangle region, float depth)
        {
            TileLayer tileLayer = TileLayers[layer];
            if (!tileLayer.Visible)
                return;

            Color color = Color.White * tileLayer.Opacity;
            int startX = Math.Max(0, region.Left / TileWidth - 1);
            int endX = Math.Min(tileLayer.Tiles.Length, region.Right / TileWidth + 2);
            for (int x = startX; x < endX; x++)
            {
                TileData[] column = tileLayer.Tiles[x];
                int startY = Math.Max(0, region.Top / TileHeight - 1);
                int endY = Math.Min(column.Length, region.Bottom / TileHeight + 2);
                for (int y = startY; y < endY; y++)
                {
                    TileData data = column[y];
                    if (data == null)
                        continue;

                    Tile tile = SourceTiles[data.SourceID];
                    Vector2 half = new Vector2(tile.Source.Width / 2f, tile.Source.Height / 2f);
                    Vector2 position = new Vector2(x * TileWidth + half.X, (y + 1) * TileHeight - half.Y);
                    spriteBatch.Draw(tile.Texture, position, tile.Source, color, data.Rotation, half, 1f, data.Effects, depth);
                }
            }
        }

        #endregion
    }
}
