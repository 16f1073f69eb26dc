// Stand-in for Esri ArcGIS Runtime 10.2 (map view): a WPF control that keeps a view centre and a
// resolution (map units per pixel) over its actual size and converts between screen and map
// coordinates with them. It renders nothing; navigation completes at once.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Controls
{
    /// <summary>
    /// Only the screen position is carried in this stub; Esri's event arguments also give the map
    /// location of the tap.
    /// </summary>
    public class MapViewInputEventArgs : EventArgs
    {
        internal MapViewInputEventArgs(Point position)
        {
            Position = position;
        }

        public Point Position { get; }
    }

    public class RotationOptions
    {
        public bool IsEnabled { get; set; }
    }

    public class PanOptions
    {
        public bool IsEnabled { get; set; }

        public bool IsDragEnabled { get; set; }

        public bool IsKeyboardEnabled { get; set; }

        public bool IsFlickEnabled { get; set; }

        public bool IsStylusEnabled { get; set; }
    }

    public class ZoomOptions
    {
        public bool IsEnabled { get; set; }

        public bool IsDoubleTappedEnabled { get; set; }

        public bool IsKeyboardEnabled { get; set; }

        public bool IsZoomBoxEnabled { get; set; }

        public bool IsPinchEnabled { get; set; }

        public bool IsStylusEnabled { get; set; }

        public bool IsTwoFingerTapEnabled { get; set; }

        public bool IsMouseWheelEnabled { get; set; }
    }

    public class InteractionOptions
    {
        public bool IsEnabled { get; set; }

        public RotationOptions RotationOptions { get; set; }

        public PanOptions PanOptions { get; set; } = new PanOptions();

        public ZoomOptions ZoomOptions { get; set; } = new ZoomOptions();
    }

    public class MapView : Control
    {
        private const double MetersPerInch = 0.0254;

        // Nothing is rendered; a transparent surface lets the view receive the mouse.
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(RenderSize));
        }
        private const double Dpi = 96;

        private MapPoint _center;
        private double _unitsPerPixel = double.NaN;

        public Map Map { get; set; }

        public GraphicsOverlayCollection GraphicsOverlays { get; set; } = new GraphicsOverlayCollection();

        /// <summary>Largest scale denominator the view zooms out to; NaN for no limit.</summary>
        public double MinScale { get; set; } = double.NaN;

        /// <summary>
        /// Always false here, since the stub has no setter; in Esri's MapView wrap-around can be
        /// switched on.
        /// </summary>
        public bool WrapAround { get; }

        /// <summary>
        /// The stub keeps these options but never reads them, and it pans and zooms by no mouse,
        /// key or touch input; Esri's view acts on them.
        /// </summary>
        public InteractionOptions InteractionOptions { get; } = new InteractionOptions();

        public Editor Editor { get; } = new Editor();

        public event EventHandler NavigationCompleted;

        public event EventHandler<MapViewInputEventArgs> MapViewTapped;

        /// <summary>That of the first geometry the view was set to (the stand-in's map and layers have none).</summary>
        public SpatialReference SpatialReference { get; private set; }

        public double UnitsPerPixel => _unitsPerPixel;

        public double Scale => _center == null ? double.NaN : _unitsPerPixel * MetersPerUnit * Dpi / MetersPerInch;

        public Envelope Extent
        {
            get
            {
                if (_center == null)
                {
                    return null;
                }
                double halfWidth = PixelWidth / 2 * _unitsPerPixel, halfHeight = PixelHeight / 2 * _unitsPerPixel;
                return new Envelope(_center.X - halfWidth, _center.Y - halfHeight, _center.X + halfWidth, _center.Y + halfHeight, SpatialReference);
            }
        }

        private double PixelWidth => Math.Max(ActualWidth, 1);

        private double PixelHeight => Math.Max(ActualHeight, 1);

        private double MetersPerUnit => SpatialReference != null && SpatialReference.IsGeographic ? Math.PI * 6378137.0 / 180 : 1;

        /// <summary>The current view; the stand-in's viewpoint always targets the visible extent.</summary>
        public Viewpoint GetCurrentViewpoint(ViewpointType viewpointType)
        {
            return _center == null ? null : new Viewpoint(Extent);
        }

        public MapPoint ScreenToLocation(Point screenPoint)
        {
            if (_center == null)
            {
                return null;
            }
            return new MapPoint(_center.X + (screenPoint.X - PixelWidth / 2) * _unitsPerPixel,
                _center.Y - (screenPoint.Y - PixelHeight / 2) * _unitsPerPixel, SpatialReference);
        }

        public Point LocationToScreen(MapPoint location)
        {
            if (_center == null)
            {
                return new Point(double.NaN, double.NaN);
            }
            return new Point(PixelWidth / 2 + (location.X - _center.X) / _unitsPerPixel, PixelHeight / 2 - (location.Y - _center.Y) / _unitsPerPixel);
        }

        /// <summary>The stand-in's layers load nothing, so they are loaded at once.</summary>
        public Task LayersLoadedAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>Centres on a point, or fits the extent of any other geometry into the view.</summary>
        public Task<bool> SetViewAsync(Geometry.Geometry geometry, TimeSpan animationDuration)
        {
            if (SpatialReference == null)
            {
                SpatialReference = geometry.SpatialReference;
            }
            if (geometry is MapPoint point)
            {
                if (double.IsNaN(_unitsPerPixel))
                {
                    _unitsPerPixel = 1;
                }
                return Navigate(point, _unitsPerPixel);
            }
            var extent = geometry.Extent;
            return Navigate(extent.GetCenter(), Math.Max(extent.Width / PixelWidth, extent.Height / PixelHeight));
        }

        /// <summary>A factor above 1 zooms in, below 1 zooms out.</summary>
        public Task<bool> ZoomAsync(double factor, TimeSpan animationDuration)
        {
            return _center == null ? Task.FromResult(false) : Navigate(_center, _unitsPerPixel / factor);
        }

        public Task<bool> ZoomToScaleAsync(double scale, TimeSpan animationDuration)
        {
            return _center == null ? Task.FromResult(false) : Navigate(_center, scale * MetersPerInch / Dpi / MetersPerUnit);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Raised on every left button release; Esri's view raises it only for a tap, not at
            // the end of a drag.
            MapViewTapped?.Invoke(this, new MapViewInputEventArgs(e.GetPosition(this)));
        }

        private Task<bool> Navigate(MapPoint center, double unitsPerPixel)
        {
            double maxUnitsPerPixel = MinScale * MetersPerInch / Dpi / MetersPerUnit;
            _center = new MapPoint(center.X, center.Y, SpatialReference);
            _unitsPerPixel = MinScale > 0 ? Math.Min(unitsPerPixel, maxUnitsPerPixel) : unitsPerPixel;
            // Raised at once, before the returned task completes, and animationDuration is never
            // used; Esri's view animates and raises it when the move ends.
            NavigationCompleted?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }
    }
}
