// Stand-in for Esri ArcGIS Runtime 10.2 (polygons, polylines and their parts): each part is the
// list of vertices it was built from; polygon rings are closed (last vertex = first vertex).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Esri.ArcGISRuntime.Geometry
{
    public class PointCollection : Collection<MapPoint>
    {
        public void Add(double x, double y)
        {
            Add(new MapPoint(x, y, null));
        }
    }

    public class LineSegment
    {
        public LineSegment(MapPoint startPoint, MapPoint endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        /// <summary>
        /// These are internal here, whereas ArcGIS's segments expose their start and end points
        /// publicly.
        /// </summary>
        internal MapPoint StartPoint { get; }

        internal MapPoint EndPoint { get; }
    }

    public class SegmentCollection : Collection<LineSegment>
    {
        /// <summary>The segments' points carry their own spatial reference.</summary>
        public SegmentCollection(SpatialReference spatialReference)
        {
        }
    }

    /// <summary>One ring or path of a multipart geometry.</summary>
    public sealed class ReadOnlySegmentCollection
    {
        private readonly IList<MapPoint> _points;

        internal ReadOnlySegmentCollection(IList<MapPoint> points)
        {
            _points = points;
        }

        public IEnumerable<MapPoint> GetPoints()
        {
            return _points;
        }
    }

    public abstract class Multipart : Geometry
    {
        internal Multipart(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference, bool closed)
            : this(parts.Select(p => p.ToList()).ToList(), spatialReference, closed)
        {
        }

        private Multipart(List<List<MapPoint>> parts, SpatialReference spatialReference, bool closed)
            : base(spatialReference ?? parts.SelectMany(p => p).Select(p => p.SpatialReference).FirstOrDefault(r => r != null))
        {
            var segments = new List<ReadOnlySegmentCollection>();
            foreach (var part in parts)
            {
                var points = part.Select(p => new MapPoint(p.X, p.Y, SpatialReference)).ToList();
                if (closed && points.Count > 0 && (points[0].X != points[points.Count - 1].X || points[0].Y != points[points.Count - 1].Y))
                {
                    points.Add(points[0]);
                }
                segments.Add(new ReadOnlySegmentCollection(points.AsReadOnly()));
            }
            Parts = segments.AsReadOnly();
        }

        public IReadOnlyList<ReadOnlySegmentCollection> Parts { get; }

        public override Envelope Extent
        {
            get
            {
                var all = Parts.SelectMany(p => p.GetPoints()).ToList();
                if (all.Count == 0)
                {
                    return null;
                }
                return new Envelope(all.Min(p => p.X), all.Min(p => p.Y), all.Max(p => p.X), all.Max(p => p.Y), SpatialReference);
            }
        }

        internal static IEnumerable<IEnumerable<MapPoint>> FromSegments(IEnumerable<SegmentCollection> segmentParts)
        {
            foreach (var segments in segmentParts)
            {
                var points = new List<MapPoint>();
                foreach (var segment in segments)
                {
                    if (points.Count == 0)
                    {
                        points.Add(segment.StartPoint);
                    }
                    points.Add(segment.EndPoint);
                }
                yield return points;
            }
        }
    }

    public sealed class Polygon : Multipart
    {
        public Polygon(IEnumerable<MapPoint> points, SpatialReference spatialReference = null)
            : base(new[] { points }, spatialReference, true)
        {
        }

        internal Polygon(IEnumerable<IEnumerable<MapPoint>> rings, SpatialReference spatialReference)
            : base(rings, spatialReference, true)
        {
        }

        public override GeometryType GeometryType => GeometryType.Polygon;
    }

    public sealed class Polyline : Multipart
    {
        public Polyline(IEnumerable<MapPoint> points, SpatialReference spatialReference = null)
            : base(new[] { points }, spatialReference, false)
        {
        }

        public Polyline(IEnumerable<SegmentCollection> segmentParts, SpatialReference spatialReference = null)
            : base(FromSegments(segmentParts), spatialReference, false)
        {
        }

        public override GeometryType GeometryType => GeometryType.Polyline;
    }
}
