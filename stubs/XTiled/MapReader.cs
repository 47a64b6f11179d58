// Stand-in for FuncWorks.XNA.XTiled, an outside library no package registry serves; written
// from the game's calls.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FuncWorks.XNA.XTiled
{
    /// <summary>
    /// Reads a map written by the FuncWorks.XNA.XTiled.Pipeline extension. Each tileset image is
    /// loaded as a Texture2D through the same ContentManager, by its asset name relative to the
    /// map's folder.
    /// </summary>
    public class MapReader : ContentTypeReader<Map>
    {
        #region Flip flags

        /// <summary>
        /// Tiled's flip bits as the pipeline stores them.
        /// </summary>
        const byte FlipHorizontal = 4;
        const byte FlipVertical = 2;
        const byte FlipDiagonal = 1;

        #endregion

        #region Reading

        protected override Map Read(ContentReader input, Map existingInstance)
        {
            Map map = new Map();
            map.Width = input.ReadInt32();
            map.Height = input.ReadInt32();
            map.TileWidth = input.ReadInt32();
            map.TileHeight = input.ReadInt32();

            // Tileset images, named relative to the map's folder without extension.
            string assetName = input.AssetName.Replace('\\', '/');
            string folder = assetName.Substring(0, assetName.LastIndexOf('/') + 1);
            Texture2D[] textures = new Texture2D[input.ReadInt32()];
            for (int i = 0; i < textures.Length; i++)
                textures[i] = input.ContentManager.Load<Texture2D>(folder + input.ReadString());

            map.SourceTiles = new Tile[input.ReadInt32()];
            for (int i = 0; i < map.SourceTiles.Length; i++)
            {
                Tile tile = new Tile();
                tile.Texture = textures[input.ReadInt32()];
                tile.Source = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                tile.Properties = ReadProperties(input);
                map.SourceTiles[i] = tile;
            }

            int count = input.ReadInt32();
            map.TileLayers = new List<TileLayer>(count);
            for (int i = 0; i < count; i++)
            {
                TileLayer layer = new TileLayer();
                layer.Name = input.ReadString();
                layer.Visible = input.ReadBoolean();
                layer.Opacity = input.ReadSingle();
                layer.Tiles = new TileData[input.ReadInt32()][];
                int height = input.ReadInt32();
                for (int x = 0; x < layer.Tiles.Length; x++)
                {
                    layer.Tiles[x] = new TileData[height];
                    for (int y = 0; y < height; y++)
                    {
                        int sourceID = input.ReadInt32();
                        byte flags = input.ReadByte();
                        if (sourceID >= 0)
                            layer.Tiles[x][y] = ToTileData(sourceID, flags);
                    }
                }
                map.TileLayers.Add(layer);
            }

            count = input.ReadInt32();
            map.ObjectLayers = new List<ObjectLayer>(count);
            for (int i = 0; i < count; i++)
            {
                ObjectLayer layer = new ObjectLayer();
                layer.Name = input.ReadString();
                layer.MapObjects = new MapObject[input.ReadInt32()];
                for (int j = 0; j < layer.MapObjects.Length; j++)
                {
                    MapObject mapObject = new MapObject();
                    mapObject.Name = input.ReadString();
                    mapObject.Bounds = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                    mapObject.Properties = ReadProperties(input);
                    if (input.ReadBoolean())
                    {
                        mapObject.Polyline = new Polyline();
                        mapObject.Polyline.Points = new Vector2[input.ReadInt32()];
                        for (int k = 0; k < mapObject.Polyline.Points.Length; k++)
                            mapObject.Polyline.Points[k] = input.ReadVector2();
                    }
                    layer.MapObjects[j] = mapObject;
                }
                map.ObjectLayers.Add(layer);
            }

            return map;
        }

        static Dictionary<string, Property> ReadProperties(ContentReader input)
        {
            int count = input.ReadInt32();
            Dictionary<string, Property> properties = new Dictionary<string, Property>(count);
            for (int i = 0; i < count; i++)
            {
                string name = input.ReadString();
                properties[name] = new Property { Value = input.ReadString() };
            }
            return properties;
        }

        /// <summary>
        /// Turns Tiled's flips into a sprite flip followed by a clockwise rotation. Tiled applies
        /// the diagonal flip (swapping x and y) first, then the horizontal, then the vertical.
        /// </summary>
        static TileData ToTileData(int sourceID, byte flags)
        {
            TileData data = new TileData();
            data.SourceID = sourceID;
            switch (flags)
            {
                case FlipHorizontal:
                    data.Effects = SpriteEffects.FlipHorizontally;
                    break;
                case FlipVertical:
                    data.Effects = SpriteEffects.FlipVertically;
                    break;
                case FlipHorizontal | FlipVertical:
                    data.Rotation = MathHelper.Pi;
                    break;
                case FlipDiagonal:
                    data.Effects = SpriteEffects.FlipVertically;
                    data.Rotation = MathHelper.PiOver2;
                    break;
                case FlipDiagonal | FlipHorizontal:
                    data.Rotation = MathHelper.PiOver2;
                    break;
                case FlipDiagonal | FlipVertical:
                    data.Rotation = 3 * MathHelper.PiOver2;
                    break;
                case FlipDiagonal | FlipHorizontal | FlipVertical:
                    data.Effects = SpriteEffects.FlipHorizontally;
                    data.Rotation = MathHelper.PiOver2;
                    break;
            }
            return data;
        }

        #endregion
    }
}
