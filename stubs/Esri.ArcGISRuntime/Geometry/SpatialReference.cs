// Stand-in for Esri ArcGIS Runtime 10.2 (spatial references): a spatial reference is its WKID;
// only WGS84, Web Mercator and the WGS84/ETRS89 UTM zones are known to the stand-in's engine.
namespace Esri.ArcGISRuntime.Geometry
{
    public sealed class SpatialReference
    {
        private SpatialReference(int wkid)
        {
            Wkid = wkid;
        }

        public int Wkid { get; }

        /// <summary>Well-known text; the stand-in knows its references by WKID only.</summary>
        public string WkText => null;

        internal bool IsGeographic => Wkid >= 4000 && Wkid < 5000;

        public static SpatialReference Create(int wkid)
        {
            return new SpatialReference(wkid);
        }

        internal bool IsWebMercator => Wkid == 3857 || Wkid == 102100 || Wkid == 102113 || Wkid == 900913;

        /// <summary>UTM zone (north positive, south negative) for EPSG 326xx/327xx and 258xx, else 0.</summary>
        internal int UtmZone
        {
            get
            {
                if (Wkid > 32600 && Wkid <= 32660) return Wkid - 32600;
                if (Wkid > 32700 && Wkid <= 32760) return -(Wkid - 32700);
                if (Wkid >= 25828 && Wkid <= 25838) return Wkid - 25800;
                return 0;
            }
        }
    }

    public static class SpatialReferences
    {
        public static SpatialReference Wgs84 { get; } = SpatialReference.Create(4326);
    }
}
