/*
 * Shows, selects, groups and ungroups graphics on the map's element graphics overlay.
 * SelectShapeAsync asks the map view model for rectangles, hit-tests the overlay and passes each
 * result to ShowAllSelected. ShowAllSelected selects ungrouped graphics one by one, hands group
 * keys to CheckSelectedGroups, then picks a single edit target and sets the matching ribbon
 * borders. GroupGraphics gives ungrouped selected graphics and their companion graphics a fresh
 * GUID key, merges the boxes of selected groups, and draws one outline box around them.
 * UngroupGraphics reverses this for the selected boxes, and both methods share the dictionaries
 * keyed by group key.
 */
using EO.Wpf;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Windows.Input;
using JalreRia.Helpers;
using JalreRia.ViewModels;
using TCAMShared.Data;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region Method

        /// <summary>
        /// This methode shows the select display for all select graphics.
        /// </summary>
        /// <param name="graphics"></param>
        internal void ShowAllSelected(List<Graphic> graphics)
        {
            // Holding Ctrl in Select mode keeps the current selection and edit graphics, so new
            // hits are added to them; in every other case both are cleared before the new hits are
            // shown.
            if (_isCtrlDown && _geometryWorkingMode == GeometryWorkingMode.Select)
            {

            }
            else
            {
                ClearAllEditGraphics();
                UnselectAllGraphics();
            }
            // An empty hit list returns after the clearing above, so clicking empty space without
            // Ctrl just deselects everything.
            if (graphics.Count == 0)
            {
                return;
            }
            // Grouped graphics are not selected one by one; only their distinct keys are
            // collected. For example, three hits in group "A" and one in "B" give ["A", "B"], so
            // each group is handled once.
            List<string> existingGroupKeyList = new List<string>();
            string groupKey = null;
            foreach (var g in graphics)
            {
                // A missing or blank GroupKey marks the graphic as ungrouped, and it is selected
                // directly.
                if (!String.IsNullOrWhiteSpace((string)g.Attributes["GroupKey"]))
                {
                    groupKey = g.Attributes["GroupKey"].ToString();
                    if (groupKey != null && !existingGroupKeyList.Contains(groupKey))
                    {
                        existingGroupKeyList.Add(groupKey);
                    }
                    continue;
                }
                else
                {
                    SetGraphicSelected(g);
                }
            }
            // Groups are handled after the loop, once per distinct key, instead of once per hit
            // member.
            if (existingGroupKeyList.Count > 0)
            {
                CheckSelectedGroups(existingGroupKeyList);
            }
            // When _curSelection holds exactly one graphic after the calls above, it becomes the
            // edit target, and its GeometryType decides which ribbon border is shown.
            if (_curSelection.Count == 1)
            {
                // All borders are hidden first so that only the one matching this graphic's type
                // becomes visible below.
                HideAllBorders();
                string geometryType = GraphicsUtil.GetGraphicAttributeNullSafe(_curSelection.ElementAt(0), "GeometryType");
                _logger.Debug("ShowAllSelected _curSelection.GeometryType=" + geometryType);
                // Non-point graphics are edited through _editGraphic and points through
                // _editPointGraphic; the other field is set to null so only one edit target is
                // active.
                if (geometryType != GeometryTypeEnum.Point.ToString())
                {
                    _editPointGraphic = null;
                    // Plain shapes are edited as they are. Propagation clubs and circles are made
                    // of several graphics, so the selected part is first resolved to the graphic
                    // to edit.
                    if (geometryType != GeometryTypeEnum.PropagationClub.ToString() && geometryType != GeometryTypeEnum.Circle.ToString())
                    {
                        _editGraphic = _curSelection.ElementAt(0);
                        if (!_editGraphic.IsSelected)
                        {
                            _editGraphic.IsSelected = true;
                        }
                    }
                    else if (geometryType == GeometryTypeEnum.PropagationClub.ToString())
                    {
                        Graphic rcg = FindSelectedArcForPropClub(_curSelection.ElementAt(0), true);
                        _editGraphic = rcg;
                        if (!rcg.IsSelected)
                        {
                            _editGraphic.IsSelected = true;
                        }
                    }
                    else if (geometryType == GeometryTypeEnum.Circle.ToString())
                    {
                        Graphic rcg = FindSelectedCircle(_curSelection.ElementAt(0));
                        _editGraphic = rcg;
                        if (!rcg.IsSelected)
                        {
                            _editGraphic.IsSelected = true;
                        }
                    }
                    // In Move mode no measure text and no ribbon border are shown.
                    if (_geometryWorkingMode != GeometryWorkingMode.Move)
                    {
                        // Only shapes that are not text, hazard plates or symbols get measure text
                        // and the point/polygon/line border.
                        if (geometryType != GeometryTypeEnum.Text.ToString() && geometryType != GeometryTypeEnum.HazardPlate.ToString() && geometryType != GeometryTypeEnum.Symbol.ToString())
                        {
                            // "-1" marks a missing measure. If Length is "-1" and Area is "12.5",
                            // the text becomes "Fläche: 12.5"; any other Length wins over the
                            // area.
                            if (_editGraphic.Attributes["Length"] != null || _editGraphic.Attributes["Area"] != null)
                            {
                                // Anzeige der Länge/Fläche in Symbol-Mischen
                                string symbolMeasureLength = _editGraphic.Attributes["Length"].ToString();
                                // When AreaForUnionPart0And3 is set, its value replaces the plain
                                // area in the shown text.
                                string symbolMeasureArea = _editGraphic.Attributes["Area"].ToString();
                                if (symbolMeasureLength != "-1")
                                {
                                    _mainViewModel.MeasureTextBlockText = "Länge: " + symbolMeasureLength;
                                }
                                else if (symbolMeasureArea != "-1")
                                {
                                    _mainViewModel.MeasureTextBlockText = "Fläche: " + symbolMeasureArea;
                                    if (_editGraphic.Attributes["AreaForUnionPart0And3"] != null)
                                    {
                                        // EA-2250
                                        symbolMeasureArea = _editGraphic.Attributes["AreaForUnionPart0And3"].ToString();
                                        _mainViewModel.MeasureTextBlockText = "Fläche: " + symbolMeasureArea;
                                    }
                                }
                                // Anzeige der Hintergrund-Eigenschaften
                                ShowSelectedSymbolStyle(_editGraphic);
                            }
                            // The border is shown for these types even when the graphic has no
                            // length or area attributes.
                            _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Visible;
                        }
                        // Text and hazard plates share the common object border; tactical symbols
                        // get their own border from the main view model.
                        if (geometryType == GeometryTypeEnum.Text.ToString() || geometryType == GeometryTypeEnum.HazardPlate.ToString())
                        {
                            _mainViewModel.CommonObjectBorderVisibility = Visibility.Visible;
                        }
                        else if (geometryType == GeometryTypeEnum.Symbol.ToString())
                        {
                            SymbolInRectangle symbolInRectangle = (SymbolInRectangle)_editGraphic.Attributes["SymbolInRectangle"];
                            if (_geometryWorkingMode != GeometryWorkingMode.Move)
                            {
                                _mainViewModel.ShowTacticalSymbolBorder(_editGraphic);
                            }
                        }
                    }
                }
                else
                {
                    // Points become _editPointGraphic and are marked selected if they are not
                    // already.
                    _editPointGraphic = _curSelection.ElementAt(0);
                    if (!_editPointGraphic.IsSelected)
                    {
                        _editPointGraphic.IsSelected = true;
                    }
                    _editGraphic = null;
                    if (geometryType != null && geometryType == GeometryTypeEnum.Point.ToString() && _geometryWorkingMode != GeometryWorkingMode.Move)
                    {
                        _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Visible;
                    }
                }
            }
            else if (existingGroupKeyList.Count == 1)
            {
                // This branch applies when _curSelection does not hold exactly one graphic and the
                // hits came from exactly one group. That group's selected outline box becomes the
                // edit target instead.
                string existingGroupKey = existingGroupKeyList.ElementAt(0);
                // TryGetValue writes straight into _editOutlineGraphic, so a key that is not in
                // the dictionary leaves that field null.
                if (_curSelectedGroupingBoxDict.TryGetValue(existingGroupKey, out _editOutlineGraphic))
                {
                    if (_editOutlineGraphic != null)
                    {
                        _editOutlineGraphic.IsSelected = true;
                        _editGraphic = null;
                        _editPointGraphic = null;
                    }
                }
            }
            if (_curSelection.Count != 1)
            {
                _logger.Debug("ShowAllSelected _curSelection.Count=" + _curSelection.Count.ToString());
            }
        }

        /// <summary>
        /// Copies the edit graphic's colour, opacity, width and fill style to the drawing ribbon
        /// and to GraphicSymbolVM. The symbol is read from _editGraphic; the call above passes
        /// _editGraphic, so both refer to the same graphic.
        /// </summary>
        private void ShowSelectedSymbolStyle(Graphic graphic)
        {
            if (graphic != null && graphic.IsSelected && graphic.Geometry != null)
            {
                string geometryType = graphic.Attributes["GeometryType"].ToString();
                // Line-like types carry a SimpleLineSymbol. Its width is rounded to an int for
                // LineSize, so a width of 2.6 gives 3.
                if (geometryType == GeometryTypeEnum.Line.ToString() || geometryType == GeometryTypeEnum.Polyline.ToString() || geometryType == GeometryTypeEnum.Freehand.ToString() || geometryType == GeometryTypeEnum.SensorLine.ToString())
                {
                    SimpleLineSymbol sls = _editGraphic.Symbol as SimpleLineSymbol;
                    _mainViewModel.DrawRibbonColorSelect(sls.Color);
                    _mainViewModel.DrawRibbonOpacitySelect(sls.Color);
                    GraphicSymbolVM.FillColor = sls.Color;

                    _mainViewModel.DrawRibbonThicknessSelect(sls.Width);
                    GraphicSymbolVM.LineSize = Convert.ToInt32(sls.Width);
                }
                else if (geometryType != GeometryTypeEnum.HazardPlate.ToString() && geometryType != GeometryTypeEnum.PropagationClub.ToString() && geometryType != GeometryTypeEnum.Symbol.ToString() && geometryType != GeometryTypeEnum.Text.ToString())
                {
                    // Any other area type that is not a composite (hazard plate, propagation club,
                    // symbol, text) carries a SimpleFillSymbol, and its outline width drives the
                    // line size.
                    SimpleFillSymbol sls = _editGraphic.Symbol as SimpleFillSymbol;
                    _mainViewModel.DrawRibbonColorSelect(sls.Color);
                    _mainViewModel.DrawRibbonOpacitySelect(sls.Color);
                    GraphicSymbolVM.FillColor = sls.Color;

                    _mainViewModel.DrawRibbonFillPatternSelect(sls.Style);
                    GraphicSymbolVM.FillStyle = sls.Style;

                    _mainViewModel.DrawRibbonThicknessSelect(sls.Outline.Width);
                    GraphicSymbolVM.LineSize = Convert.ToInt32(sls.Outline.Width);
                }
            }
        }

        /// <summary>
        /// Lets the user select graphics by rectangle.
        /// </summary>
        internal async void SelectShapeAsync()
        {
            // The method is async void, so every exception is handled inside it. Cancelling ends
            // up in the TaskCanceledException catch below without a message.
            try
            {
                // Rectangle selection runs only in Select mode and only while a graphic collection
                // list exists.
                if (_geometryWorkingMode != GeometryWorkingMode.Select)
                {
                    return;
                }
                if (_pThematicMapViewModel.GetGraphicCollectionList() == null)
                {
                    return;
                }
                // Benutzer-Eingabe
                int loopCount = 99;
                // The user can draw up to 99 rectangles in a row without restarting the command.
                // Each round awaits one rectangle, and a round that returns no rectangle still
                // counts.
                while (loopCount > 0)
                {
                    IEnumerable<Graphic> graphics = null;
                    Envelope shapeRec = await _pThematicMapViewModel.EditorRequestShapeAsyncAsEnvelope();
                    if (shapeRec != null)
                    {
                        // The map corners (XMin, YMax) and (XMax, YMin) become the top-left and
                        // bottom-right screen points, because screen y grows downward while map y
                        // grows upward.
                        Rect r = new Rect(_pThematicMapViewModel.ConvLocationToScreen(new MapPoint(shapeRec.XMin, shapeRec.YMax, _pThematicMapViewModel.GetSpatialReference())), _pThematicMapViewModel.ConvLocationToScreen(new MapPoint(shapeRec.XMax, shapeRec.YMin, _pThematicMapViewModel.GetSpatialReference())));

                        // Daten der aktuellen Auswahl verwerfen
                        StopEditingBeforeChangingMode();
                        // The old selection is dropped only when a rectangle was actually drawn,
                        // so the hit-test result replaces it.
                        UnselectAllElements();

                        // The hit test searches only the element overlay and returns at most
                        // MAX_SELECTABLE_GRAPHICS graphics.
                        graphics = await _pThematicMapViewModel.GraphicsOverlayHitTestAsync(_pThematicMapViewModel.GetElementGraphicsOverlay(), r, MAX_SELECTABLE_GRAPHICS);
                    }
                    // Auswertung der Eingaben
                    if (graphics != null)
                    {
                        // Daten anzeigen
                        if (graphics.ToList().Count > 0)
                        {
                            ShowAllSelected(graphics.ToList());
                        }
                        // Status der Steuerelemente setzen
                        CheckButtonState();
                    }
                    // Resetting graphics means a later round without a rectangle does not show the
                    // previous hits again.
                    loopCount--;
                    graphics = null;
                }
                // The editor is cancelled only after all 99 rounds have run.
                CancelEditor();
            }
            catch (TaskCanceledException)
            {
                //      Diese Exception-Behandlung ist absichtlich und wird nicht protokolliert...
                //      This exception-handling is intentional and is not being logged ...
            }
            catch (Exception ex)
            {
                // On any other failure the editor is cancelled first so no rectangle request stays
                // open, and then the error is shown.
                CancelEditor();
                ErrorMessage.Instance.Show("Bei der Auswahl der Geometrien ist ein Fehler aufgetreten.", "SelectShapeByRectangle", ex);
            }
        }

        /// <summary>
        /// Sets the status for all controls
        /// </summary>
        internal void StopEditingBeforeChangingMode()
        {
            // The measure and the editor are stopped before the button state is refreshed, so the
            // buttons reflect the stopped editor.
            ClearMeasure();
            StopEditor();
            CheckButtonState();
        }

        private void ClearCurrentSelectedGroupingBoxes()
        {
            // Selected boxes are made transparent, not removed, so they stay in the overlay and in
            // _groupKeyToGroupingBoxGraphicDict. There they can be shown again as nested groups.
            if (_curSelectedGroupingBoxDict.Count > 0)
            {
                foreach (var gb in _curSelectedGroupingBoxDict.Values)
                {
                    gb.IsTransparent = true;
                }
                _curSelectedGroupingBoxDict.Clear();
            }
        }

        private void DrawOutlineGroupBox(MapPoint minPoint, MapPoint maxPoint, string groupKey)
        {
            // Any previously highlighted boxes are hidden first, so the new box is the only
            // visible selected box. Null corners return after that step without drawing anything.
            ClearCurrentSelectedGroupingBoxes();
            if (minPoint == null || maxPoint == null)
            {
                return;
            }
            OutlineGraphic outlineGraphic = new OutlineGraphic(this);
            outlineGraphic.IsTransparent = false;
            // leftTop holds (minX, maxY) and rightBottom holds (maxX, minY); min (10, 20) and max
            // (30, 50) give (10, 50) and (30, 20).
            MapPoint leftTop = new MapPoint(minPoint.X, maxPoint.Y, _pThematicMapViewModel.GetSpatialReference());
            MapPoint rightBottom = new MapPoint(maxPoint.X, minPoint.Y, _pThematicMapViewModel.GetSpatialReference());
            // CreateGeometry takes the box from its top-left and bottom-right corners. For
            // example, min (10, 20) and max (30, 50) give corners (10, 50) and (30, 20).
            outlineGraphic.Geometry = outlineGraphic.CreateGeometry(leftTop, rightBottom); // color = blue 100%
            var ecg = _pThematicMapViewModel.GetElementGraphicsOverlay();
            // The GraphicsOverlayId attribute records which overlay owns the box.
            outlineGraphic.Attributes.Add("GraphicsOverlayId", ecg.ID);
            if (groupKey != null)
            {
                outlineGraphic.Attributes.Add("GroupKey", groupKey);
            }
            // The box is added both to the overlay and to the graphic collection list.
            // UngroupGraphics removes it from both.
            ecg.Graphics.Add(outlineGraphic);
            if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
            {
                _pThematicMapViewModel.GetGraphicCollectionList().Add(outlineGraphic);
            }
            // Dictionary.Add throws on a null or duplicate key. GroupGraphics passes a freshly
            // generated GUID string, which is non-null and new.
            _groupKeyToGroupingBoxGraphicDict.Add(groupKey, outlineGraphic);
            _curSelectedGroupingBoxDict.Add(groupKey, outlineGraphic);
        }

        internal void GroupGraphics()
        {
            // Grouping needs at least two selected graphics; otherwise nothing happens.
            if (_curSelection.Count > 1)
            {
                // -1 means "not set yet": the first box sets each bound and later ones widen it.
                // Boxes (0,0)-(10,5) and (4,-2)-(20,3) give min (0,-2) and max (20,5).
                double minX = -1;
                double minY = -1;
                double maxX = -1;
                double maxY = -1;
                List<Graphic> graphicList = new List<Graphic>();
                List<string> existingGroupKeyList = new List<string>();
                Guid myUuid = Guid.NewGuid();
                string newGroupKey = myUuid.ToString();
                // A graphic that already has a group contributes its group's box once. An
                // ungrouped graphic joins the new group together with its companion graphics.
                foreach (var g in _curSelection)
                {
                    if (g.Attributes["GroupKey"] != null)
                    {
                        string groupKey = g.Attributes["GroupKey"].ToString();
                        // A group is nested into the new group only if its box is currently
                        // selected and the group is not counted yet.
                        if (groupKey != null && !existingGroupKeyList.Contains(groupKey) && _curSelectedGroupingBoxDict.ContainsKey(groupKey))
                        {
                            existingGroupKeyList.Add(groupKey);
                            MapPoint[] outlinePoints = GetOutlineMinMaxPoints(groupKey);
                            if (outlinePoints != null)
                            {
                                if (minX == -1)
                                {
                                    minX = outlinePoints[0].X;
                                }
                                else if (outlinePoints[0].X < minX)
                                {
                                    minX = outlinePoints[0].X;
                                }
                                if (minY == -1)
                                {
                                    minY = outlinePoints[0].Y;
                                }
                                else if (outlinePoints[0].Y < minY)
                                {
                                    minY = outlinePoints[0].Y;
                                }
                                if (maxX == -1)
                                {
                                    maxX = outlinePoints[1].X;
                                }
                                else if (outlinePoints[1].X > maxX)
                                {
                                    maxX = outlinePoints[1].X;
                                }
                                if (maxY == -1)
                                {
                                    maxY = outlinePoints[1].Y;
                                }
                                else if (outlinePoints[1].Y > maxY)
                                {
                                    maxY = outlinePoints[1].Y;
                                }
                            }
                        }
                        // Already grouped graphics skip the new-key branch, so they keep their own
                        // group key.
                        continue;
                    } else
                    {
                        // The new key goes on the graphic itself, and the graphic is recorded as a
                        // direct member of the new group.
                        g.Attributes.Add("GroupKey", newGroupKey);
                        graphicList.Add(g);
                        // find additional graphics
                        if (g.Attributes["PropagationClubGuid"] != null)
                        {
                            // Parts of the same composite object are pulled into the group so that
                            // they stay together. Only the first matching kind in this else-if
                            // chain is checked. The Contains test keeps each companion from being
                            // listed or keyed twice.
                            string propagationClubGuid = g.Attributes["PropagationClubGuid"].ToString();
                            List<Graphic> propagationClubList = FindAllPropClubMembers(g, propagationClubGuid);
                            if (propagationClubList.Count > 0)
                            {
                                foreach (var mg in propagationClubList)
                                {
                                    if (!graphicList.Contains(mg))
                                    {
                                        graphicList.Add(mg);
                                        mg.Attributes.Add("GroupKey", newGroupKey);
                                    }
                                }
                            }
                        }
                        else if (g.Attributes["HazardPlate"] != null)
                        {
                            List<Graphic> hazardPlateGuidList = FindAllHazardPlateMembers(g);
                            if (hazardPlateGuidList.Count > 0)
                            {
                                foreach (var mg in hazardPlateGuidList)
                                {
                                    if (!graphicList.Contains(mg))
                                    {
                                        graphicList.Add(mg);
                                        mg.Attributes.Add("GroupKey", newGroupKey);
                                    }
                                }
                            }
                        }
                        else if (g.Attributes["TextInRectangle"] != null)
                        {
                            List<Graphic> textInRectangleList = FindAllTextInRectangleMembers(g);
                            if (textInRectangleList.Count > 0)
                            {
                                foreach (var mg in textInRectangleList)
                                {
                                    if (!graphicList.Contains(mg))
                                    {
                                        graphicList.Add(mg);
                                        mg.Attributes.Add("GroupKey", newGroupKey);
                                    }
                                }
                            }
                        }
                        else if (g.Attributes["CircleInfo"] != null)
                        {
                            List<Graphic> circleInfoTextList = FindAllCircleInfoMembers(g);
                            if (circleInfoTextList.Count > 0)
                            {
                                foreach (var mg in circleInfoTextList)
                                {
                                    if (!graphicList.Contains(mg))
                                    {
                                        graphicList.Add(mg);
                                        mg.Attributes.Add("GroupKey", newGroupKey);
                                    }
                                }
                            }
                        }
                        else if (g.Attributes["SymbolInRectangle"] != null)
                        {
                            List<Graphic> symbolInRectangleList = FindAllSymbolInRectangleMembers(g);
                            if (symbolInRectangleList.Count > 0)
                            {
                                foreach (var mg in symbolInRectangleList)
                                {
                                    if (!graphicList.Contains(mg))
                                    {
                                        graphicList.Add(mg);
                                        mg.Attributes.Add("GroupKey", newGroupKey);
                                    }
                                }
                            }
                        }
                        // Only the extent of g itself widens the box here; the companion graphics
                        // added above do not change the bounds in this step.
                        MapPoint[] outlinePoints = GetOutlineMinMaxPoints(g);
                        if (outlinePoints != null)
                        {
                            if (minX == -1)
                            {
                                minX = outlinePoints[0].X;
                            }
                            else if (outlinePoints[0].X < minX)
                            {
                                minX = outlinePoints[0].X;
                            }
                            if (minY == -1)
                            {
                                minY = outlinePoints[0].Y;
                            }
                            else if (outlinePoints[0].Y < minY)
                            {
                                minY = outlinePoints[0].Y;
                            }
                            if (maxX == -1)
                            {
                                maxX = outlinePoints[1].X;
                            }
                            else if (outlinePoints[1].X > maxX)
                            {
                                maxX = outlinePoints[1].X;
                            }
                            if (maxY == -1)
                            {
                                maxY = outlinePoints[1].Y;
                            }
                            else if (outlinePoints[1].Y > maxY)
                            {
                                maxY = outlinePoints[1].Y;
                            }
                        }
                    }
                }
                // A group is created when there are new members or at least two selected existing
                // groups. A single existing group on its own changes nothing.
                if (graphicList.Count > 0 || existingGroupKeyList.Count > 1)
                {
                    _logger.Debug("GroupGraphics.graphicList.Count: " + graphicList.Count.ToString() + ", existingGroupKeyList.Count: " + existingGroupKeyList.Count.ToString());
                    if (graphicList.Count > 0)
                    {
                        // Only directly keyed graphics are stored as members. Nested groups are
                        // kept separately in _groupingBoxHierarchyDict.
                        _groupIdToGraphicListDict.Add(newGroupKey, graphicList);
                    }
                    // A hierarchy entry is stored when the new group contains existing groups:
                    // either two or more of them, or one together with new graphics.
                    if (existingGroupKeyList.Count > 1 || (graphicList.Count > 0 && existingGroupKeyList.Count == 1))
                    {
                        _groupingBoxHierarchyDict.Add(newGroupKey, existingGroupKeyList);
                    }
                    // The box spans the merged bounds of all new members and of the nested group
                    // boxes.
                    DrawOutlineGroupBox(new MapPoint(minX, minY, _pThematicMapViewModel.GetSpatialReference()), new MapPoint(maxX, maxY, _pThematicMapViewModel.GetSpatialReference()), newGroupKey);
                    // After grouping, the new group is the selection, so only Ungroup is offered.
                    _mainViewModel.GroupButtonIsEnabled = false;
                    _mainViewModel.UngroupButtonIsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Looks up a group's stored outline box and returns its extent corners as computed by
        /// GetMinMaxPoints. GroupGraphics reads index 0 as the minimum and index 1 as the maximum.
        /// Returns null when the key is unknown or the box has no geometry.
        /// </summary>
        private MapPoint[] GetOutlineMinMaxPoints(string groupKey)
        {
            if (_groupKeyToGroupingBoxGraphicDict.ContainsKey(groupKey))
            {
                OutlineGraphic outlineGraphic = null;
                if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(groupKey, out outlineGraphic))
                {
                    if (outlineGraphic != null && outlineGraphic.Geometry != null)
                    {
                        Envelope extent = outlineGraphic.Geometry.Extent;
                        return GetMinMaxPoints(extent);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects a group's direct members through AddSelectedGraphicToList and skips null
        /// entries. Graphics inside nested groups are not included. An unknown key gives an empty
        /// list.
        /// </summary>
        internal List<Graphic> GetGroupMemberForGraphicInfo(string groupKey)
        {
            List<Graphic> foundGraphicList = new List<Graphic>();
            List<Graphic> graphicList = new List<Graphic>();
            if (_groupIdToGraphicListDict.ContainsKey(groupKey))
            {
                if (_groupIdToGraphicListDict.TryGetValue(groupKey, out graphicList) && graphicList.Count > 0)
                {
                    for (int i = 0; i < graphicList.Count; i++)
                    {
                        Graphic g = graphicList.ElementAt(i);
                        if (g != null)
                        {
                            AddSelectedGraphicToList(foundGraphicList, g);
                        }
                    }
                }
            }
            return foundGraphicList;
        }

        /// <summary>
        /// Dissolves every currently selected group box by one level. The direct members lose their
        /// key, the box is removed everywhere, and the nested child boxes become visible again and
        /// form the new selection.
        /// </summary>
        internal void UngroupGraphics()
        {
            Dictionary<string, Graphic> referencedGroupKeyDict = new Dictionary<string, Graphic>();
            if (_curSelectedGroupingBoxDict.Count > 0)
            {
                foreach (var gb in _curSelectedGroupingBoxDict.Values)
                {
                    if (gb.Attributes["GroupKey"] != null)
                    {
                        string groupKey = gb.Attributes["GroupKey"].ToString();
                        if (_groupIdToGraphicListDict.ContainsKey(groupKey))
                        {
                            List<Graphic> graphicList = new List<Graphic>();
                            if (_groupIdToGraphicListDict.TryGetValue(groupKey, out graphicList) && graphicList.Count > 0)
                            {
                                for (int i = 0; i < graphicList.Count; i++)
                                {
                                    var g = graphicList.ElementAt(i);
                                    if (g != null)
                                    {
                                        // Removing the key makes the graphic selectable on its own
                                        // again in ShowAllSelected.
                                        g.Attributes.Remove("GroupKey");
                                    }
                                }
                                _groupIdToGraphicListDict.Remove(groupKey);
                            }
                        }
                        if (_groupingBoxHierarchyDict.ContainsKey(groupKey))
                        {
                            List<string> groupKeyList = new List<string>();
                            if (_groupingBoxHierarchyDict.TryGetValue(groupKey, out groupKeyList) && groupKeyList.Count > 0)
                            {
                                for (int i = 0; i < groupKeyList.Count; i++)
                                {
                                    string gk = groupKeyList.ElementAt(i);
                                    if (gk != null && _groupKeyToGroupingBoxGraphicDict.ContainsKey(gk))
                                    {
                                        OutlineGraphic referenceOutlineGB = null;
                                        if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(gk, out referenceOutlineGB))
                                        {
                                            if (referenceOutlineGB != null && !referencedGroupKeyDict.ContainsKey(gk))
                                            {
                                                // The child box was hidden when the parent group was
                                                // drawn, so it is shown again.
                                                // referencedGroupKeyDict keeps each child only once.
                                                referenceOutlineGB.IsTransparent = false;
                                                referencedGroupKeyDict.Add(gk, referenceOutlineGB);
                                            }
                                        }
                                    }
                                }
                            }
                            _groupingBoxHierarchyDict.Remove(groupKey);
                        }
                        if (_groupKeyToGroupingBoxGraphicDict.ContainsKey(groupKey))
                        {
                            OutlineGraphic outlineGB = null;
                            if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(groupKey, out outlineGB))
                            {
                                // The box leaves the key dictionary, the overlay and the graphic
                                // collection list, mirroring the places DrawOutlineGroupBox added
                                // it.
                                _groupKeyToGroupingBoxGraphicDict.Remove(groupKey);
                                if (outlineGB != null)
                                {
                                    _pThematicMapViewModel.GetElementGraphicsOverlay().Graphics.Remove(outlineGB);

                                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                                    {
                                        _pThematicMapViewModel.GetGraphicCollectionList().Remove(outlineGB);
                                    }
                                }
                            }
                        }
                    } 
                }
                // The dictionary is cleared only after the loop, because changing it while
                // enumerating its Values would throw.
                _curSelectedGroupingBoxDict.Clear();
                // The dissolved box can no longer be the edit target, so it is deselected and the
                // reference is dropped.
                if (_editOutlineGraphic != null)
                {
                    _editOutlineGraphic.IsSelected = false;
                    _editOutlineGraphic.IsVisible = true;
                    _editOutlineGraphic = null;
                }
                // The unhidden child boxes become the selected boxes, so pressing Ungroup again
                // dissolves the next level.
                if (referencedGroupKeyDict.Count > 0)
                {
                    foreach (var kvp in referencedGroupKeyDict)
                    {
                        if (!_curSelectedGroupingBoxDict.ContainsKey(kvp.Key))
                        {
                            _curSelectedGroupingBoxDict.Add(kvp.Key, (OutlineGraphic)kvp.Value);
                        }
                    }
                }
                // The children form a new selection that can be regrouped, so Group is enabled and
                // Ungroup is disabled.
                _mainViewModel.GroupButtonIsEnabled = true;
                _mainViewModel.UngroupButtonIsEnabled = false;
            }
        }

        /// <summary>
        /// The editor is cancelled only when it reports that it can be cancelled, so calling this
        /// with no active request does nothing.
        /// </summary>
        public void CancelEditor()
        {
            if (_pThematicMapViewModel.EditorCancelCanExecute())
            {
                _pThematicMapViewModel.EditorCancelExecute();
            }

        }

        #endregion

        #region user command

        /// <summary>
        /// The delete command delegates entirely to DeleteGraphic.
        /// </summary>
        internal void DeleteShape()
        {
            DeleteGraphic();
        }

        #endregion
    }
}
