// Stand-in for Esri ArcGIS Runtime 10.2 (geometry): geometries hold the coordinates they are given;
// extents are computed from them. No engine behind it.
using System;

namespace Esri.ArcGISRuntime.Geometry
{
    public enum GeometryType
    {
        Unknown,
        Point,
        Envelope,
        Polyline,
        Polygon,
        Multipoint
    }

    public abstract class Geometry
    {
        protected Geometry(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public abstract GeometryType GeometryType { get; }

        public abstract Envelope Extent { get; }
    }

    /// <summary>
    /// Only X and Y are kept; ArcGIS's MapPoint can also carry Z and M values.
    /// </summary>
    public sealed class MapPoint : Geometry
    {
        public MapPoint(double x, double y, SpatialReference spatialReference) : base(spatialReference)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public override GeometryType GeometryType => GeometryType.Point;

        public override Envelope Extent => new Envelope(X, Y, X, Y, SpatialReference);
    }

    public sealed class Envelope : Geometry
    {
        public Envelope(double x1, double y1, double x2, double y2) : this(x1, y1, x2, y2, null)
        {
        }

        public Envelope(double x1, double y1, double x2, double y2, SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = Math.Min(x1, x2);
            XMax = Math.Max(x1, x2);
            YMin = Math.Min(y1, y2);
            YMax = Math.Max(y1, y2);
        }

        public double XMin { get; }

        public double YMin { get; }

        public double XMax { get; }

        public double YMax { get; }

        public double Width => XMax - XMin;

        public double Height => YMax - YMin;

        public override GeometryType GeometryType => GeometryType.Envelope;

        public override Envelope Extent => this;

        public bool IsEqual(Geometry other)
        {
            return other is Envelope e && e.XMin == XMin && e.YMin == YMin && e.XMax == XMax && e.YMax == YMax
                && e.SpatialReference?.Wkid == SpatialReference?.Wkid;
        }

        public MapPoint GetCenter()
        {
            return new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);
        }
    }
}
