// Content pipeline side of the FuncWorks.XNA.XTiled stand-in, an outside library no package
// registry serves; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace FuncWorks.XNA.XTiled.Pipeline
{
    /// <summary>
    /// Reads an orthogonal Tiled .tmx map: CSV tile layers, inline or external (.tsx) tilesets
    /// with per-tile properties, and object groups with properties and polylines.
    /// </summary>
    [ContentImporter(".tmx", DisplayName = "TmxImporter", DefaultProcessor = "TmxProcessor")]
    public class TmxImporter : ContentImporter<MapContent>
    {
        #region Importing

        public override MapContent Import(string filename, ContentImporterContext context)
        {
            XElement root = XDocument.Load(filename).Root;
            string mapFolder = Path.GetDirectoryName(Path.GetFullPath(filename));
            MapContent map = new MapContent();
            map.Width = Int(root, "width", 0);
            map.Height = Int(root, "height", 0);
            map.TileWidth = Int(root, "tilewidth", 0);
            map.TileHeight = Int(root, "tileheight", 0);

            // First GIDs and the SourceTiles index of each tileset's first tile.
            List<int> firstGids = new List<int>();
            List<int> offsets = new List<int>();
            foreach (XElement reference in root.Elements("tileset"))
            {
                XElement tileset = reference;
                string tilesetFolder = mapFolder;
                if (reference.Attribute("source") != null)
                {
                    string path = Path.Combine(mapFolder, reference.Attribute("source").Value);
                    context.AddDependency(path);
                    tileset = XDocument.Load(path).Root;
                    tilesetFolder = Path.GetDirectoryName(Path.GetFullPath(path));
                }
                firstGids.Add(Int(reference, "firstgid", 1));
                offsets.Add(map.SourceTiles.Count);

                string image = Path.GetRelativePath(mapFolder, Path.GetFullPath(Path.Combine(tilesetFolder, tileset.Element("image").Attribute("source").Value)));
                image = Path.ChangeExtension(image, null).Replace('\\', '/');
                if (!map.Images.Contains(image))
                    map.Images.Add(image);

                int tileWidth = Int(tileset, "tilewidth", 0);
                int tileHeight = Int(tileset, "tileheight", 0);
                int spacing = Int(tileset, "spacing", 0);
                int margin = Int(tileset, "margin", 0);
                int columns = Int(tileset, "columns", 1);
                int first = map.SourceTiles.Count;
                for (int id = 0; id < Int(tileset, "tilecount", 0); id++)
                {
                    TileContent tile = new TileContent();
                    tile.Image = map.Images.IndexOf(image);
                    tile.X = margin + id % columns * (tileWidth + spacing);
                    tile.Y = margin + id / columns * (tileHeight + spacing);
                    tile.Width = tileWidth;
                    tile.Height = tileHeight;
                    map.SourceTiles.Add(tile);
                }
                foreach (XElement tile in tileset.Elements("tile"))
                    ReadProperties(tile, map.SourceTiles[first + Int(tile, "id", 0)].Properties);
            }

            foreach (XElement element in root.Elements())
            {
                if (element.Name == "layer")
                {
                    TileLayerContent layer = new TileLayerContent();
                    layer.Name = (string)element.Attribute("name") ?? "";
                    layer.Visible = Int(element, "visible", 1) != 0;
                    layer.Opacity = Float(element, "opacity", 1f);
                    layer.Width = Int(element, "width", map.Width);
                    layer.Height = Int(element, "height", map.Height);
                    layer.SourceIDs = new int[layer.Width * layer.Height];
                    layer.Flags = new byte[layer.SourceIDs.Length];
                    // Only comma-separated layer data is split here, unlike XTiled, whose importer
                    // also decodes Tiled's base64 layer data, plain or zlib or gzip compressed; a
                    // base64 layer gives text that uint.Parse cannot read.
                    string[] cells = element.Element("data").Value.Split(new char[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < layer.SourceIDs.Length; i++)
                    {
                        uint gid = uint.Parse(cells[i], CultureInfo.InvariantCulture);
                        layer.Flags[i] = (byte)(gid >> 29);
                        gid &= 0x0FFFFFFF;
                        layer.SourceIDs[i] = -1;
                        for (int t = firstGids.Count - 1; gid != 0 && t >= 0; t--)
                        {
                            if (gid >= firstGids[t])
                            {
                                layer.SourceIDs[i] = offsets[t] + (int)gid - firstGids[t];
                                break;
                            }
                        }
                    }
                    map.TileLayers.Add(layer);
                }
                else if (element.Name == "objectgroup")
                {
                    ObjectLayerContent layer = new ObjectLayerContent();
                    layer.Name = (string)element.Attribute("name") ?? "";
                    foreach (XElement o in element.Elements("object"))
                    {
                        ObjectContent mapObject = new ObjectContent();
                        mapObject.Name = (string)o.Attribute("name") ?? "";
                        float x = Float(o, "x", 0f);
                        float y = Float(o, "y", 0f);
                        mapObject.X = (int)Math.Round(x);
                        mapObject.Y = (int)Math.Round(y);
                        mapObject.Width = (int)Math.Round(Float(o, "width", 0f));
                        mapObject.Height = (int)Math.Round(Float(o, "height", 0f));
                        ReadProperties(o, mapObject.Properties);
                        XElement polyline = o.Element("polyline");
                        if (polyline != null)
                        {
                            mapObject.Polyline = new List<float>();
                            foreach (string point in polyline.Attribute("points").Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                            {
                                string[] xy = point.Split(',');
                                mapObject.Polyline.Add(x + float.Parse(xy[0], CultureInfo.InvariantCulture));
                                mapObject.Polyline.Add(y + float.Parse(xy[1], CultureInfo.InvariantCulture));
                            }
                        }
                        layer.Objects.Add(mapObject);
                    }
                    map.ObjectLayers.Add(layer);
                }
            }

            return map;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Copies the &lt;properties&gt; of an element. A value is in the value attribute, or in
        /// the element's text when it spans several lines.
        /// </summary>
        static void ReadProperties(XElement owner, Dictionary<string, string> properties)
        {
            XElement list = owner.Element("properties");
            if (list == null)
                return;
            foreach (XElement property in list.Elements("property"))
                properties[property.Attribute("name").Value] = (string)property.Attribute("value") ?? property.Value;
        }

        static int Int(XElement element, string name, int fallback)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? fallback : int.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        static float Float(XElement element, string name, float fallback)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? fallback : float.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
