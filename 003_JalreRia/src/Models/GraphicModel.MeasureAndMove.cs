/*
 * Turns mouse activity on the map into coordinate readouts, live measurement labels, moves of
 * selected graphics, hover info for tactical symbols, and selection of single or grouped graphics.
 * Several methods share the pair of first mouse-down screen positions, where (-1,-1) means no
 * press is recorded; ClearMeasure sets that value and DoMeasure and MovingSelected act only when
 * it is absent. _curSelection is the shared selection list; SetGraphicSelected adds to it, and the
 * grouping-box dictionaries decide which graphics CheckSelectedGroups and
 * SetGroupSelectionRecursive hand to SetGraphicSelected.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text;
using System.Net.Http;
using Prism.Ioc;
using Prism.Commands;
using TCAMShared.Data;
using TCAMShared;
using JalreRia.ViewModels;
using JalreRia.Data;
using System.ComponentModel;
using JalreRia.Helpers;
using JalreRia.Models;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region normal function
        /// <summary>
        /// Reads the chosen item's text in three guarded steps, and returns with no change if any
        /// step yields null. Each known text sets the coordinate system and the header shown above
        /// the readout. At the end, the last clicked point is shown again in the new format.
        /// </summary>
        internal void CoordAtMouseComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = e.Source as ComboBox;
            if (cb == null) return;

            ComboBoxItem cbi = cb.SelectedValue as ComboBoxItem;
            if (cbi == null) return;

            string s = cbi.Content as string;
            if (s == null) return;

            // The search text is cleared before the switch, so it is also cleared when the item
            // text matches no case; the coordinate system then stays as it was.
            _mainViewModel.CoordSearchTextBoxText = "";

            switch (s)
            {
                case "Dezimalgrad":
                    _coordAtMouseCoordSys = CoordSysEnum.DecimalDegree;
                    _mainViewModel.CoordAtMouseHeaderContent = "Dezimalgrad" + Environment.NewLine + "Genauigkeit: 00.000000000000°N 000.000000000000°E";
                    break;

                case "Grad Minuten Sekunden":
                    _coordAtMouseCoordSys = CoordSysEnum.DegreeMinuteSecond;
                    _mainViewModel.CoordAtMouseHeaderContent = "Grad Minuten Sekunden" + Environment.NewLine + "Genauigkeit: 00°00'00.00\"N 000°00'00.00\"E";
                    break;

                case "Grad Dezimalminuten":
                    _coordAtMouseCoordSys = CoordSysEnum.DegreeDecimalMinute;
                    _mainViewModel.CoordAtMouseHeaderContent = "Grad Dezimalminuten" + Environment.NewLine + "Genauigkeit: 00°00.000'N 000°00.000'E";
                    break;

                case "UTM":
                    _coordAtMouseCoordSys = CoordSysEnum.UTM;
                    _mainViewModel.CoordAtMouseHeaderContent = "UTM - Universal Transverse Mercator";
                    break;

                case "UTMREF/MGRS":
                    _coordAtMouseCoordSys = CoordSysEnum.MGRS;
                    _mainViewModel.CoordAtMouseHeaderContent = "UTMREF/MGRS - UTM/Military Grid Reference System";
                    break;

                case "GARS":
                    _coordAtMouseCoordSys = CoordSysEnum.GARS;
                    _mainViewModel.CoordAtMouseHeaderContent = "GARS - Global Area Reference System";
                    break;

                case "GEOREF":
                    _coordAtMouseCoordSys = CoordSysEnum.GEOREF;
                    _mainViewModel.CoordAtMouseHeaderContent = "GEOREF - World Geographic Reference System";
                    break;
            }

            ShowCoordinateByMouseClick();
        }

        /// <summary>
        /// Formats the last clicked map point in the current coordinate system and writes it to the
        /// readout text box. With no recorded click, the method returns and the box keeps its text.
        /// </summary>
        internal void ShowCoordinateByMouseClick()
        {
            MapPoint mapPoint = _mainViewModel.PositionAtMouseClick;
            if (mapPoint == null) return;

            StringBuilder sbCoord = new StringBuilder();

            // An exception from any converter is caught here, so the text box keeps its previous
            // value; the assignment below only runs when the conversion succeeds.
            try
            {
                if (_coordAtMouseCoordSys == CoordSysEnum.DecimalDegree)
                {
                    string sDecimalDegree = ConvertCoordinate.ToDecimalDegrees(mapPoint, 12);
                    StringBuilder sb = new StringBuilder(sDecimalDegree);
                    // The degree signs are added only when the converter returns exactly 34
                    // characters, to match the header's "00.000000000000°N 000.000000000000°E"
                    // layout. Index 15 is the N, so the first insert goes before it. That insert
                    // makes the string 35 long and moves the E to index 34, where the second sign
                    // goes. Output of any other length is shown unchanged.
                    if (sb.Length == 34)
                    {
                        sb.Insert(15, '°');
                        sb.Insert(34, '°');
                    }
                    sbCoord.Append(sb.ToString());
                }
                else if (_coordAtMouseCoordSys == CoordSysEnum.DegreeDecimalMinute)
                {
                    string aa = ConvertCoordinate.ToDegreesDecimalMinutes(mapPoint, 3);
                    StringBuilder sb = new StringBuilder(aa);
                    // For the 22-character form, the space at index 2 becomes the degree sign and
                    // a minute mark goes before the N at index 9. After that insert the string is
                    // 23 long, so the second space is at index 15 (degree sign) and the E is at
                    // index 22 (minute mark), as in the "00°00.000'N 000°00.000'E" header.
                    if (sb.Length == 22)
                    {
                        sb[2] = '°';
                        sb.Insert(9, '\'');
                        sb[15] = '°';
                        sb.Insert(22, '\'');
                    }
                    sbCoord.Append(sb.ToString());
                }
                else if (_coordAtMouseCoordSys == CoordSysEnum.DegreeMinuteSecond)
                {
                    string aa = ConvertCoordinate.ToDegreesMinutesSeconds(mapPoint, 2);
                    StringBuilder sb = new StringBuilder(aa);
                    // For the 26-character form, the spaces at 2 and 5 become degree and minute
                    // marks and a seconds mark goes before the N at 11. That insert shifts the
                    // east part by one, so its spaces are at 17 and 20 and its E is at 26, which
                    // gives "00°00'00.00\"N 000°00'00.00\"E".
                    if (sb.Length == 26)
                    {
                        sb[2] = '°';
                        sb[5] = '\'';
                        sb.Insert(11, '"');
                        sb[17] = '°';
                        sb[20] = '\'';
                        sb.Insert(26, '"');
                    }
                    sbCoord.Append(sb.ToString());
                }
                else if (_coordAtMouseCoordSys == CoordSysEnum.GARS)
                {
                    string aa = ConvertCoordinate.ToGars(mapPoint);
                    sbCoord.Append(aa);
                }
                else if (_coordAtMouseCoordSys == CoordSysEnum.GEOREF)
                {
                    string aa = ConvertCoordinate.ToGeoref(mapPoint, addSpaces: true);
                    sbCoord.Append(aa);
                }
                else if (_coordAtMouseCoordSys == CoordSysEnum.UTM)
                {
                    // Uses latitude-band letters for the zone, and the final argument adds spaces
                    // between the parts.
                    string aa = ConvertCoordinate.ToUtm(mapPoint, UtmConversionMode.LatitudeBandIndicators, true);
                    sbCoord.Append(aa);
                }
                else if (_coordAtMouseCoordSys == CoordSysEnum.MGRS)
                {
                    // Asks for automatic MGRS mode with five digits of precision.
                    string aa = ConvertCoordinate.ToMgrs(mapPoint, Esri.ArcGISRuntime.Geometry.MgrsConversionMode.Automatic, 5, false, true);
                    sbCoord.Append(aa);
                }

                _mainViewModel.CoordAtMouseTextBoxText = sbCoord.ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ends a measurement. Both mouse-down positions go back to the (-1,-1) sentinel, which
        /// stops DoMeasure and MovingSelected until a new press is recorded. The running line
        /// length and the hazard-plate preview are also dropped, and the edit overlay and
        /// click-coordinate overlay are emptied.
        /// </summary>
        private void ClearMeasure()
        {
            _firstMouseDownPos4DrawAndEdit = new Point(-1, -1);
            _firstMouseDownPos4Move = new Point(-1, -1);

            if (_isSelectFromGraphicList)
            {
                _isSelectFromGraphicList = false;
            }

            _tempLineLength = 0.0d;
            _tempDangerSign = null;
            _pThematicMapViewModel.ClearEditGraphicsOverlay();
            _pThematicMapViewModel.GetCoordinateByClickOverlay().Graphics.Clear();
        }

        /// <summary>
        /// Redraws the live measurement preview for the cursor position. It acts only in Draw mode
        /// after a first press has been recorded.
        /// </summary>
        internal void DoMeasure(MapPoint mouseLocation)
        {
            var overlay = _pThematicMapViewModel.GetEditGraphicsOverlay();
            // The edit overlay is emptied on every call, so only the preview for the current
            // cursor position stays visible.
            overlay.Graphics.Clear();
            if (_geometryWorkingMode == GeometryWorkingMode.Draw)
            {
                if (_firstMouseDownPos4DrawAndEdit.X != -1 && _firstMouseDownPos4DrawAndEdit.Y != -1)
                {
                    // -1 means no distance was measured; a label is drawn only when the value ends
                    // up above zero.
                    double tempDistance = -1; //distance for line, radius for circle
                    double tempArea = 0.0d;
                    bool isRadiusToDraw = false;

                    if (_curGeometryType == GeometryTypeEnum.Line ||
                        _curGeometryType == GeometryTypeEnum.LPolygon ||
                        _curGeometryType == GeometryTypeEnum.Arrow ||
                        _curGeometryType == GeometryTypeEnum.EPolygon)
                    {
                        if (_curGeometryType == GeometryTypeEnum.Line)
                        {
                            var firstLocation = _pThematicMapViewModel.ConvScreenToLocation(_firstMouseDownPos4DrawAndEdit);

                            // A segment and a length are produced only when both X and Y differ
                            // from the first point. A purely horizontal or vertical cursor offset
                            // shows no preview.
                            if (mouseLocation.X != firstLocation.X && mouseLocation.Y != firstLocation.Y)
                            {
                                var tempLine = GetPolyline(firstLocation, mouseLocation);
                                var lineSymbol = _graphicSymbol.GetEditLineSymbol();
                                var tempLineGraphic = new Graphic(tempLine, lineSymbol);
                                overlay.Graphics.Add(tempLineGraphic);

                                tempDistance = DoCalculateDistance(firstLocation, mouseLocation);
                            }
                        }
                        else
                        {
                            // For the other line-like shapes no segment is drawn here; the
                            // distance is measured only while the mouse button is held.
                            if (_isMouseDown)
                            {
                                tempDistance = DoCalculateDistance(_pThematicMapViewModel.ConvScreenToLocation(_firstMouseDownPos4DrawAndEdit), mouseLocation);
                            }
                        }
                    }
                    else if (_curGeometryType == GeometryTypeEnum.Polygon ||
                        _curGeometryType == GeometryTypeEnum.Rectangle ||
                        _curGeometryType == GeometryTypeEnum.Circle ||
                        _curGeometryType == GeometryTypeEnum.Ellipse ||
                        _curGeometryType == GeometryTypeEnum.Ellipse_Defence ||
                        _curGeometryType == GeometryTypeEnum.Ellipse_Offence ||
                        _curGeometryType == GeometryTypeEnum.DangerousSign)
                    {
                        if (_curGeometryType == GeometryTypeEnum.Rectangle && _isMouseDown)
                        {
                            var firstLocation = _pThematicMapViewModel.ConvScreenToLocation(_firstMouseDownPos4DrawAndEdit);
                            var secondLocation = mouseLocation;

                            if (secondLocation.X != firstLocation.X && secondLocation.Y != firstLocation.Y)
                            {
                                // Builds the rectangle from the two opposite corners and measures
                                // it geodesically, so the result is in square metres on the
                                // ellipsoid rather than in planar map units.
                                tempArea = GeometryEngine.GeodesicArea(GetRectangle(firstLocation, secondLocation), GeodeticCurveType.Geodesic);
                            }
                        }
                        else if (_curGeometryType == GeometryTypeEnum.DangerousSign && _isMouseDown)
                        {
                            var firstLocation = _pThematicMapViewModel.ConvScreenToLocation(_firstMouseDownPos4DrawAndEdit);
                            var secondLocation = mouseLocation;

                            if (mouseLocation.X != firstLocation.X && mouseLocation.Y != firstLocation.Y)
                            {
                                // Builds the plate into the edit overlay and keeps it in
                                // _tempDangerSign; ClearMeasure drops it again.
                                _tempDangerSign = BuildHazardPlate(firstLocation, secondLocation, "EditGraphicsOverlay");
                            }
                        }
                    }

                    if (tempDistance > 0)
                    {
                        // Adds the length of earlier segments, so a multi-segment line shows its
                        // running total. For example, 120.5 m already drawn plus a current 30.25 m
                        // segment is labelled "Länge: 150.75 m".
                        var tempDistanceTotal = _tempLineLength + tempDistance;

                        // Raises the label 10 screen pixels above the cursor by converting pixels
                        // to map units; the gap therefore stays the same at every zoom level.
                        MapPoint anotationLocation = new MapPoint(mouseLocation.X, mouseLocation.Y + _pThematicMapViewModel.GetUnitsPerPixel() * 10, _pThematicMapViewModel.GetSpatialReference());
                        TextSymbol dangerSymbol = _graphicSymbol.GetTextSymbol(10);
                        string tag = " Länge: ";
                        if (isRadiusToDraw) //draw a radius for circle shape symbol
                        {
                            tag = "  Radius: ";
                            dangerSymbol.HorizontalTextAlignment = Esri.ArcGISRuntime.Symbology.HorizontalTextAlignment.Left;
                        }
                        // "N2" uses the current culture, so both the group separator and the
                        // decimal separator follow the user's locale.
                        dangerSymbol.Text = tag + tempDistanceTotal.ToString("N2") + " m";

                        Graphic dangerTextGraphic = new Graphic();
                        dangerTextGraphic.Geometry = anotationLocation;
                        dangerTextGraphic.Symbol = dangerSymbol;

                        overlay.Graphics.Add(dangerTextGraphic);
                    }

                    if (tempArea > 0)
                    {
                        // The area label uses the same 10-pixel offset above the cursor as the
                        // length label.
                        MapPoint areaLocation = new MapPoint(mouseLocation.X, mouseLocation.Y + _pThematicMapViewModel.GetUnitsPerPixel() * 10, _pThematicMapViewModel.GetSpatialReference());
                        TextSymbol dangerSymbol = _graphicSymbol.GetTextSymbol(10);
                        var areaStr = tempArea.ToString("N2");
                        if (tempArea > 0)
                        {
                            areaStr = tempArea.ToString("N2") + " m²";
                        }
                        dangerSymbol.Text = " Fläche: " + areaStr;
                        Graphic dangerTextGraphic = new Graphic();
                        dangerTextGraphic.Geometry = areaLocation;
                        dangerTextGraphic.Symbol = dangerSymbol;

                        overlay.Graphics.Add(dangerTextGraphic);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the follow-up work after a drag in Edit or Move mode with a non-empty selection.
        /// Measurement labels are refreshed for each moved graphic, and compound graphics are
        /// updated from the offset between the start and end points.
        /// </summary>
        private void MovingFinished(List<Graphic> graphics, MapPoint startLocation, MapPoint endLocation, bool withPropagationClub = true)
        {
            if (_geometryWorkingMode == GeometryWorkingMode.Edit || _geometryWorkingMode == GeometryWorkingMode.Move)
            {
                if (_curSelection.Count > 0)
                {
                    // These dictionaries are created once per call and shared by all graphics in
                    // the loop, so helpers can collect parts that belong to the same compound
                    // object.
                    Dictionary <string, PropagationClub> propagationClubDict = new Dictionary<string, PropagationClub>();
                    Dictionary<string, HazardPlate> hazardPlateDict = new Dictionary<string, HazardPlate>();
                    Dictionary<string, TextInRectangle> textInRectDict = new Dictionary<string, TextInRectangle>();
                    Dictionary<string, CircleInfo> circleInfoDict = new Dictionary<string, CircleInfo>();

                    double distX = endLocation.X - startLocation.X;
                    double distY = endLocation.Y - startLocation.Y;

                    foreach (var graphic in graphics)
                    {
                        var graphicType = graphic.Geometry.GeometryType;
                        // Polygons and plain polylines get their length or area labels recomputed.
                        // Polylines that belong to a propagation club are left out of this step.
                        if (graphicType == GeometryType.Polygon ||
                            (graphicType == GeometryType.Polyline && graphic.Attributes["PropagationClubGuid"] == null))
                        {
                            UpdateLengthOrArea(graphic);
                        }
                        //hit propagation club symbol (arrow, e-polygon, l-polygon)
                        if (graphic.Attributes["PropagationClubGuid"] != null && graphic.Attributes["PropagationClub"] != null && withPropagationClub)
                        {
                            ChangePropagationClubAfterMoving(graphic, propagationClubDict, distX, distY, 0);
                        }
                        else if (graphic.Attributes["HazardPlate"] != null)
                        {
                            ChangeHazardPlateAfterMoving(graphic, hazardPlateDict);
                        }
                        else if (graphic.Attributes["TextInRectangle"] == null && graphic.Attributes["CircleInfo"] != null)
                        {
                            ChangeCircleInfoAfterMoving(graphic, circleInfoDict);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drags the selection with the mouse in Move mode. It needs a non-empty selection and both
        /// mouse-down positions to be recorded.
        /// </summary>
        internal void MovingSelected(MapPoint mouseLocation)
        {
            if (_geometryWorkingMode == GeometryWorkingMode.Move &&
                _curSelection.Count > 0 &&
                _firstMouseDownPos4Move.X != -1 && _firstMouseDownPos4Move.Y != -1 &&
                _firstMouseDownPos4DrawAndEdit.X != -1 && _firstMouseDownPos4DrawAndEdit.Y != -1)
            {
                var firstMapPoint = _pThematicMapViewModel.ConvScreenToLocation(_firstMouseDownPos4DrawAndEdit);

                // The offset is measured from the last recorded position, not from the original
                // press, so each call moves the graphics only by the step since the previous call.
                double distX = mouseLocation.X - firstMapPoint.X;
                double distY = mouseLocation.Y - firstMapPoint.Y;

                List<Graphic> selectedGraphic = _curSelection;
                //hit in grouping box
                if (_hitGroupingBox != null)
                {
                    // When a grouping box was hit and holds graphics, those graphics are moved
                    // instead of the selection. An empty box falls back to the current selection.
                    List<Graphic> graphicListInBox = GetGraphicsInGroupingBox(_hitGroupingBox, true);
                    if (graphicListInBox.Count > 0)
                    {
                        selectedGraphic = graphicListInBox;
                    }
                }

                MovingGraphics(selectedGraphic, distX, distY);
                // Stores the current position as the new reference point. For example, press at
                // x=100, then move to 105 (shift 5), then to 108 (shift 3, not 8). Without this
                // update each step would add the full distance from the press again.
                _firstMouseDownPos4DrawAndEdit = _pThematicMapViewModel.ConvLocationToScreen(mouseLocation);
            }
        }

        /// <summary>
        /// Shows the remark and last-update time of the information symbol under the cursor, and
        /// hides them again when the cursor leaves it. Nothing happens while the tactical-symbol
        /// border is visible or when a working mode other than the enum's default value is active.
        /// </summary>
        internal void MoveInTacSymbol(MapPoint mouseLocation)
        {
            if (_mainViewModel.TacticalSymbolBorderVisibility == Visibility.Visible)
            {
                return;
            }

            if (_geometryWorkingMode == default(GeometryWorkingMode))
            {
                var elementGraphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
                var hitElement = GraphicsUtil.TryHitInfoSymbol(mouseLocation, elementGraphicsOverlay);
                if (hitElement != null)
                {
                    // _isMovingInSymbol makes the texts load only when the cursor enters a symbol
                    // from an empty spot. Further moves inside any symbol change nothing until a
                    // miss resets the flag.
                    if (_isMovingInSymbol)
                    {
                        return;
                    }

                    _isMovingInSymbol = true;

                    // The remark is read from the rectangle graphic linked to the hit symbol,
                    // while the update time is read from the hit graphic itself.
                    SymbolInRectangle symRect = (SymbolInRectangle)hitElement.Attributes["SymbolInRectangle"];
                    string updateTime = GraphicsUtil.GetGraphicAttributeNullSafe(hitElement, "InfoUpdateTime");
                    string remark = GraphicsUtil.GetGraphicAttributeNullSafe(symRect.RectGraphic, "Bemerkung");
                    string strUpdate = string.Format("Letzte Änderung am: {0}", updateTime);

                    _mainViewModel.TacSymbolRemarkText = remark;
                    _mainViewModel.TacSymbolUpdateTimeText = strUpdate;

                        if (_mainViewModel.TacSymbolInfoGridVisibility == Visibility.Collapsed)
                        {
                            _mainViewModel.TacSymbolInfoGridVisibility = Visibility.Visible;
                        }
                }
                else
                {
                    _isMovingInSymbol = false;

                    if (_mainViewModel.TacSymbolInfoGridVisibility == Visibility.Visible)
                    {
                        _mainViewModel.TacSymbolInfoGridVisibility = Visibility.Collapsed;
                    }
                }
            }
        }
        #endregion

        #region private function

        /// <summary>
        /// Gives each of the three edit graphics back its normal state (deselected and visible) and
        /// drops the reference. Null references are skipped, so calling it twice does no harm.
        /// </summary>
        private void ClearAllEditGraphics()
        {
            if (_editGraphic != null)
            {
                _editGraphic.IsSelected = false;
                _editGraphic.IsVisible = true;
                _editGraphic = null;
            }
            if (_editPointGraphic != null)
            {
                _editPointGraphic.IsSelected = false;
                _editPointGraphic.IsVisible = true;
                _editPointGraphic = null;
            }
            if (_editOutlineGraphic != null)
            {
                _editOutlineGraphic.IsSelected = false;
                _editOutlineGraphic.IsVisible = true;
                _editOutlineGraphic = null;
            }
        }

        /// <summary>
        /// Puts into _curSelection the graphic that stands for the hit graphic, and marks that
        /// graphic as selected. For compound shapes this is the linked outline, rectangle or circle
        /// graphic rather than the hit part. Every graphic passed in must carry a GeometryType
        /// attribute.
        /// </summary>
        private bool SetGraphicSelected(Graphic graphic)
        {
            bool bExit = false;

            string sGeometryType = graphic.Attributes["GeometryType"].ToString();
            if (sGeometryType == GeometryTypeEnum.EPolygon.ToString())
            {
                // For an EPolygon, the graphic returned by FindSelectedArcForPropClub is selected,
                // not the polygon itself.
                Graphic textGraphic = FindSelectedArcForPropClub(graphic, false);
                if (!textGraphic.IsSelected)
                {
                    textGraphic.IsSelected = true;
                }
                // _curSelection is a list, so this Contains check is what keeps a graphic from
                // being entered twice.
                if (!_curSelection.Contains(textGraphic))
                {
                    _curSelection.Add(textGraphic);
                }
            }
            else if (sGeometryType == GeometryTypeEnum.DangerousSign.ToString())
            {
                // A hazard plate without its Guid attribute selects nothing and returns false.
                if (graphic.Attributes["HazardPlateGuid"] != null)
                {
                    var hitGroupingOutline = FindBoundingBoxForHazardPlate(graphic);
                    if (!hitGroupingOutline.IsSelected)
                    {
                        hitGroupingOutline.IsSelected = true;
                    }
                    if (!_curSelection.Contains(hitGroupingOutline))
                    {
                        _curSelection.Add(hitGroupingOutline);
                    }
                }
            }
            else if (sGeometryType == GeometryTypeEnum.Text.ToString())
            {
                if (graphic.Attributes["TextInRectangleGuid"] != null)
                {
                    OutlineGraphic hitGroupingOutline;
                    // A text that is not a polygon is resolved to its rectangle. A polygon hit is
                    // already that rectangle and is cast directly.
                    if (graphic.Geometry.GeometryType != GeometryType.Polygon)
                    {
                        hitGroupingOutline = FindRectGraphicForText(graphic);
                    }
                    else //to the rectangle for text held before
                    {
                        hitGroupingOutline = (OutlineGraphic)graphic;
                    }
                    if (!hitGroupingOutline.IsSelected)
                    {
                        hitGroupingOutline.IsSelected = true;
                    }
                    if (!_curSelection.Contains(hitGroupingOutline))
                    {
                        _curSelection.Add(hitGroupingOutline);
                    }
                }
            }
            else if (sGeometryType == GeometryTypeEnum.Circle.ToString())
            {
                if (graphic.Attributes["CircleInfo"] != null)
                {
                    CircleInfo circleInfo = (CircleInfo)graphic.Attributes["CircleInfo"];
                    if (circleInfo != null)
                    {
                        // Selects the circle's own graphic from its CircleInfo, so a hit on any
                        // part of the circle selects the same object.
                        Graphic radiusGraphic = circleInfo.CircleGraphic;
                        if (!radiusGraphic.IsSelected)
                        {
                            radiusGraphic.IsSelected = true;
                        }
                        if (!_curSelection.Contains(radiusGraphic))
                        {
                            _curSelection.Add(radiusGraphic);
                        }
                    }
                }
            }
            else if (sGeometryType == GeometryTypeEnum.SymbolInRectangle.ToString())
            {
                if (graphic.Attributes["SymbolInRectangleGuid"] != null)
                {
                    OutlineGraphic hitGroupingOutline;
                    // Resolved the same way as text in a rectangle: a non-polygon hit is mapped to
                    // its rectangle graphic.
                    if (graphic.Geometry.GeometryType != GeometryType.Polygon)
                    {
                        hitGroupingOutline = FindRectGraphicForSymbol(graphic);
                    }
                    else //to the rectangle for the symbol held before
                    {
                        hitGroupingOutline = (OutlineGraphic)graphic;
                    }
                    if (!hitGroupingOutline.IsSelected)
                    {
                        hitGroupingOutline.IsSelected = true;
                    }
                    if (!_curSelection.Contains(hitGroupingOutline))
                    {
                        _curSelection.Add(hitGroupingOutline);
                    }
                }
            }
            else if (sGeometryType == "DamageAccountText" || sGeometryType == "InfoIcon")
            {
                // These two kinds are never selected. Returning true is the only way this method
                // reports that the hit should not be handled further.
                bExit = true;
            }
            else
            {
                graphic.IsSelected = true;
                if (!_curSelection.Contains(graphic))
                {
                    _curSelection.Add(graphic);
                }
            }

            return bExit;
        }

        /// <summary>
        /// Walks the nested grouping boxes below hitGroupKey, using _groupingBoxHierarchyDict
        /// (group key to child keys). A child that was hit and whose box is already shown as
        /// selected gets its box made transparent again and leaves the selected-box dictionary. Any
        /// other child that has a box and a graphic list gets its graphics selected. The walk then
        /// descends into every child that has children of its own.
        /// </summary>
        private void SetGroupSelectionRecursive(string hitGroupKey, List<string> hitGroupKeyList)
        {
            if (_groupingBoxHierarchyDict.ContainsKey(hitGroupKey))
            {
                List<string> allKeyList = new List<string>();
                // Copies the whole list, so the keys added further down do not change the caller's
                // list.
                allKeyList.AddRange(hitGroupKeyList.GetRange(0, hitGroupKeyList.Count()));

                List<string> childrenGroupKeyList = new List<string>();
                //到下级组Box
                _groupingBoxHierarchyDict.TryGetValue(hitGroupKey, out childrenGroupKeyList);
                if (childrenGroupKeyList != null && childrenGroupKeyList.Count > 0)
                {
                    foreach (var childrenGroupKey in childrenGroupKeyList)
                    {
                        //以前已选中
                        if (hitGroupKeyList.Contains(childrenGroupKey) && _curSelectedGroupingBoxDict.ContainsKey(childrenGroupKey))
                        {
                            // For example, if A contains B and both were hit, CheckSelectedGroups
                            // first shows both boxes. This branch then hides B's box inside A, so
                            // only the outer box stays visible.
                            OutlineGraphic ol = null;
                            if (_curSelectedGroupingBoxDict.TryGetValue(childrenGroupKey, out ol) && ol != null)
                            {
                                ol.IsTransparent = true;
                                _curSelectedGroupingBoxDict.Remove(childrenGroupKey);
                            }
                        }
                        //以前未选中
                        else if (_groupKeyToGroupingBoxGraphicDict.ContainsKey(childrenGroupKey) && _groupIdToGraphicListDict.ContainsKey(childrenGroupKey))
                        {
                            List<Graphic> groupedGraphicList = new List<Graphic>();
                            if (_groupIdToGraphicListDict.TryGetValue(childrenGroupKey, out groupedGraphicList) && groupedGraphicList.Count > 0)
                            {
                                foreach (Graphic g in groupedGraphicList)
                                {
                                    // The Contains check skips graphics that are already selected;
                                    // SetGraphicSelected also removes duplicates for the outline
                                    // it adds.
                                    if ((g != null) && !_curSelection.Contains(g))
                                    {
                                        SetGraphicSelected(g);
                                    }
                                }
                            }
                        }

                        if (_groupingBoxHierarchyDict.ContainsKey(childrenGroupKey))
                        {
                            // The child key is added to the list passed down, so it counts as hit
                            // at the next level.
                            allKeyList.Add(childrenGroupKey);
                            SetGroupSelectionRecursive(childrenGroupKey, allKeyList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects everything belonging to the hit grouping boxes. The first pass selects each
        /// group's graphics and shows its box as selected; the second pass runs the recursive walk
        /// for nested groups. The order matters: the walk checks _curSelectedGroupingBoxDict to
        /// find boxes it should hide again, so the boxes must be recorded first. An empty list does
        /// nothing.
        /// </summary>
        private void CheckSelectedGroups(List<string> hitGroupKeyList)
        {
            if (hitGroupKeyList.Count > 0)
            {
                foreach (string key in hitGroupKeyList)
                {
                    if (_groupIdToGraphicListDict.ContainsKey(key))
                    {
                        List<Graphic> groupedGraphicList = new List<Graphic>();
                        if (_groupIdToGraphicListDict.TryGetValue(key, out groupedGraphicList) && groupedGraphicList.Count > 0)
                        {
                            foreach (Graphic g in groupedGraphicList)
                            {
                                if ((g != null) && !_curSelection.Contains(g))
                                {
                                    SetGraphicSelected(g);
                                }
                            }
                        }
                    }

                    if (_groupKeyToGroupingBoxGraphicDict.ContainsKey(key))
                    {
                        OutlineGraphic ol = null;
                        // The ContainsKey guard keeps Dictionary.Add below from throwing on a key
                        // that is already recorded. A box that is already selected is left as it
                        // is.
                        if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(key, out ol) && ol != null && !(_curSelectedGroupingBoxDict.ContainsKey(key)))
                        {
                            ol.IsTransparent = false;
                            if (!_curSelection.Contains(ol))
                            {
                                _curSelection.Add(ol);
                            }
                            _curSelectedGroupingBoxDict.Add(key, ol);
                        }
                    }
                }

                // A nested group reachable from more than one hit key is walked more than once.
                // The Contains checks on the selection stop its graphics from being added twice.
                foreach (string key in hitGroupKeyList)
                {
                    SetGroupSelectionRecursive(key, hitGroupKeyList);
                }
            }
        }
        #endregion
    }
}
