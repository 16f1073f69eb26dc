// Stand-in for Esri ArcGIS Runtime 10.2 (projection engine): converts between WGS84 longitude/
// latitude, Web Mercator and transverse Mercator (UTM) on the WGS84 ellipsoid; geodesic measures
// on a sphere of mean earth radius. Other spatial references are taken as planar metres.
using System;

namespace Esri.ArcGISRuntime.Geometry
{
    internal static class Projection
    {
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;
        private const double E2 = F * (2 - F);
        private const double Ep2 = E2 / (1 - E2);
        private const double K0 = 0.9996;
        internal const double EarthRadius = 6371008.8;
        internal const double Deg = Math.PI / 180;

        /// <summary>True when the point can be turned into longitude/latitude.</summary>
        internal static bool IsGeodetic(SpatialReference sr)
        {
            return sr != null && (sr.IsGeographic || sr.IsWebMercator || sr.UtmZone != 0);
        }

        internal static void ToLonLat(MapPoint p, out double lon, out double lat)
        {
            var sr = p.SpatialReference;
            if (sr == null || sr.IsGeographic)
            {
                lon = p.X;
                lat = p.Y;
            }
            else if (sr.IsWebMercator)
            {
                lon = p.X / A / Deg;
                lat = (2 * Math.Atan(Math.Exp(p.Y / A)) - Math.PI / 2) / Deg;
            }
            else if (sr.UtmZone != 0)
            {
                int zone = Math.Abs(sr.UtmZone);
                InverseTm(p.X - 500000, sr.UtmZone < 0 ? p.Y - 10000000 : p.Y, zone * 6 - 183, out lon, out lat);
            }
            else
            {
                // Any spatial reference that is not geographic, Web Mercator or one of the UTM
                // zones above throws here, whereas the ArcGIS Runtime projection engine can
                // project between a wide range of projected and geographic coordinate systems.
                throw new NotSupportedException("The ArcGIS stand-in cannot project from WKID " + sr.Wkid + ".");
            }
        }

        internal static MapPoint FromLonLat(double lon, double lat, SpatialReference sr)
        {
            if (sr == null || sr.IsGeographic)
            {
                return new MapPoint(lon, lat, sr);
            }
            if (sr.IsWebMercator)
            {
                return new MapPoint(A * lon * Deg, A * Math.Log(Math.Tan(Math.PI / 4 + lat * Deg / 2)), sr);
            }
            if (sr.UtmZone != 0)
            {
                ForwardTm(lon, lat, Math.Abs(sr.UtmZone) * 6 - 183, out double x, out double y);
                return new MapPoint(x + 500000, sr.UtmZone < 0 ? y + 10000000 : y, sr);
            }
            throw new NotSupportedException("The ArcGIS stand-in cannot project to WKID " + sr.Wkid + ".");
        }

        /// <summary>Transverse Mercator (scale 0.9996) without false easting/northing.</summary>
        internal static void ForwardTm(double lon, double lat, double lon0, out double x, out double y)
        {
            double phi = lat * Deg;
            double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
            double n = A / Math.Sqrt(1 - E2 * sin * sin);
            double t = tan * tan, c = Ep2 * cos * cos, a = (lon - lon0) * Deg * cos;
            double m = MeridianArc(phi);
            x = K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6 + (5 - 18 * t + t * t + 72 * c - 58 * Ep2) * Math.Pow(a, 5) / 120);
            y = K0 * (m + n * tan * (a * a / 2 + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                + (61 - 58 * t + t * t + 600 * c - 330 * Ep2) * Math.Pow(a, 6) / 720));
        }

        internal static void InverseTm(double x, double y, double lon0, out double lon, out double lat)
        {
            double mu = y / K0 / (A * (1 - E2 / 4 - 3 * E2 * E2 / 64 - 5 * Math.Pow(E2, 3) / 256));
            double e1 = (1 - Math.Sqrt(1 - E2)) / (1 + Math.Sqrt(1 - E2));
            double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + 151 * Math.Pow(e1, 3) / 96 * Math.Sin(6 * mu) + 1097 * Math.Pow(e1, 4) / 512 * Math.Sin(8 * mu);
            double sin = Math.Sin(phi1), cos = Math.Cos(phi1), tan = Math.Tan(phi1);
            double c1 = Ep2 * cos * cos, t1 = tan * tan;
            double n1 = A / Math.Sqrt(1 - E2 * sin * sin);
            double r1 = A * (1 - E2) / Math.Pow(1 - E2 * sin * sin, 1.5);
            double d = x / (n1 * K0);
            lat = (phi1 - n1 * tan / r1 * (d * d / 2 - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * Ep2) * Math.Pow(d, 4) / 24
                + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * Ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720)) / Deg;
            lon = lon0 + (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * Ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos / Deg;
        }

        private static double MeridianArc(double phi)
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            return A * ((1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * phi - (3 * E2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * phi)
                + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * phi) - 35 * e6 / 3072 * Math.Sin(6 * phi));
        }

        /// <summary>Great-circle distance in metres between two longitude/latitude pairs.</summary>
        internal static double Haversine(double lon1, double lat1, double lon2, double lat2)
        {
            double dLat = (lat2 - lat1) * Deg, dLon = (lon2 - lon1) * Deg;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * Deg) * Math.Cos(lat2 * Deg) * Math.Pow(Math.Sin(dLon / 2), 2);
            // The distance is measured on a sphere of mean earth radius, whereas the ArcGIS
            // Runtime's geodesic measures follow the ellipsoid of the spatial reference, so
            // results here can differ from the Runtime's by a fraction of a percent.
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>Point reached from a start point after a distance (metres) along an azimuth (degrees from north).</summary>
        internal static void Destination(double lon, double lat, double distance, double azimuth, out double lon2, out double lat2)
        {
            double d = distance / EarthRadius, az = azimuth * Deg, phi = lat * Deg;
            double phi2 = Math.Asin(Math.Sin(phi) * Math.Cos(d) + Math.Cos(phi) * Math.Sin(d) * Math.Cos(az));
            lon2 = lon + Math.Atan2(Math.Sin(az) * Math.Sin(d) * Math.Cos(phi), Math.Cos(d) - Math.Sin(phi) * Math.Sin(phi2)) / Deg;
            lat2 = phi2 / Deg;
        }
    }
}
