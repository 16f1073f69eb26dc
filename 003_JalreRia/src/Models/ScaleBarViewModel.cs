/*
 * Draws a scale bar in the bottom-right corner of the map and labels it with a rounded distance.
 * PaintAsync reads the scale, size, spatial reference and screen-to-map conversion from the
 * thematic map view model. It measures the geodesic length of a fixed 100-pixel screen span and
 * rounds it down with GetRoundedValue. It then shortens the bar until its length matches the
 * rounded figure. A line graphic and a text graphic are written into the view model's scale bar
 * overlay, which Clear empties first, so each paint replaces the previous bar.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Tasks;
using NLog;
using JalreRia.Helpers;
using JalreRia.ViewModels;
using LineSegment = Esri.ArcGISRuntime.Geometry.LineSegment;

namespace JalreRia.Models
{
    internal class ScaleBarViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Source of every map value used here, including scale, control size, spatial reference,
        /// coordinate conversion and the target overlay; it is set once by the constructor.
        /// </summary>
        private PThematicMapViewModel _pThematicMapViewModel;
        internal ScaleBarViewModel(PThematicMapViewModel pThematicMapViewModel)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
        }
        internal async Task InitializeAsync()
        {
            // Only awaits a 10 ms delay; it prepares nothing.
            await Task.Delay(10);
        }
        /// <summary>
        /// Builds a one-segment polyline between the two points, using only their X and Y in the
        /// map's spatial reference, and returns its geodesic length.
        /// </summary>
        double GeoLength(MapPoint mp1, MapPoint mp2)
        {
            var lineSegment = new LineSegment(new MapPoint(mp1.X, mp1.Y, _pThematicMapViewModel.GetSpatialReference()),
                new MapPoint(mp2.X, mp2.Y, _pThematicMapViewModel.GetSpatialReference()));
            var segmentCollection = new SegmentCollection(_pThematicMapViewModel.GetSpatialReference());
            segmentCollection.Add(lineSegment);
            var polyline = new Polyline(new[] { segmentCollection }, _pThematicMapViewModel.GetSpatialReference());
            return GeometryEngine.GeodesicLength(polyline, GeodeticCurveType.Geodesic);
        }
        /// <summary>
        /// Returns null when the view model has no scale bar overlay; otherwise it empties that
        /// overlay and returns it so the caller can draw into it.
        /// </summary>
        internal GraphicsOverlay Clear()
        {
            var graphicsOverlay = _pThematicMapViewModel.GetScaleBarOverlay();
            if (graphicsOverlay is null)
                return null;
            graphicsOverlay.Graphics.Clear();
            return graphicsOverlay;
        }
        /// <summary>
        /// Stops after clearing if there is no overlay, the scale is NaN, or the scale is above
        /// 100,000,000; in the last two cases the old bar stays removed.
        /// </summary>
        internal async Task PaintAsync()
        {
            var graphcisOverlay = Clear();
            if (graphcisOverlay is null)
                return;
            if (Double.IsNaN(_pThematicMapViewModel.GetScale()))
                return;
            if (_pThematicMapViewModel.GetScale() > 100000000)
                return;
            await Task.Delay(10);

            // Screen values in pixels: the bar's right end sits 4 px in from the bottom-right
            // corner, and at most half of the 100 px width is trimmed off.
            var margin = 4d;
            var symbolWidth = 100d;
            var halfWidth = symbolWidth / 2;
            // Right end of the bar, which stays fixed; the left end starts 100 px to its left.
            var widthScreen = new Point(_pThematicMapViewModel.GetActualWidth() - margin, _pThematicMapViewModel.GetActualHeight() - margin);
            var widthLocation = _pThematicMapViewModel.ConvScreenToLocation(widthScreen);
            var increaseWidthScreen = new Point(_pThematicMapViewModel.GetActualWidth() - margin - symbolWidth, _pThematicMapViewModel.GetActualHeight() - margin);
            var increaseWidthLocation = _pThematicMapViewModel.ConvScreenToLocation(increaseWidthScreen);
            var widthLineSegment = new LineSegment(new MapPoint(widthLocation.X, widthLocation.Y, _pThematicMapViewModel.GetSpatialReference()),
                new MapPoint(increaseWidthLocation.X, increaseWidthLocation.Y, _pThematicMapViewModel.GetSpatialReference()));
            var widthSegmentCollection = new SegmentCollection(_pThematicMapViewModel.GetSpatialReference());
            widthSegmentCollection.Add(widthLineSegment);
            var widthPolyline = new Polyline(new[] { widthSegmentCollection }, _pThematicMapViewModel.GetSpatialReference());
            var length = GeometryEngine.GeodesicLength(widthPolyline, GeodeticCurveType.Geodesic);

            // For example, a measured 2345 becomes 2000, so the bar must shrink a little to stand
            // for exactly 2000.
            var roundedLength = GetRoundedValue(length);

            var realLength = roundedLength;

            Polyline realPolyline = widthPolyline;
            // Moves the left end right one pixel at a time, measuring again each time, until the
            // length is no longer above the rounded value or the 50 px limit ends the loop. The
            // first pass at i = 0 repeats the full-width measurement.
            int i = 0;
            do
            {
                var increaseMarginScreen = new Point(_pThematicMapViewModel.GetActualWidth() - margin - symbolWidth + i, _pThematicMapViewModel.GetActualHeight() - margin);
                increaseWidthLocation = _pThematicMapViewModel.ConvScreenToLocation(increaseMarginScreen);
                var lineSegment = new LineSegment(new MapPoint(widthLocation.X, widthLocation.Y, _pThematicMapViewModel.GetSpatialReference()),
                    new MapPoint(increaseWidthLocation.X, increaseWidthLocation.Y, _pThematicMapViewModel.GetSpatialReference()));
                var segmentCollection = new SegmentCollection(_pThematicMapViewModel.GetSpatialReference());
                segmentCollection.Add(lineSegment);
                realPolyline = new Polyline(new[] { segmentCollection }, _pThematicMapViewModel.GetSpatialReference());
                realLength = GeometryEngine.GeodesicLength(realPolyline, GeodeticCurveType.Geodesic);
                i++;
            } while (roundedLength < realLength && i < halfWidth);

            var outLineSymbol = new SimpleLineSymbol();
            outLineSymbol.Color = Colors.White;
            outLineSymbol.Style = SimpleLineStyle.Dash;
            outLineSymbol.Width = 6;

            var inLineSymbol = new SimpleLineSymbol();
            inLineSymbol.Color = AppDefaults.MAINBackgroundColor;
            inLineSymbol.Style = SimpleLineStyle.Dash;
            inLineSymbol.Width = 4;

            var lineSymbol = new SimpleLineSymbol();
            lineSymbol.Color = Colors.LightGray;
            lineSymbol.Style = SimpleLineStyle.Solid;
            lineSymbol.Width = 2;

            var compositeLineSymbol = new CompositeSymbol();
            compositeLineSymbol.Symbols.Add(outLineSymbol);
            compositeLineSymbol.Symbols.Add(inLineSymbol);
            compositeLineSymbol.Symbols.Add(lineSymbol);

            var lineGraphic = new Graphic();
            lineGraphic.Geometry = realPolyline;
            lineGraphic.Symbol = compositeLineSymbol;

            var unitText = "m";
            // Only values strictly above 1000 switch to kilometres. For example, 2000 becomes
            // "2km", while exactly 1000 stays "1000m".
            if (roundedLength > 1000)
            {
                unitText = "km";
                roundedLength = roundedLength / 1000;
            }

            // Values below 1, including 0 from a NaN length, are shown as 1.
            if(roundedLength<1)
                roundedLength=1;

            // The label is centred on the middle of the bar's extent.
            var textCoord = realPolyline.Extent.GetCenter();
            var textSymbol = new TextSymbol() { Text = roundedLength.ToString() + unitText, XOffset = 0, YOffset = 0, HorizontalTextAlignment = HorizontalTextAlignment.Center, BorderLineColor = Colors.White, BorderLineSize = 1 };
            textSymbol.Color = AppDefaults.MAINBackgroundColor;
            textSymbol.BackgroundColor = Colors.Transparent;
            var textGraphic = new Graphic(textCoord, textSymbol);

            graphcisOverlay.Graphics.Add(lineGraphic);
            graphcisOverlay.Graphics.Add(textGraphic);
        }
        /// <summary>
        /// Rounds down to a multiple of the value's leading power of ten, with 100,000 as the
        /// largest step. For example, 2345 becomes 2000, 87 becomes 80, and 1,234,567 becomes
        /// 1,200,000.
        /// </summary>
        double GetRoundedValue(double value)
        {
            if (Double.IsNaN(value))
                return 0;

            if (value >= 100000)
                return value - value % 100000;

            if (value >= 10000)
                return value - value % 10000;

            if (value >= 1000)
                return value - value % 1000;

            if (value >= 100)
                return value - value % 100;

            if (value >= 10)
                return value - value % 10;

            // Values from 1 up to 10 are cut to their whole part, so 5.7 becomes 5.
            if (value >= 1)
                return (int)value;


            // Values below 1, including negatives, are returned unchanged.
            return value;


        }
    }
}
