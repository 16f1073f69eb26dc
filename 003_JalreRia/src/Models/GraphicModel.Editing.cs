/*
 * Drives interactive editing of map graphics. DoEditingGraphic picks an edit routine from
 * whichever edit field is set. The line/polygon routine configures the map editor from the
 * graphic's "GeometryType" attribute, awaits the edited geometry, writes it back and refreshes the
 * symbol plus a measured length or area attribute. When an edit ends, the graphic is made visible
 * again, _editGraphic and _curSelection are cleared, and any queued _nextEditGraphic is started.
 * CheckButtonState keeps the main view model's formatting, grouping and z-order buttons in step
 * with the working mode and selection, while the other helpers build geodesic shapes, measure
 * outline boxes and shift graphics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using JalreRia.Helpers;
using TCAMShared.Data;
using WindowsPoint = System.Windows.Point;

namespace JalreRia.Models;

public partial class GraphicModel : INotifyPropertyChanged
{
    /// <summary>
    /// Being async void, this method cannot report failures to a caller. Exceptions are caught here
    /// and shown only after the finally block has restored the graphic.
    /// </summary>
    private async void EditLinePolygonAsync()
    {
        Exception exception = null;
        // Starts as the current geometry so that a null result from the editor (see the ?? below)
        // keeps the original shape instead of writing null back.
        var resultGeometry = _editGraphic?.Geometry;
        var geometryType = _editGraphic.Attributes["GeometryType"].ToString();

        // Vertex add and move are allowed only for Line and Polygon. Rotation is blocked for
        // HazardPlate and TacticalSymbol. Aspect ratio is kept only for types missing from the
        // long list, so a TextInRectangle scales proportionally while a Circle or Sector can be
        // stretched.
        var config = _pThematicMapViewModel.EditorGetEditorConfiguration();
        config.AllowAddVertex = geometryType == GeometryTypeEnum.Line.ToString() ||
                                geometryType == GeometryTypeEnum.Polygon.ToString();
        config.AllowDeleteVertex = false;
        config.AllowMoveGeometry = true;
        config.AllowMoveVertex = geometryType == GeometryTypeEnum.Line.ToString() ||
                                 geometryType == GeometryTypeEnum.Polygon.ToString();
        config.AllowScaleGeometry = true;
        config.AllowRotateGeometry = geometryType != GeometryTypeEnum.HazardPlate.ToString() &&
                                     geometryType != GeometryTypeEnum.TacticalSymbol.ToString();
        config.MaintainAspectRatio = geometryType != GeometryTypeEnum.HazardPlate.ToString() &&
                                     geometryType != GeometryTypeEnum.PropagationClub.ToString() &&
                                     geometryType != GeometryTypeEnum.Sector.ToString() &&
                                     geometryType != GeometryTypeEnum.Polygon.ToString() &&
                                     geometryType != GeometryTypeEnum.Line.ToString() &&
                                     geometryType != GeometryTypeEnum.PropagationRay.ToString() &&
                                     geometryType != GeometryTypeEnum.DeadArea.ToString() &&
                                     geometryType != GeometryTypeEnum.PropagationLine.ToString() &&
                                     geometryType != GeometryTypeEnum.Circle.ToString();
        try
        {
            if (_editGraphic?.Geometry != null)
            {
                // Called before the await so the buttons already match the current mode and
                // selection while the user is editing.
                CheckButtonState();
                var envelope = _editGraphic.Geometry.Extent;
                // The centre before editing is kept because the TextInRectangle branch passes it
                // to UpdateTextAfterEdit after the geometry has changed.
                var oldCenter = envelope.GetCenter();
                // Hidden so only the editor's sketch is visible during the edit. The finally block
                // makes it visible again on every exit path.
                _editGraphic.IsVisible = false;
                var resultInner = await _pThematicMapViewModel.EditorEditGeometryAsync(_editGraphic.Geometry);
                resultGeometry = resultInner ?? resultGeometry;
                var mapContentEnvelpoe = _pThematicMapViewModel.GetExtent();
                var resultEnvelpoe = resultGeometry.Extent;
                // The result is applied only if it is strictly narrower and lower than the current
                // map extent. For example, with a map 10000 wide, a result 12000 wide is dropped.
                // The return below still runs the finally block, so the graphic reappears with its
                // old geometry, but no error is shown and no queued graphic is processed.
                if (resultEnvelpoe.Width < mapContentEnvelpoe.Width && resultEnvelpoe.Height < mapContentEnvelpoe.Height)
                {
                    _editGraphic.Geometry = resultGeometry;
                    _editGraphic.IsSelected = false;
                    // Line-like types get their stroke colour and width refreshed from
                    // _graphicSymbol and store their geodesic length. The cast assumes these
                    // graphics carry a SimpleLineSymbol.
                    if (geometryType == GeometryTypeEnum.Line.ToString() ||
                        geometryType == GeometryTypeEnum.Polyline.ToString() ||
                        geometryType == GeometryTypeEnum.Freehand.ToString() ||
                        geometryType == GeometryTypeEnum.PropagationRay.ToString() ||
                        geometryType == GeometryTypeEnum.PropagationLine.ToString())
                    {
                        var symbol = _editGraphic.Symbol as SimpleLineSymbol;
                        symbol.Color = _graphicSymbol.FillColor;
                        symbol.Width = _graphicSymbol.LineSize;
                        var len = GeometryEngine.GeodesicLength(resultGeometry, GeodeticCurveType.Geodesic);
                        var nlen = len.ToString();
                        // A positive length becomes e.g. 1234.5 → "1,234.50 m" (separators follow
                        // the current culture). A zero length is stored as the plain number string
                        // without a unit.
                        if (len > 0)
                        {
                            nlen = len.ToString("N2") + " m";
                        }

                        _editGraphic.Attributes["Length"] = nlen;
                    }
                    else if (geometryType == GeometryTypeEnum.HazardPlate.ToString())
                    {
                        if (_editGraphic.Attributes["HazardPlate"] != null)
                        {
                            UpdateHazardPlateAfterEdit(_editGraphic);
                        }
                    }
                    else if (geometryType == GeometryTypeEnum.TextInRectangle.ToString())
                    {
                        if (_editGraphic.Attributes["TextInRectangle"] != null)
                        {
                            UpdateTextAfterEdit(_editGraphic, oldCenter);
                        }
                    }
                    else if (geometryType == GeometryTypeEnum.SymbolInRectangle.ToString())
                    {
                        if (_editGraphic.Attributes["SymbolInRectangle"] != null)
                        {
                            UpdateSymbolAfterEdit(_editGraphic);
                            // After the rectangle is updated, the companion damage-account text
                            // and info graphic are moved to follow it. Each move runs only if that
                            // companion exists and the picture graphic is set.
                            var sr = (SymbolInRectangle)_editGraphic.Attributes["SymbolInRectangle"];
                            if (sr != null && sr.PictureGraphic != null)
                            {
                                if (sr.DamageAccountTextGraphic != null)
                                {
                                    _pThematicMapViewModel.MoveDamageAccountNameForTacticalSymbol(sr.PictureGraphic,
                                        sr.DamageAccountTextGraphic, _pThematicMapViewModel.PThematicMapContent);
                                }

                                if (sr.InfoSymbolGraphic != null)
                                {
                                    _pThematicMapViewModel.MoveInfoGraphicForTacticalSymbol(_editGraphic,
                                        sr.InfoSymbolGraphic, _pThematicMapViewModel.PThematicMapContent);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Every other type is treated as a filled shape: style and colour come
                        // from _graphicSymbol, and the outline uses the fill colour and the line
                        // size.
                        var symbol = _editGraphic.Symbol as SimpleFillSymbol;
                        symbol.Style = _graphicSymbol.FillStyle;
                        symbol.Color = _graphicSymbol.FillColor;
                        symbol.Outline.Width = _graphicSymbol.LineSize;
                        symbol.Outline.Color = _graphicSymbol.FillColor;
                        var area = GeometryEngine.GeodesicArea(resultGeometry, GeodeticCurveType.Geodesic);
                        var narea = area.ToString("N2");
                        // A positive area gets the " m²" suffix, e.g. 250 → "250.00 m²". Zero
                        // stays "0.00" without a unit.
                        if (area > 0)
                        {
                            narea = area.ToString("N2") + " m²";
                        }

                        _editGraphic.Attributes["Area"] = narea;
                    }
                }
                else
                {
                    return;
                }
            }
        }
        catch (TaskCanceledException)
        {
        }
        catch (Exception ex)
        {
            // A cancelled edit (TaskCanceledException, caught above) is ignored silently. Any
            // other exception is kept and reported only after cleanup.
            exception = ex;
        }
        finally
        {
            // Runs after success, rejection by the extent check, cancellation or failure. It
            // restores visibility and ends the edit by dropping the reference and the selection.
            if (_editGraphic != null)
            {
                _editGraphic.IsVisible = true;
                _editGraphic = null;
                _curSelection.Clear();
            }
        }

        if (exception != null)
        {
            ErrorMessage.Instance.Show("Die Geometrie konnte nicht bearbeitet werden.",
                "EditShape", exception);
        }

        // Reached only when the extent check did not return early. It lets an edit requested while
        // this one was running start now.
        ProcessNextEditGraphic();
    }

    /// <summary>
    /// The queued graphic is cleared before DoEditingGraphic runs. If that call starts another
    /// asynchronous edit which ends here again, the same graphic will not be processed twice.
    /// </summary>
    private void ProcessNextEditGraphic()
    {
        if (_nextEditGraphic != null)
        {
            CompleteEditingAndUnselectAll();
            ShowSelectedGraphic(_nextEditGraphic);
            _nextEditGraphic = null;
            DoEditingGraphic();
        }
    }

    /// <summary>
    /// With more than one graphic selected, all edit targets and selections are cleared first,
    /// before DoEditingGraphic is called.
    /// </summary>
    public void EditShape()
    {
        if (_curSelection.Count > 1)
        {
            ClearAllEditGraphics();
            UnselectAllGraphics();
        }

        DoEditingGraphic();
    }

    /// <summary>
    /// Only one target is edited per call, checked in order: point graphic, then _editGraphic, then
    /// outline graphic. An _editGraphic with a PropagationClub or CircleInfo attribute goes to its
    /// own editor instead of the generic line/polygon editor.
    /// </summary>
    internal void DoEditingGraphic()
    {
        HideAllBorders();
        if (_editPointGraphic != null)
        {
            EditTacticalSymbolAndTextAsync();
        }
        else if (_editGraphic != null)
        {
            if (_editGraphic.Attributes["PropagationClub"] != null)
            {
                EditPropagationClub(_editGraphic);
                return;
            }

            if (_editGraphic.Attributes["CircleInfo"] != null)
            {
                StartEditCircle(_editGraphic);
                return;
            }

            EditLinePolygonAsync();
        }
        else if (_editOutlineGraphic != null)
        {
            EditGroupOutlineBoxAsync();
        }
    }


    /// <summary>
    /// Group and ungroup are always switched together. The next method does the same for
    /// bring-to-front and send-to-back.
    /// </summary>
    internal void enableGroupingButtons(bool enabled)
    {
        _mainViewModel.GroupButtonIsEnabled = enabled;
        _mainViewModel.UngroupButtonIsEnabled = enabled;
    }

    internal void enableFrontBackButtons(bool enabled)
    {
        _mainViewModel.BringToFrontButtonIsEnabled = enabled;
        _mainViewModel.SendToBackButtonIsEnabled = enabled;
    }

    /// <summary>
    /// In Move and Navigate modes, formatting is always off. In Edit and Select modes, it is on
    /// only with exactly one selected graphic that is not a HazardPlate, Picture, TextInRectangle
    /// or SymbolInRectangle. In any other mode, the same four types are checked against
    /// _curGeometryType instead.
    /// </summary>
    internal void CheckButtonState()
    {
        if (
            _geometryWorkingMode == GeometryWorkingMode.Move ||
            _geometryWorkingMode == GeometryWorkingMode.Navigate)
        {
            _mainViewModel.EnableFormatingButtons(false);
        }
        else if (_geometryWorkingMode == GeometryWorkingMode.Edit ||
                 _geometryWorkingMode == GeometryWorkingMode.Select)
        {
            if (_curSelection.Count == 1)
            {
                var curGeometryType =
                    GraphicsUtil.GetGraphicAttributeNullSafe(_curSelection.First(), "GeometryType");
                if (curGeometryType == GeometryTypeEnum.HazardPlate.ToString() ||
                    curGeometryType == GeometryTypeEnum.Picture.ToString() ||
                    curGeometryType == GeometryTypeEnum.TextInRectangle.ToString() ||
                    curGeometryType == GeometryTypeEnum.SymbolInRectangle.ToString())
                {
                    _mainViewModel.EnableFormatingButtons(false);
                }
                else
                {
                    _mainViewModel.EnableFormatingButtons(true);
                }
            }
            else
            {
                _mainViewModel.EnableFormatingButtons(false);
            }
        }
        else
        {
            if (_curGeometryType == GeometryTypeEnum.HazardPlate ||
                _curGeometryType == GeometryTypeEnum.Picture ||
                _curGeometryType == GeometryTypeEnum.TextInRectangle ||
                _curGeometryType == GeometryTypeEnum.SymbolInRectangle)
            {
                _mainViewModel.EnableFormatingButtons(false);
            }
            else
            {
                _mainViewModel.EnableFormatingButtons(true);
            }
        }

        // In Select mode, one selected graphic enables front/back. Two or more enable grouping and
        // disable front/back. With none selected, both button pairs keep their previous state.
        // Every other mode disables both pairs.
        if (
            _geometryWorkingMode == GeometryWorkingMode.Select)
        {
            if (_curSelection.Count > 0)
            {
                enableFrontBackButtons(true);
                if (_curSelection.Count > 1)
                {
                    enableGroupingButtons(true);
                    enableFrontBackButtons(false);
                }
            }
        }
        else
        {
            enableGroupingButtons(false);
            enableFrontBackButtons(false);
        }
    }


    private void ChangeEdit2Selection()
    {
        if (_geometryWorkingMode == GeometryWorkingMode.Edit &&
            _geometryWorkingMode == GeometryWorkingMode.Select)
        {
            ChangeToSelectMode();
        }
    }

    /// <summary>
    /// Copies only X and Y of both inputs into new points in the map's spatial reference. Any Z or
    /// M value and the inputs' own spatial reference are not carried over.
    /// </summary>
    internal Polyline GetPolyline(MapPoint mp1, MapPoint mp2)
    {
        var polyLine = new Polyline(
            new[]
            {
                new SegmentCollection(_pThematicMapViewModel.GetSpatialReference())
                {
                    new LineSegment(
                        new MapPoint(mp1.X, mp1.Y, _pThematicMapViewModel.GetSpatialReference()),
                        new MapPoint(mp2.X, mp2.Y, _pThematicMapViewModel.GetSpatialReference()))
                }
            }, _pThematicMapViewModel.GetSpatialReference());
        return polyLine;
    }

    /// <summary>
    /// Builds a two-point polyline and measures it along the geodesic curve, so the result follows
    /// the ellipsoid rather than the flat map distance. DoCalculateDistance simply returns this
    /// value.
    /// </summary>
    internal double GeoLength(MapPoint mp1, MapPoint mp2)
    {
        var polyLine = GetPolyline(mp1, mp2);
        const GeodeticCurveType curveType = GeodeticCurveType.Geodesic;
        double len = GeometryEngine.GeodesicLength(polyLine, curveType);
        return len;
    }

    internal double DoCalculateDistance(MapPoint startPoint, MapPoint endPoint)
    {
        var len = GeoLength(startPoint, endPoint);
        return len;
    }

    internal Polygon GetArcPolygon(MapPoint center, double semiAxis, double sweepAngle, double startAngle,
        int arcNumber, double axisDirction)
    {
        Polygon resGeometry = null;
        try
        {
            // This is a sector of radius semiAxis meters around center, from startAngle over
            // sweepAngle degrees, capped at 10000 vertices. Null is returned if the engine throws.
            var ellipseGeometry = new GeodesicSectorParameters(center, semiAxis, semiAxis, LinearUnits.Meters)
            {
                AxisDirection = axisDirction,
                StartDirection = startAngle,
                SectorAngle = sweepAngle,
                MaxPointCount = 10000,
                MaxSegmentLength = _mainViewModel.GetMaxSegmentLength()
            };
            resGeometry =
                GeometryEngine.GeodesicSector(ellipseGeometry) as Polygon;
        }
        catch (Exception e)
        {
            _logger.Error("Error with GetArcPolygon: " + e.Message);
        }

        // A sector made of several parts is only logged. It is still returned to the caller
        // unchanged.
        if (resGeometry != null && resGeometry.Parts.Count > 1)
        {
            _logger.Debug("GetArcPolygon : sector has more than one path: " + resGeometry.Parts.Count);
        }

        return resGeometry;
    }

    /// <summary>
    /// Produces a geodesic ellipse in meters with its axis direction fixed at 0.0, capped at 10000
    /// vertices and segmented by the configured maximum segment length. Equal axes give a circle.
    /// Null is returned if the engine throws or the result is not a polygon.
    /// </summary>
    internal Polygon GetGeodesicEllipse(MapPoint center, double semiAxis1, double semiAxis2)
    {
        Polygon resGeometry = null;
        try
        {
            var ellipseGeometry = new GeodesicEllipseParameters
            {
                Center = center,
                SemiAxis1Length = semiAxis1,
                SemiAxis2Length = semiAxis2,
                LinearUnit = LinearUnits.Meters,
                AxisDirection = 0.0,
                MaxPointCount = 10000,
                MaxSegmentLength = _mainViewModel.GetMaxSegmentLength()
            };
            resGeometry =
                GeometryEngine.GeodesicEllipse(ellipseGeometry) as Polygon;
        }
        catch (Exception e)
        {
            _logger.Error("Error with GetGeodesicEllipse: " + e.Message);
        }

        if (resGeometry != null && resGeometry.Parts.Count > 1)
        {
            _logger.Debug("GetGeodesicEllipse : sector has more than one path: " + resGeometry.Parts.Count);
        }

        return resGeometry;
    }

    /// <summary>
    /// Expects a polygon whose first part has at least four vertices. It returns the extent centre,
    /// the midpoint of edge 0→1 in map units, and vertex 0 in both the third and fourth slots. It
    /// also returns width (0→1) and height (0→3) measured in screen pixels and rounded, e.g. a
    /// pixel offset of (60,80) gives 100. It returns null when the geometry is missing or not a
    /// polygon.
    /// </summary>
    internal Tuple<MapPoint, MapPoint, MapPoint, MapPoint, double, double> GetOutlineBoxVertexForText(
        OutlineGraphic outlineGraphic)
    {
        Tuple<MapPoint, MapPoint, MapPoint, MapPoint, double, double> resultValues = null;
        if (outlineGraphic != null && outlineGraphic.Geometry != null &&
            (outlineGraphic.Geometry.GeometryType == GeometryType.Polygon))
        {
            var polygonGeometry = outlineGraphic.Geometry as Polygon;
            var center = polygonGeometry.Extent.GetCenter();
            var points = polygonGeometry.Parts[0].GetPoints().ToList();
            var centerX = points.ElementAt(0).X + (points.ElementAt(1).X - points.ElementAt(0).X) / 2;
            var centerY = points.ElementAt(0).Y + (points.ElementAt(1).Y - points.ElementAt(0).Y) / 2;

            var center1 = new MapPoint(centerX, centerY, _pThematicMapViewModel.GetSpatialReference());
            var center3 = new MapPoint(points.ElementAt(0).X, points.ElementAt(0).Y,
                _pThematicMapViewModel.GetSpatialReference());

            var points1 = new List<WindowsPoint>();
            foreach (var p in points)
            {
                points1.Add(_pThematicMapViewModel.ConvLocationToScreen(p));
            }

            var diffWidth = points1.ElementAt(1).X - points1.ElementAt(0).X;
            var diffHeight = points1.ElementAt(1).Y - points1.ElementAt(0).Y;

            var outWidth =
                Math.Round(Math.Sqrt(Math.Pow(diffWidth, 2) +
                                     Math.Pow(diffHeight, 2)));

            var diffWidth2 = points1.ElementAt(3).X - points1.ElementAt(0).X;
            var diffHeight2 = points1.ElementAt(3).Y - points1.ElementAt(0).Y;

            var outHeight =
                Math.Round(Math.Sqrt(Math.Pow(diffWidth2, 2) +
                                     Math.Pow(diffHeight2, 2)));

            resultValues = new Tuple<MapPoint, MapPoint, MapPoint, MapPoint, double, double>(center, center1, center3,
                center3, outWidth, outHeight);
        }

        return resultValues;
    }


    /// <summary>
    /// Shifts a point, polygon or polyline by map-unit offsets. Zero offsets leave the geometry
    /// untouched, and other geometry types are not moved. Polygons and polylines are rebuilt from
    /// the first part's vertices only. The graphic is deselected afterwards in every case.
    /// </summary>
    internal void MovingGraphic(Graphic graphic, double diffX, double diffY)
    {
        GeometryType geoType = graphic.Geometry.GeometryType;
        if (geoType == GeometryType.Point)
        {
            if (Math.Abs(diffX) > 0 || Math.Abs(diffY) > 0)
            {
                var oldMapPoint = graphic.Geometry as MapPoint;
                var newMapPoint = new MapPoint(oldMapPoint.X + diffX, oldMapPoint.Y + diffY,
                    _pThematicMapViewModel.GetSpatialReference());
                graphic.Geometry = newMapPoint;
            }
        }
        else if (geoType == GeometryType.Polygon)
        {
            if (Math.Abs(diffX) > 0 || Math.Abs(diffY) > 0)
            {
                var pg = graphic.Geometry as Polygon;
                var pgs = pg.Parts[0].GetPoints();
                List<MapPoint> mpList = new List<MapPoint>();
                foreach (var mp in pgs)
                {
                    var newMP = new MapPoint(mp.X + diffX, mp.Y + diffY,
                        _pThematicMapViewModel.GetSpatialReference());
                    mpList.Add(newMP);
                }

                if (mpList.Count > 0)
                {
                    var newPG = new Polygon(mpList, _pThematicMapViewModel.GetSpatialReference());
                    graphic.Geometry = newPG;
                }
            }
        }
        else if (geoType == GeometryType.Polyline)
        {
            if (Math.Abs(diffX) > 0 || Math.Abs(diffY) > 0)
            {
                var pg = graphic.Geometry as Polyline;
                var pgs = pg.Parts[0].GetPoints();
                List<MapPoint> mpList = new List<MapPoint>();
                foreach (var mp in pgs)
                {
                    var newMP = new MapPoint(mp.X + diffX, mp.Y +
                                                           diffY, _pThematicMapViewModel.GetSpatialReference());
                    mpList.Add(newMP);
                }

                if (mpList.Count > 0)
                {
                    var newPL = new Polyline(mpList, _pThematicMapViewModel.GetSpatialReference());
                    graphic.Geometry = newPL;
                }
            }
        }

        if (graphic.IsSelected)
        {
            graphic.IsSelected = false;
        }
    }
}
