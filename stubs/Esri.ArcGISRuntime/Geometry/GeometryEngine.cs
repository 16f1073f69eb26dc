// Stand-in for Esri ArcGIS Runtime 10.2 (geometry engine): geodesic lengths and areas on a sphere,
// geodesic ellipses and sectors, projection, normalisation, planar distance between points, and
// polygon union (done by WPF's geometry combination).
using System;
using System.Collections.Generic;
using System.Linq;
using Wpf = System.Windows.Media;

namespace Esri.ArcGISRuntime.Geometry
{
    public enum GeodeticCurveType
    {
        Geodesic
    }

    /// <summary>Only metres are known: every length is taken as metres.</summary>
    public sealed class LinearUnit
    {
        internal LinearUnit()
        {
        }
    }

    public static class LinearUnits
    {
        public static LinearUnit Meters { get; } = new LinearUnit();
    }

    public class GeodesicEllipseParameters
    {
        public GeodesicEllipseParameters()
        {
        }

        protected GeodesicEllipseParameters(MapPoint center, double semiAxis1Length, double semiAxis2Length, LinearUnit linearUnit)
        {
            Center = center;
            SemiAxis1Length = semiAxis1Length;
            SemiAxis2Length = semiAxis2Length;
            LinearUnit = linearUnit;
        }

        public MapPoint Center { get; set; }

        public double SemiAxis1Length { get; set; }

        public double SemiAxis2Length { get; set; }

        public LinearUnit LinearUnit { get; set; }

        /// <summary>Direction of the first semi-axis, degrees clockwise from north.</summary>
        public double AxisDirection { get; set; }

        public int MaxPointCount { get; set; }

        public double MaxSegmentLength { get; set; }
    }

    public class GeodesicSectorParameters : GeodesicEllipseParameters
    {
        public GeodesicSectorParameters(MapPoint center, double semiAxis1Length, double semiAxis2Length, LinearUnit linearUnit)
            : base(center, semiAxis1Length, semiAxis2Length, linearUnit)
        {
        }

        /// <summary>Start of the sector, degrees clockwise from the axis direction.</summary>
        public double StartDirection { get; set; }

        public double SectorAngle { get; set; }
    }

    public static class GeometryEngine
    {
        /// <summary>
        /// The curve type is ignored, and lengths in geographic or Web Mercator references are
        /// haversine distances on a sphere, where ArcGIS measures geodesics on the ellipsoid; for
        /// other references this sums planar map-unit distances.
        /// </summary>
        public static double GeodesicLength(Geometry geometry, GeodeticCurveType curveType = GeodeticCurveType.Geodesic)
        {
            double length = 0;
            foreach (var part in Parts(geometry, out bool _))
            {
                for (int i = 1; i < part.Count; i++)
                {
                    length += Measure(part[i - 1], part[i]);
                }
            }
            return length;
        }

        /// <summary>Area in square metres; clockwise rings count positive, as in Esri's convention.</summary>
        public static double GeodesicArea(Geometry geometry, GeodeticCurveType curveType = GeodeticCurveType.Geodesic)
        {
            var parts = Parts(geometry, out bool closed);
            if (!closed)
            {
                return 0;
            }
            double area = 0;
            foreach (var ring in parts)
            {
                area += RingArea(ring, geometry.SpatialReference);
            }
            return area;
        }

        /// <summary>
        /// Ellipse points are found by great-circle steps on a sphere rather than on the ellipsoid
        /// ArcGIS uses.
        /// </summary>
        public static Geometry GeodesicEllipse(GeodesicEllipseParameters parameters)
        {
            double a = parameters.SemiAxis1Length, b = parameters.SemiAxis2Length;
            int count = PointCount(parameters, 2 * Math.PI * Math.Sqrt((a * a + b * b) / 2));
            var points = new List<MapPoint>();
            for (int i = 0; i < count; i++)
            {
                points.Add(EllipsePoint(parameters, a, b, 360.0 * i / count));
            }
            return new Polygon(points, parameters.Center.SpatialReference);
        }

        public static Geometry GeodesicSector(GeodesicSectorParameters parameters)
        {
            double a = parameters.SemiAxis1Length, b = parameters.SemiAxis2Length;
            double arc = Math.Abs(parameters.SectorAngle) / 360 * 2 * Math.PI * Math.Sqrt((a * a + b * b) / 2);
            int count = PointCount(parameters, arc);
            var points = new List<MapPoint>();
            for (int i = 0; i < count; i++)
            {
                points.Add(EllipsePoint(parameters, a, b, parameters.StartDirection + parameters.SectorAngle * i / (count - 1)));
            }
            if (Math.Abs(parameters.SectorAngle) < 360)
            {
                points.Add(parameters.Center);
            }
            return new Polygon(points, parameters.Center.SpatialReference);
        }

        /// <summary>
        /// ArcGIS projects every geometry type; this stub throws for anything but a point.
        /// </summary>
        public static Geometry Project(Geometry geometry, SpatialReference outputSpatialReference)
        {
            if (!(geometry is MapPoint point))
            {
                throw new NotSupportedException("The ArcGIS stand-in projects points only.");
            }
            Projection.ToLonLat(point, out double lon, out double lat);
            return Projection.FromLonLat(lon, lat, outputSpatialReference);
        }

        /// <summary>Moves a point that lies beyond the antimeridian back into the map's x range.</summary>
        public static Geometry NormalizeCentralMeridian(Geometry geometry)
        {
            if (geometry is MapPoint p && Projection.IsGeodetic(p.SpatialReference) && p.SpatialReference.UtmZone == 0)
            {
                double half = p.SpatialReference.IsGeographic ? 180 : Math.PI * 6378137.0;
                double x = p.X - Math.Floor((p.X + half) / (2 * half)) * 2 * half;
                return new MapPoint(x, p.Y, p.SpatialReference);
            }
            return geometry;
        }

        /// <summary>Planar distance in map units.</summary>
        public static double Distance(Geometry geometry1, Geometry geometry2)
        {
            if (geometry1 is MapPoint p1 && geometry2 is MapPoint p2)
            {
                return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
            }
            throw new NotSupportedException("The ArcGIS stand-in measures distances between points only.");
        }

        /// <summary>
        /// ArcGIS unites other geometry types as well; this stub throws unless both inputs are
        /// polygons or envelopes. The result's vertices come from WPF's flattened combination at a
        /// 1e-6 tolerance.
        /// </summary>
        public static Geometry Union(Geometry geometry1, Geometry geometry2)
        {
            var sr = geometry1?.SpatialReference ?? geometry2?.SpatialReference;
            var rings1 = Parts(geometry1, out bool closed1);
            var rings2 = Parts(geometry2, out bool closed2);
            if (!closed1 || !closed2)
            {
                throw new NotSupportedException("The ArcGIS stand-in unites polygons only.");
            }
            var origin = rings1.Concat(rings2).SelectMany(r => r).FirstOrDefault();
            if (origin == null)
            {
                return new Polygon(new List<List<MapPoint>>(), sr);
            }
            var combined = Wpf.Geometry.Combine(ToWpf(rings1, origin), ToWpf(rings2, origin), Wpf.GeometryCombineMode.Union,
                null, 1e-6, Wpf.ToleranceType.Absolute).GetFlattenedPathGeometry(1e-6, Wpf.ToleranceType.Absolute);
            var rings = new List<List<MapPoint>>();
            foreach (var figure in combined.Figures)
            {
                var ring = new List<MapPoint> { new MapPoint(figure.StartPoint.X + origin.X, figure.StartPoint.Y + origin.Y, null) };
                foreach (var segment in figure.Segments)
                {
                    var points = segment is Wpf.PolyLineSegment poly ? poly.Points : new Wpf.PointCollection { ((Wpf.LineSegment)segment).Point };
                    ring.AddRange(points.Select(p => new MapPoint(p.X + origin.X, p.Y + origin.Y, null)));
                }
                rings.Add(ring);
            }
            // Outer rings clockwise, like every polygon the engine returns.
            var largest = rings.OrderByDescending(r => Math.Abs(PlanarArea(r))).FirstOrDefault();
            if (largest != null && PlanarArea(largest) < 0)
            {
                rings.ForEach(r => r.Reverse());
            }
            return new Polygon(rings, sr);
        }

        private static Wpf.PathGeometry ToWpf(List<List<MapPoint>> rings, MapPoint origin)
        {
            var geometry = new Wpf.PathGeometry { FillRule = Wpf.FillRule.Nonzero };
            foreach (var ring in rings.Where(r => r.Count > 2))
            {
                var points = ring.Select(p => new System.Windows.Point(p.X - origin.X, p.Y - origin.Y)).ToList();
                geometry.Figures.Add(new Wpf.PathFigure(points[0], new[] { new Wpf.PolyLineSegment(points.Skip(1), true) }, true));
            }
            return geometry;
        }

        private static List<List<MapPoint>> Parts(Geometry geometry, out bool closed)
        {
            closed = geometry is Polygon || geometry is Envelope;
            switch (geometry)
            {
                case Multipart multipart:
                    return multipart.Parts.Select(p => p.GetPoints().ToList()).ToList();
                case Envelope e:
                    // Its corners clockwise from the lower left, as a closed ring.
                    return Parts(new Polygon(new[] { new MapPoint(e.XMin, e.YMin, null), new MapPoint(e.XMin, e.YMax, null),
                        new MapPoint(e.XMax, e.YMax, null), new MapPoint(e.XMax, e.YMin, null) }, e.SpatialReference), out closed);
            }
            return new List<List<MapPoint>>();
        }

        private static double Measure(MapPoint p1, MapPoint p2)
        {
            if (!Projection.IsGeodetic(p1.SpatialReference))
            {
                return Distance(p1, p2);
            }
            Projection.ToLonLat(p1, out double lon1, out double lat1);
            Projection.ToLonLat(p2, out double lon2, out double lat2);
            return Projection.Haversine(lon1, lat1, lon2, lat2);
        }

        private static double RingArea(List<MapPoint> ring, SpatialReference sr)
        {
            if (!Projection.IsGeodetic(sr))
            {
                return -PlanarArea(ring);
            }
            // Spherical polygon area: sum of (lon2 - lon1) * (2 + sin lat1 + sin lat2) * R² / 2.
            double sum = 0;
            for (int i = 1; i < ring.Count; i++)
            {
                Projection.ToLonLat(ring[i - 1], out double lon1, out double lat1);
                Projection.ToLonLat(ring[i], out double lon2, out double lat2);
                sum += (lon2 - lon1) * Projection.Deg * (2 + Math.Sin(lat1 * Projection.Deg) + Math.Sin(lat2 * Projection.Deg));
            }
            return sum * Projection.EarthRadius * Projection.EarthRadius / 2;
        }

        /// <summary>Shoelace area, counter-clockwise positive.</summary>
        private static double PlanarArea(List<MapPoint> ring)
        {
            double sum = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                var p = ring[i];
                var q = ring[(i + 1) % ring.Count];
                sum += p.X * q.Y - q.X * p.Y;
            }
            return sum / 2;
        }

        private static int PointCount(GeodesicEllipseParameters parameters, double length)
        {
            double maxSegment = parameters.MaxSegmentLength;
            int count = maxSegment > 0 ? (int)Math.Ceiling(length / maxSegment) : 360;
            return Math.Max(8, Math.Min(count, parameters.MaxPointCount));
        }

        /// <summary>Point of the ellipse at an angle (degrees clockwise) from its first axis.</summary>
        private static MapPoint EllipsePoint(GeodesicEllipseParameters parameters, double a, double b, double angle)
        {
            double t = angle * Projection.Deg;
            double r = a * b == 0 ? 0 : a * b / Math.Sqrt(Math.Pow(b * Math.Cos(t), 2) + Math.Pow(a * Math.Sin(t), 2));
            double azimuth = parameters.AxisDirection + angle;
            var center = parameters.Center;
            if (!Projection.IsGeodetic(center.SpatialReference))
            {
                return new MapPoint(center.X + r * Math.Sin(azimuth * Projection.Deg), center.Y + r * Math.Cos(azimuth * Projection.Deg), center.SpatialReference);
            }
            Projection.ToLonLat(center, out double lon, out double lat);
            Projection.Destination(lon, lat, r, azimuth, out double lon2, out double lat2);
            return Projection.FromLonLat(lon2, lat2, center.SpatialReference);
        }
    }
}
