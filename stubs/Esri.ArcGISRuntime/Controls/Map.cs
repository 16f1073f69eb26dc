// Stand-in for Esri ArcGIS Runtime 10.2 (map, viewpoints, graphics overlays): they hold the layers,
// graphics and settings they are given. Hit tests compare the graphics' screen bounds (geometry
// extent widened by the marker size) with the tested point or rectangle.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;

namespace Esri.ArcGISRuntime.Controls
{
    public enum ViewpointType
    {
        BoundingGeometry
    }

    public class Viewpoint
    {
        public Viewpoint(Geometry.Geometry targetGeometry)
        {
            TargetGeometry = targetGeometry;
        }

        public Geometry.Geometry TargetGeometry { get; }
    }

    public class Map
    {
        public LayerCollection Layers { get; } = new LayerCollection();

        /// <summary>
        /// There is no setter, so this stays null here. The runtime map takes its spatial reference
        /// from its layers.
        /// </summary>
        public SpatialReference SpatialReference { get; }

        public Viewpoint InitialViewpoint { get; set; }
    }

    public class GraphicsOverlay
    {
        public string ID { get; set; }

        public double Opacity { get; set; }

        public GraphicCollection Graphics { get; } = new GraphicCollection();

        public Renderer Renderer { get; set; }

        public LabelProperties Labeling { get; } = new LabelProperties();

        public void ClearSelection()
        {
            foreach (var graphic in Graphics)
            {
                graphic.IsSelected = false;
            }
        }

        public Task<IEnumerable<Graphic>> HitTestAsync(MapView mapView, Rect rect, int maxHits)
        {
            return Task.FromResult<IEnumerable<Graphic>>(Hits(mapView, rect).Take(maxHits).ToList());
        }

        public Task<IEnumerable<Graphic>> HitTestAsync(MapView mapView, Point point, int maxHits)
        {
            return HitTestAsync(mapView, new Rect(point, point), maxHits);
        }

        public Task<Graphic> HitTestAsync(MapView mapView, Point point)
        {
            return Task.FromResult(Hits(mapView, new Rect(point, point)).FirstOrDefault());
        }

        /// <summary>Visible graphics under the rectangle, topmost first.</summary>
        private IEnumerable<Graphic> Hits(MapView mapView, Rect rect)
        {
            // Because only the bounding box is compared, a point anywhere inside a line's or
            // polygon's box counts as a hit, even off the drawn shape. The real hit test checks
            // the drawn graphic.
            return Graphics.Reverse().Where(g => g.IsVisible && g.Geometry?.Extent != null && ScreenBounds(mapView, g).IntersectsWith(rect));
        }

        private static Rect ScreenBounds(MapView mapView, Graphic graphic)
        {
            var extent = graphic.Geometry.Extent;
            var bounds = new Rect(mapView.LocationToScreen(new MapPoint(extent.XMin, extent.YMax, extent.SpatialReference)),
                mapView.LocationToScreen(new MapPoint(extent.XMax, extent.YMin, extent.SpatialReference)));
            switch (graphic.Symbol)
            {
                case PictureMarkerSymbol picture:
                    bounds.Inflate(picture.Width / 2, picture.Height / 2);
                    break;
                case SimpleMarkerSymbol marker:
                    bounds.Inflate(marker.Size / 2, marker.Size / 2);
                    break;
            }
            return bounds;
        }
    }

    public class GraphicsOverlayCollection : ObservableCollection<GraphicsOverlay>
    {
        /// <summary>The overlay with the given ID, or null.</summary>
        public GraphicsOverlay this[string id] => this.FirstOrDefault(o => o.ID == id);
    }
}
