// Replacement for TiledLib: a small reader of Tiled's TMX maps (XML, CSV layer data, tilesets whose
// images load through the ContentManager). Only the members the game calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TiledLib
{
    public class Map
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int TileWidth { get; private set; }
        public int TileHeight { get; private set; }
        public PropertyCollection Properties { get; private set; }
        public List<Layer> Layers { get; private set; }

        /// <summary>
        /// Reads a TMX map; tileset images are named relative to the map's folder within the content.
        /// </summary>
        internal Map(Stream stream, string assetFolder, ContentManager content)
        {
            XElement map = XDocument.Load(stream).Root;
            Width = Int(map, "width");
            Height = Int(map, "height");
            TileWidth = Int(map, "tilewidth");
            TileHeight = Int(map, "tileheight");
            Properties = new PropertyCollection(map);

            var tiles = new Dictionary<int, Tile>();
            foreach (XElement tileset in map.Elements("tileset"))
            {
                int firstGid = Int(tileset, "firstgid");
                int width = Int(tileset, "tilewidth");
                int height = Int(tileset, "tileheight");
                string source = (string)tileset.Element("image").Attribute("source");
                var parts = new List<string>();
                foreach (string part in (assetFolder + "/" + source).Split('/', '\\'))
                {
                    if (part == "..")
                        parts.RemoveAt(parts.Count - 1);
                    else if (part != "." && part != "")
                        parts.Add(part);
                }
                Texture2D texture = content.Load<Texture2D>(Path.ChangeExtension(string.Join("/", parts), null));
                int columns = texture.Width / width;
                // TMX tilesets may set a margin and a spacing between tiles; this stub ignores
                // both and slices the image edge to edge from the top-left.
                int count = columns * (texture.Height / height);
                for (int i = 0; i < count; i++)
                    tiles[firstGid + i] = new Tile(texture, new Rectangle(i % columns * width, i / columns * height, width, height));
            }

            Layers = new List<Layer>();
            foreach (XElement element in map.Elements())
            {
                if (element.Name == "layer")
                    Layers.Add(new TileLayer(element, tiles));
                else if (element.Name == "objectgroup")
                    Layers.Add(new MapObjectLayer(element));
            }
        }

        public Layer GetLayer(string name)
        {
            return Layers.FirstOrDefault(layer => layer.Name == name);
        }

        internal static int Int(XElement element, string attribute)
        {
            var value = (string)element.Attribute(attribute);
            return value == null ? 0 : (int)Math.Round(double.Parse(value, CultureInfo.InvariantCulture));
        }
    }

    public class Layer
    {
        public string Name { get; private set; }
        public float Opacity { get; private set; }

        internal Layer(XElement element)
        {
            Name = (string)element.Attribute("name");
            var opacity = (string)element.Attribute("opacity");
            Opacity = opacity == null ? 1.0f : float.Parse(opacity, CultureInfo.InvariantCulture);
        }
    }

    public class Tile
    {
        public Texture2D Texture { get; private set; }
        public Rectangle Source { get; private set; }

        internal Tile(Texture2D texture, Rectangle source)
        {
            Texture = texture;
            Source = source;
        }
    }

    public class TileLayer : Layer
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// The tiles by [x, y]; null where the layer is empty
        /// </summary>
        public Tile[,] Tiles { get; private set; }

        internal TileLayer(XElement element, Dictionary<int, Tile> tiles)
            : base(element)
        {
            Width = Map.Int(element, "width");
            Height = Map.Int(element, "height");
            Tiles = new Tile[Width, Height];
            XElement data = element.Element("data");
            // TMX layer data may also be base64, plain or zlib- or gzip-compressed, or a list of
            // tile elements; this stub reads only CSV and throws NotSupportedException for every
            // other encoding.
            if ((string)data.Attribute("encoding") != "csv")
                throw new NotSupportedException("Layer " + Name + ": only CSV layer data is read");
            string[] gids = data.Value.Split(new[] { ',', '\n', '\r', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < gids.Length && i < Width * Height; i++)
            {
                Tile tile;
                // The top bits of a gid are Tiled's flip flags
                if (tiles.TryGetValue((int)(uint.Parse(gids[i], CultureInfo.InvariantCulture) & 0x1FFFFFFF), out tile))
                    Tiles[i % Width, i / Width] = tile;
            }
        }
    }

    public class MapObjectLayer : Layer
    {
        public List<MapObject> Objects { get; private set; }

        internal MapObjectLayer(XElement element)
            : base(element)
        {
            Objects = element.Elements("object").Select(o => new MapObject(o)).ToList();
        }

        public MapObject GetObject(string name)
        {
            return Objects.FirstOrDefault(o => o.Name == name);
        }
    }

    public class MapObject
    {
        public string Name { get; private set; }
        public string Type { get; private set; }
        public Rectangle Bounds { get; private set; }
        public PropertyCollection Properties { get; private set; }

        internal MapObject(XElement element)
        {
            Name = (string)element.Attribute("name") ?? "";
            Type = (string)element.Attribute("type") ?? (string)element.Attribute("class") ?? "";
            Bounds = new Rectangle(Map.Int(element, "x"), Map.Int(element, "y"), Map.Int(element, "width"), Map.Int(element, "height"));
            Properties = new PropertyCollection(element);
        }
    }

    public class PropertyCollection
    {
        readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();

        internal PropertyCollection(XElement owner)
        {
            XElement list = owner.Element("properties");
            if (list == null)
                return;
            foreach (XElement property in list.Elements("property"))
                properties[(string)property.Attribute("name")] = new Property((string)property.Attribute("value") ?? property.Value);
        }

        /// <summary>
        /// The named property, or null where it is absent
        /// </summary>
        public Property this[string name]
        {
            get
            {
                Property property;
                return properties.TryGetValue(name, out property) ? property : null;
            }
        }
    }

    public class Property
    {
        public string RawValue { get; private set; }

        internal Property(string rawValue)
        {
            RawValue = rawValue;
        }

        public static explicit operator float(Property property)
        {
            return float.Parse(property.RawValue, CultureInfo.InvariantCulture);
        }

        public static explicit operator int(Property property)
        {
            return int.Parse(property.RawValue, CultureInfo.InvariantCulture);
        }
    }
}
