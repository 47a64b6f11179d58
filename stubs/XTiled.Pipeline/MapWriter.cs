// Content pipeline side of the FuncWorks.XNA.XTiled stand-in, an outside library no package
// registry serves; written from the game's calls.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace FuncWorks.XNA.XTiled.Pipeline
{
    /// <summary>
    /// Writes a map for FuncWorks.XNA.XTiled.MapReader, which reads the fields in this order.
    /// </summary>
    [ContentTypeWriter]
    public class MapWriter : ContentTypeWriter<MapContent>
    {
        #region Writing

        protected override void Write(ContentWriter output, MapContent value)
        {
            output.Write(value.Width);
            output.Write(value.Height);
            output.Write(value.TileWidth);
            output.Write(value.TileHeight);

            output.Write(value.Images.Count);
            foreach (string image in value.Images)
                output.Write(image);

            output.Write(value.SourceTiles.Count);
            foreach (TileContent tile in value.SourceTiles)
            {
                output.Write(tile.Image);
                output.Write(tile.X);
                output.Write(tile.Y);
                output.Write(tile.Width);
                output.Write(tile.Height);
                WriteProperties(output, tile.Properties);
            }

            // Cells column by column, as the runtime's Tiles[x][y].
            output.Write(value.TileLayers.Count);
            foreach (TileLayerContent layer in value.TileLayers)
            {
                output.Write(layer.Name);
                output.Write(layer.Visible);
                output.Write(layer.Opacity);
                output.Write(layer.Width);
                output.Write(layer.Height);
                for (int x = 0; x < layer.Width; x++)
                {
                    for (int y = 0; y < layer.Height; y++)
                    {
                        output.Write(layer.SourceIDs[y * layer.Width + x]);
                        output.Write(layer.Flags[y * layer.Width + x]);
                    }
                }
            }

            output.Write(value.ObjectLayers.Count);
            foreach (ObjectLayerContent layer in value.ObjectLayers)
            {
                output.Write(layer.Name);
                output.Write(layer.Objects.Count);
                foreach (ObjectContent mapObject in layer.Objects)
                {
                    output.Write(mapObject.Name);
                    output.Write(mapObject.X);
                    output.Write(mapObject.Y);
                    output.Write(mapObject.Width);
                    output.Write(mapObject.Height);
                    WriteProperties(output, mapObject.Properties);
                    output.Write(mapObject.Polyline != null);
                    if (mapObject.Polyline != null)
                    {
                        output.Write(mapObject.Polyline.Count / 2);
                        foreach (float coordinate in mapObject.Polyline)
                            output.Write(coordinate);
                    }
                }
            }
        }

        static void WriteProperties(ContentWriter output, Dictionary<string, string> properties)
        {
            output.Write(properties.Count);
            foreach (KeyValuePair<string, string> property in properties)
            {
                output.Write(property.Key);
                output.Write(property.Value);
            }
        }

        #endregion

        #region Runtime names

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "FuncWorks.XNA.XTiled.MapReader, FuncWorks.XNA.XTiled";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "FuncWorks.XNA.XTiled.Map, FuncWorks.XNA.XTiled";
        }

        #endregion
    }
}
