// Stand-in for Esri ArcGIS Runtime 10.2 (data): features hold their geometry and attributes;
// tables hold no rows (the stand-in reads no geodatabase, shapefile or feature service data).
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Tasks.Query;

namespace Esri.ArcGISRuntime.Data
{
    /// <summary>Attribute values by name; a name that is not set reads as null.</summary>
    public class AttributeDictionary : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class Feature
    {
        public Geometry.Geometry Geometry { get; set; }

        public AttributeDictionary Attributes { get; } = new AttributeDictionary();
    }

    public class GeodatabaseFeature : Feature
    {
    }

    public abstract class FeatureTable
    {
        public GeometryType GeometryType { get; protected set; }

        /// <summary>The stand-in's tables hold no rows, so no feature has the given ID.</summary>
        public Task<Feature> QueryAsync(long id)
        {
            return Task.FromResult<Feature>(null);
        }

        public Task UpdateAsync(GeodatabaseFeature feature)
        {
            return Task.FromResult(0);
        }
    }

    public class ServiceFeatureTable : FeatureTable
    {
        public OutFields OutFields { get; set; }
    }

    public class ShapefileTable : FeatureTable
    {
        /// <summary>Reads the shape type from the main file's header (bytes 32-35, little endian).</summary>
        public static Task<ShapefileTable> OpenAsync(string path)
        {
            var table = new ShapefileTable();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Position = 32;
                int shapeType = reader.ReadInt32();
                switch (shapeType == 31 ? 0 : shapeType % 10)
                {
                    case 1:
                        table.GeometryType = GeometryType.Point;
                        break;
                    case 3:
                        table.GeometryType = GeometryType.Polyline;
                        break;
                    case 5:
                        table.GeometryType = GeometryType.Polygon;
                        break;
                    case 8:
                        table.GeometryType = GeometryType.Multipoint;
                        break;
                    default:
                        table.GeometryType = GeometryType.Unknown;
                        break;
                }
            }
            return Task.FromResult(table);
        }
    }
}
