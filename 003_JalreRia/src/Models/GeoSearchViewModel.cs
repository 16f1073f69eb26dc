/*
 * Geocodes a free-text address, or parses a typed coordinate string, and marks the results on the
 * geocode overlay supplied by the thematic map view model before moving the map to them. Both
 * searches clear that overlay first, so it holds only the latest search's markers. The locator
 * comes from the GeocodeSourceURI user setting: an "http" prefix builds an online locator with the
 * configured token, and a ".loc" suffix builds a local one. The built locator is cached until the
 * setting changes, and Perimeter, MaxResults and SearchDE tune the address search.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Security;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using JalreRia.Helpers;
using JalreRia.ViewModels;
using JalreRia.Views;
using TCAMShared.Data;

namespace JalreRia.Models
{
    internal class GeoSearchViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// private class members
        /// </summary>
        private PThematicMapViewModel _pThematicMapViewModel;

        /// <summary>
        /// Source string the cached locator tasks were built from; it is compared
        /// case-insensitively with the setting to decide whether to rebuild them.
        /// </summary>
        private string _locatorURI;

        /// <summary>
        /// At most one of the two locator tasks is non-null after a rebuild, because both are reset
        /// before one is created.
        /// </summary>
        private OnlineLocatorTask _onlineLocatorTask;
        private LocalLocatorTask _localLocatorTask;

        /// <summary>
        /// Margin added on every side of the results envelope before zooming, in the units of the
        /// first match's spatial reference.
        /// </summary>
        private double _perimeter = 1000;

        /// <summary>
        /// Upper limit on the locations requested from the locator, one by default.
        /// </summary>
        private int _maxResults = 1;
        private bool _searchDE = true;

        internal GeoSearchViewModel(PThematicMapViewModel pThematicMapViewModel)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
        }

        public async Task InitializeAsync()
        {
            // Completes after a 10 ms delay and sets no state.
            await Task.Delay(10);
        }

        internal bool HasValidGeocodeSourceURI()
        {
            string s = Properties.Settings.Default.UserConfig.GeocodeSourceURI;
            if (s == null) return false;
            s = s.ToLower();
            return s.StartsWith("http") || s.EndsWith(".loc");
        }

        #region Public properties
        internal double Perimeter { get => _perimeter; set => _perimeter = value; }
        internal int MaxResults { get => _maxResults; set => _maxResults = value; }
        internal bool SearchDE { get => _searchDE; set => _searchDE = value; }
        #endregion

        #region Public functions
        /// <summary>
        /// Resets the overlay's opacity to 0.9 as well as removing every graphic, and returns
        /// quietly if the map view model has no overlay.
        /// </summary>
        public void ClearResults()
        {
            // Get the overlay for geocoded locations from Mainviewmodel
            GraphicsOverlay graphicsLayer = _pThematicMapViewModel.GetGeocodeResultsOverlay();
            if (graphicsLayer == null) return;
            graphicsLayer.Opacity = 0.9;
            // Remove all graphics from the graphicLayer
            graphicsLayer.Graphics.Clear();
        }

        /// <summary>
        /// Clears old markers before any input check, so an empty or null address still wipes the
        /// previous results.
        /// </summary>
        internal async Task DoGeocodeSearchAsync(string address)
        {
            // Get the overlay for geocoded locations from Mainviewmodel
            GraphicsOverlay graphicsLayer = _pThematicMapViewModel.GetGeocodeResultsOverlay();
            if (graphicsLayer == null) return;
            ClearResults();
            if (address == null) return;
            if (address.Length == 0) return;
            try
            {
                if (HasValidGeocodeSourceURI())
                {
                    // Get the locator source from settings
                    string locatorSource = Properties.Settings.Default.UserConfig.GeocodeSourceURI;
                    // Rebuilds the locator only when the configured source differs from the cached
                    // one; repeated searches reuse the existing task.
                    if (locatorSource != null && !locatorSource.Equals(_locatorURI, StringComparison.OrdinalIgnoreCase))
                    {
                        _onlineLocatorTask = null;
                        _localLocatorTask = null;
                        _locatorURI = locatorSource;
                        if (_locatorURI.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            string token = Properties.Settings.Default.UserConfig.GeocodeSecurityToken;
                            // A missing token is passed as an empty string so the online locator
                            // always receives a non-null value.
                            if (token == null) token = string.Empty;
                            _onlineLocatorTask = new OnlineLocatorTask(new Uri(_locatorURI), token);
                        }
                        else if (_locatorURI.EndsWith(".loc", StringComparison.OrdinalIgnoreCase))
                        {
                            _localLocatorTask = new LocalLocatorTask(_locatorURI);
                        }
                    }
                    if (_onlineLocatorTask != null || _localLocatorTask != null)
                    {
                        // The same parameter object serves both locator kinds; results are
                        // projected into the map's spatial reference and capped at _maxResults.
                        var parameters = new OnlineLocatorFindParameters(address)
                        {
                            OutSpatialReference = _pThematicMapViewModel.GetSpatialReference(),
                            MaxLocations = _maxResults,
                        };
                        // With SearchDE set, the search is restricted to the source country code
                        // "DE".
                        if (_searchDE) parameters.SourceCountry = "DE";

                        IList<LocatorFindResult> locatorResult;
                        // The online locator is used when present, otherwise the local one; only
                        // one of them exists after a rebuild.
                        locatorResult = _onlineLocatorTask != null
                            ? await _onlineLocatorTask.FindAsync(parameters, CancellationToken.None)
                            : await _localLocatorTask.FindAsync(parameters, CancellationToken.None);
                        // When nothing is found, the overlay stays empty and no message is shown.
                        if (locatorResult.Count > 0)
                        {
                            Feature firstMatch = locatorResult[0].Feature;
                            var firstMatchLocation = firstMatch.Geometry as MapPoint;
                            // Seeds the extent with a 2 by 2 box around the first match, so a
                            // single hit still yields a non-empty envelope.
                            Envelope matchExtent = new Envelope(firstMatchLocation.X - 1, firstMatchLocation.Y - 1, firstMatchLocation.X + 1, firstMatchLocation.Y + 1);

                            foreach (LocatorFindResult result in locatorResult)
                            {
                                // Get the returned feature
                                Feature match = result.Feature;
                                // Create a MapPoint to mark the location
                                var matchLocation = match.Geometry as MapPoint;

                                // Update the extent to fit both this match and the first match
                                double MinX = Math.Min(matchLocation.X, matchExtent.XMin);
                                // Each match widens the extent. First match (500,700) gives
                                // 499..501 by 699..701; a second match at (900,300) widens it to
                                // 499..900 by 300..701.
                                double MinY = Math.Min(matchLocation.Y, matchExtent.YMin);
                                double MaxX = Math.Max(matchLocation.X, matchExtent.XMax);
                                double MaxY = Math.Max(matchLocation.Y, matchExtent.YMax);
                                matchExtent = new Envelope(MinX, MinY, MaxX, MaxY);
                                // The pin is 32 pixels square, with the Y offset set to half its
                                // height.
                                var matchSym = new PictureMarkerSymbol()
                                {
                                    Width = 32,
                                    Height = 32,
                                    XOffset = 0,
                                    YOffset = 16,
                                };
                                // The symbol image is loaded separately for each match.
                                await matchSym.SetSourceAsync(new Uri("pack://application:,,,/Resources/Images/GreenStickpin.png"));

                                // Create a graphic to be symbolized with the image marker symbol
                                Graphic markerGraphic = new Graphic(matchLocation, matchSym);

                                TextSymbol txt = new TextSymbol()
                                {
                                    Text = result.Name,
                                    Color = Colors.White,
                                    BackgroundColor = AppDefaults.MAINBackgroundColor,
                                    XOffset = 6,
                                    YOffset = 6
                                };
                                Graphic txtGraphic = new Graphic(matchLocation, txt);

                                // Each result adds two graphics, a pin and a name label, at the
                                // same point.
                                graphicsLayer.Graphics.Add(markerGraphic);
                                graphicsLayer.Graphics.Add(txtGraphic);
                            }
                            // Pads the union by _perimeter on all sides. With the extent 499..900
                            // by 300..701 and a perimeter of 1000, the map shows -501..1900 by
                            // -700..1701.
                            var extent = new Envelope(matchExtent.XMin - _perimeter, matchExtent.YMin - _perimeter, matchExtent.XMax + _perimeter, matchExtent.YMax + _perimeter, firstMatch.Geometry.SpatialReference);
                            await _pThematicMapViewModel.SetMapViewAsync(extent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the locator, searching or drawing ends up here, with
                // the overlay already cleared.
                ErrorMessage.Instance.Show("Es konnten keine Orte gefunden werden", "DoGeocodeSearchAsync", ex);
            }
        }

        /// <summary>
        /// Parses a coordinate string in the chosen notation, zooms to it and marks it with an
        /// orange pin labelled with the normalized input.
        /// </summary>
        internal async Task DoCoordSearchAsync(string coords, CoordSysEnum coordSys)
        {
            // Get the overlay for geocoded locations from Mainviewmodel
            var graphicsLayer = _pThematicMapViewModel.GetGeocodeResultsOverlay();
            if (graphicsLayer == null) return;

            ClearResults();
            try
            {
                string s = coords;
                if (string.IsNullOrEmpty(s)) return;
                // Normalizes the text for the converters. For example, 52°31'12"N 13°24'36"E
                // becomes 52 31 12N 13 24 36E. Every comma becomes a dot, so "52,5" reads as 52.5,
                // and the string is uppercased for letter-based notations.
                s = s.Replace('°', ' ');
                s = s.Replace('\'', ' ');
                s = s.Replace("\"", "");
                s = s.Replace(",", ".");
                s = s.ToUpper();
                var sr = _pThematicMapViewModel.GetSpatialReference();
                // Falls back to WGS84 when the map has no spatial reference, so the converters
                // always get one.
                if (sr == null) sr = SpatialReferences.Wgs84;
                MapPoint matchLocation = null;
                try
                {
                    // Each notation maps to one ConvertCoordinate call. A value not listed here
                    // leaves matchLocation null and is reported by the check below.
                    switch (coordSys)
                    {
                        case CoordSysEnum.DD:
                            matchLocation = ConvertCoordinate.FromDecimalDegrees(s, sr);
                            break;
                        case CoordSysEnum.DMS:
                            matchLocation = ConvertCoordinate.FromDegreesMinutesSeconds(s, sr);
                            break;
                        case CoordSysEnum.DDM:
                            matchLocation = ConvertCoordinate.FromDegreesDecimalMinutes(s, sr);
                            break;
                        case CoordSysEnum.UTM:
                            matchLocation = ConvertCoordinate.FromUtm(s, sr, UtmConversionMode.LatitudeBandIndicators);
                            break;
                        case CoordSysEnum.MGRS:
                            matchLocation = ConvertCoordinate.FromMgrs(s, sr, MgrsConversionMode.NewStyle);
                            break;
                        case CoordSysEnum.GARS:
                            matchLocation = ConvertCoordinate.FromGars(s, sr, GarsConversionMode.Center);
                            break;
                        case CoordSysEnum.GEOREF:
                            matchLocation = ConvertCoordinate.FromGeoref(s, sr);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A parse exception is shown as an error and stops the search before any zoom
                    // or marker.
                    ErrorMessage.Instance.Show("Die Eingabe konnte nicht in gültige Koordinaten umgewandelt werden", "DoCoordSearchAsync", ex);
                    matchLocation = null;
                    return;
                }
                if (matchLocation == null)
                {
                    // A null result without an exception gets an info message rather than an
                    // error.
                    ErrorMessage.Instance.Info("Die Eingabe konnte nicht in gültige Koordinaten umgewandelt werden", "DoCoordSearchAsync");
                    return;
                }

                // Zooms to a fixed scale of 1:100000 centred on the point before the marker is
                // drawn.
                await _pThematicMapViewModel.ZoomMapViewToScaleAsync(matchLocation, 100000);

                PictureMarkerSymbol matchSym = new PictureMarkerSymbol()
                {
                    Width = 32,
                    Height = 32,
                    XOffset = 0,
                    YOffset = 16
                };
                await matchSym.SetSourceAsync(new Uri("pack://application:,,,/Resources/Images/OrangeStickpin.png"));

                // Create a graphic to be symbolized with the image marker symbol
                Graphic markerGraphic = new Graphic(matchLocation, matchSym);

                // The label shows the normalized string, not the user's original input.
                TextSymbol txt = new TextSymbol()
                {
                    Text = s,
                    Color = Colors.White,
                    BackgroundColor = AppDefaults.MAINBackgroundColor,
                    XOffset = 6,
                    YOffset = 6
                };
                Graphic txtGraphic = new Graphic(matchLocation, txt);

                // Adds the pin and its label to the overlay cleared at the start; any exception
                // from here on is swallowed by the outer catch without a message.
                graphicsLayer.Graphics.Add(markerGraphic);
                graphicsLayer.Graphics.Add(txtGraphic);
            }
            catch (Exception) { }
        }
        #endregion
    }
}
