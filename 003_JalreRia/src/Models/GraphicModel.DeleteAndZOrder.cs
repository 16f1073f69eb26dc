/*
 * Deletes the selected drawing graphics, changes their stacking order, opens property editors and
 * builds grouping-box outline graphics for a thematic map. DeleteGraphic walks the shared
 * _curSelection and collects each distinct GroupKey. Composite drawings, recognised by marker
 * attributes, go to their own delete routines. Plain graphics are removed from their overlay and
 * from the project list. Grouping boxes for the collected keys, and their child boxes, are then
 * dropped from the overlay and from the group dictionaries that TryAddGraphicToGroupBoxList fills.
 * BringToFront and SendToBack move the shared counters _lastMaxZIndex and _lastMinZIndex and give
 * the new value to every member of a composite, so its parts stay stacked together.
 */
using JalreRia.Helpers;
using JalreRia.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using JalreRia;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Removes every graphic in the current selection, then resets the selection and edit
        /// graphics and removes the grouping boxes whose keys appeared in it. Border hiding,
        /// cancelling an active editor, the button refresh and the change flag run even when the
        /// selection is empty.
        /// </summary>
        internal void DeleteGraphic()
        {
            if (_curSelection.Count > 0)
            {
                _logger.Debug("DeleteGraphic.Count: " + _curSelection.Count.ToString());

                // Distinct group keys of the deleted graphics, so each grouping box is removed
                // only once. For example, three selected graphics with keys "A", "A" and "B" give
                // ["A", "B"].
                List<string> groupKeys = new List<string>();
                string groupKey = null;


                foreach (Graphic graphic in _curSelection)
                {
                    if (graphic.Attributes["GroupKey"] != null)
                    {
                        groupKey = graphic.Attributes["GroupKey"].ToString();
                        if (groupKey != null && !groupKeys.Contains(groupKey))
                        {
                            groupKeys.Add(groupKey);
                        }
                    }

                    // Each graphic is deselected, whichever branch below then deletes it.
                    graphic.IsSelected = false;

                    // falls es sich um einen Kreis handelt
                    if (graphic.Attributes["PropagationClub"] != null)
                    {
                        // Composite types are told apart by marker attributes, checked in this
                        // fixed order. Only the first marker present picks the delete routine, so
                        // a graphic with several markers is handled once.
                        DeletePropagationClubGraphic(graphic);
                    }
                    // falls es sich um einen Text in Rechteck handelt
                    else if (graphic.Attributes["TextInRectangle"] != null)
                    {
                        DeleteTextInRectangle(graphic);
                    }
                    else if (graphic.Attributes["SymbolInRectangle"] != null)
                    {
                        DeleteSymbolInRectangle(graphic);
                    }
                    else if (graphic.Attributes["CircleInfo"] != null)
                    {
                        DeleteCircleInfoGraphics(graphic);
                    }
                    else if (graphic.Attributes["HazardPlate"] != null)
                    {
                        DeleteHazardPlate(graphic);
                    }
                    else
                    {
                        // A plain graphic records the id of the overlay that holds it. If the id
                        // is blank or no overlay matches, the graphic is still taken out of the
                        // project list below.
                        string graphicsOverlayId = GraphicsUtil.GetGraphicAttributeNullSafe(graphic, "GraphicsOverlayId");
                        if (!string.IsNullOrWhiteSpace(graphicsOverlayId))
                        {
                            // aus Overlay entfernen
                            var curOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
                            // aus Overlay entfernen
                            if (curOverlay != null)
                                curOverlay.Graphics.Remove(graphic);
                        }

                        // The project list is fetched anew for the check and for the removal.
                        // Removal is skipped when there is no list.
                        if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                        {
                            // aus Projekt-Liste entfernen
                            _pThematicMapViewModel.GetGraphicCollectionList().Remove(graphic);
                        }

                    } // ende else

                } // ende foreach

                // The selection is cleared only after the loop, because the foreach above iterates
                // _curSelection and changing it inside the loop would throw
                // InvalidOperationException.
                _curSelection.Clear();
                _curSelectedGroupingBoxDict.Clear();
                ClearAllEditGraphics();
                // Löschen der evtl. aufgenommenen Gruppierungsrahmen

                if(groupKeys.Count > 0)
                {
                    // All grouping boxes are removed from the element overlay, fetched once here.
                    // The overlay id stored on each box is not used for this.
                    var graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();

                    foreach(var item in groupKeys)
                    {
                        // For each collected key, the box graphic leaves the overlay and the
                        // project list. Both dictionary entries are then dropped, even when no box
                        // graphic was registered, since Remove on a missing key does nothing.
                        if (_groupKeyToGroupingBoxGraphicDict.ContainsKey(item))
                        {
                            var outlineGraphic = default(OutlineGraphic);

                            if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(item, out outlineGraphic) && outlineGraphic != null)
                            {
                                if (graphicsOverlay != null)
                                {
                                    graphicsOverlay.Graphics.Remove(outlineGraphic);
                                }

                                if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                                {
                                    _pThematicMapViewModel.GetGraphicCollectionList().Remove(outlineGraphic);
                                }

                            }

                        }

                        _groupKeyToGroupingBoxGraphicDict.Remove(item);
                        _groupIdToGraphicListDict.Remove(item);

                    }

                    // Second pass over the hierarchy: a key can map to a list of child group keys,
                    // and the child boxes are removed too. Example: keys ["A"] with A→["B","C"]
                    // and a box only for B removes B's box and B's dictionary entries. C is still
                    // dropped from both dictionaries. Then A's hierarchy entry goes, while B's own
                    // hierarchy entry is left as is.
                    foreach (var item in groupKeys)
                    {
                        if (_groupingBoxHierarchyDict.ContainsKey(item))
                        {
                            var groupKeyList = default(List<string>);

                            if (_groupingBoxHierarchyDict.TryGetValue(item, out groupKeyList) && groupKeyList.Count() > 0)
                            {
                                foreach (var item2 in groupKeyList)
                                {
                                    // Child keys that are also in groupKeys were already handled
                                    // by the first pass and are skipped here.
                                    if (!groupKeys.Contains(item2) && _groupKeyToGroupingBoxGraphicDict.ContainsKey(item2))
                                    {
                                        var outlineGraphic = default(OutlineGraphic);

                                        if (_groupKeyToGroupingBoxGraphicDict.TryGetValue(item2, out outlineGraphic) && outlineGraphic != null)
                                        {
                                            if (graphicsOverlay != null)
                                            {
                                                graphicsOverlay.Graphics.Remove(outlineGraphic);
                                            }

                                            if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                                            {
                                                _pThematicMapViewModel.GetGraphicCollectionList().Remove(outlineGraphic);
                                            }

                                        }


                                        _groupKeyToGroupingBoxGraphicDict.Remove(item2);
                                        _groupIdToGraphicListDict.Remove(item2);
                                    }

                                }

                            }

                            // The parent's hierarchy entry is removed even when its child list was
                            // empty.
                            _groupingBoxHierarchyDict.Remove(item);
                        }

                    }

                }

            }  // ende if

            // The tail runs after any deletion or none. An editor left open in a geometry working
            // mode is cancelled, so it does not keep working on removed graphics.
            HideAllBorders();

            if (_geometryWorkingMode != GeometryWorkingMode.None)
                CancelEditor();

            CheckButtonState();


            IsChangeForViewerAvailable = true;
        }

        /// <summary>
        /// Raises the selected edit graphic, or its whole composite group, above everything raised
        /// before. This works only when the graphic is selected and no geometry working mode is
        /// active. The counter is incremented first: with _lastMaxZIndex at 5, every member gets 6,
        /// and the next call gives 7.
        /// </summary>
        public void BringToFront(object sender, RoutedEventArgs e)
        {
            if (_editGraphic != null && _editGraphic.IsSelected && _geometryWorkingMode == GeometryWorkingMode.None)
            {
                _lastMaxZIndex++;
                // falls mehrere Zeichnungselemente zu einem HazardPlate gehören, so muss diese Gruppe detektiert werden
                if (_editGraphic != null && _editGraphic.Attributes["HazardPlate"] != null)
                {
                    // Hazard plates consist of several graphics. Setting the index only on the
                    // clicked one would split the plate between layers, so all found members get
                    // the same value.
                    List<Graphic> hazardPlateMembers = FindAllHazardPlateMembers(_editGraphic);

                    if (hazardPlateMembers.Count > 0)
                    {
                        foreach (var item in hazardPlateMembers)
                        {
                            item.ZIndex = _lastMaxZIndex;
                        }
                    }
                }
                // falls mehrere Zeichnungselemente zu einem TextInRectangle gehören, so muss diese Gruppe detektiert werden
                else if (_editGraphic != null && _editGraphic.Attributes["TextInRectangle"] != null)
                {
                    List<Graphic> textInRectangleMembers = FindAllTextInRectangleMembers(_editGraphic);

                    if (textInRectangleMembers.Count > 0)
                    {
                        foreach (var item in textInRectangleMembers)
                        {
                            item.ZIndex = _lastMaxZIndex;
                        }
                    }

                }
                // falls mehrere Zeichnungselemente zu einem CircleInfo gehören, so muss diese Gruppe detektiert werden
                else if (_editGraphic != null && _editGraphic.Attributes["CircleInfo"] != null)
                {
                    List<Graphic> circleInfoMembers = FindAllCircleInfoMembers(_editGraphic);

                    if (circleInfoMembers.Count > 0)
                    {
                        foreach (var item in circleInfoMembers)
                        {
                            item.ZIndex = _lastMaxZIndex;
                        }
                    }


                }
                // falls mehrere Zeichnungselemente zu einem SymbolInRectangle gehören, so muss diese Gruppe detektiert werden
                else if (_editGraphic != null && _editGraphic.Attributes["SymbolInRectangle"] != null)
                {
                    List<Graphic> symbolInRectangleMembers = FindAllSymbolInRectangleMembers(_editGraphic);

                    if (symbolInRectangleMembers.Count > 0)
                    {
                        foreach (var item in symbolInRectangleMembers)
                        {
                            item.ZIndex = _lastMaxZIndex;
                        }
                    }

                }
                else if (_editGraphic != null && _editGraphic.Attributes["PropagationClubGuid"] != null)
                {
                    // Propagation-club members are found through the PropagationClubGuid
                    // attribute, which is passed as a string to the member search. This differs
                    // from the PropagationClub marker that DeleteGraphic checks.
                    var propGuid = _editGraphic.Attributes["PropagationClubGuid"].ToString();

                    List<Graphic> propClubMembers = FindAllPropClubMembers(_editGraphic , propGuid);

                    if (propClubMembers.Count() > 0)
                    {
                        foreach (var item in propClubMembers)
                        {
                            item.ZIndex = _lastMaxZIndex;
                        }
                    }
                }
                else
                {
                    // A graphic without any composite marker is moved alone.
                    _editGraphic.ZIndex = _lastMaxZIndex;
                }

                // After a raise, the graphic is on top, so only "send to back" stays enabled.
                // SendToBack sets these two flags the other way round.
                _mainViewModel.BringToFrontButtonIsEnabled = false;
                _mainViewModel.SendToBackButtonIsEnabled = true;

                IsChangeForViewerAvailable = true;
            }
        }


        // signals the end of edit operation 
        internal void FinishEditingPointGraphic()
        {
            // Ends point editing: the point graphic is deselected and forgotten. The whole
            // _curSelection is cleared, not just this point.
            if (_editPointGraphic != null)
            {
                if (_editPointGraphic.IsSelected)
                {
                    _editPointGraphic.IsSelected = false;
                }

                _editPointGraphic = null;
                _curSelection.Clear();
            }
        }


        /// <summary>
        /// Opens the property editor that fits the current edit target. The cover-sheet border is
        /// hidden first. A point graphic in edit takes precedence and opens no editor. Hazard
        /// plates and text rectangles open their own editors and then deselect all graphics. For
        /// other types, only the border is hidden.
        /// </summary>
        public void ShowProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                // falls der Rahmen für Deckblatt sichbar ist muss dieser ausgeblendet werden
                if (_mainViewModel.CommonObjectBorderVisibility == System.Windows.Visibility.Visible)
                {
                    _mainViewModel.CommonObjectBorderVisibility = System.Windows.Visibility.Collapsed;
                }

                if (_editPointGraphic != null && _editPointGraphic.Geometry != null)
                {
                    string geomtryType = _editPointGraphic.Attributes["GeometryType"].ToString();
                }
                else if (_editGraphic != null && _editGraphic.Attributes["HazardPlate"] != null)
                {
                    EditHazardPlate(_editGraphic);
                    UnselectAllGraphics();
                }
                else if (_editGraphic != null && _editGraphic.Attributes["TextInRectangle"] != null)
                {
                    EditTextInRectangle(_editGraphic);
                    UnselectAllGraphics();
                }

            }
            catch (Exception ex)
            {
                // Any exception from the editors, or from reading the attributes, is shown in the
                // application's error dialog instead of reaching the event's caller.
                ErrorMessage.Instance.Show("Die Texteigenschaften konnten nicht bearbeitet werden.", "ShowTextProperties", ex, null);
            }
        }



        /// <summary>
        /// Mirror of BringToFront: the counter moves down first, so with _lastMinZIndex at -2 every
        /// member gets -3. Each call places the target below everything sent back earlier.
        /// </summary>
        public void SendToBack(object sender, RoutedEventArgs e)
        {
            if (_editGraphic != null && _editGraphic.IsSelected && _geometryWorkingMode == GeometryWorkingMode.None)
            {
                _lastMinZIndex--;
                // falls mehrere Zeichnungselemente zu einem HazardPlate gehören, so muss diese Gruppe detektiert werden
                if (_editGraphic != null && _editGraphic.Attributes["HazardPlate"] != null)
                {
                    List<Graphic> hazardPlateMembers = FindAllHazardPlateMembers(_editGraphic);

                    if (hazardPlateMembers.Count > 0)
                    {
                        foreach (var item in hazardPlateMembers)
                        {
                            item.ZIndex = _lastMinZIndex;
                        }
                    }
                }
                // falls mehrere Zeichnungselemente zu einem TextInRectangle gehören, so muss diese Gruppe detektiert werden
                else if (_editGraphic != null && _editGraphic.Attributes["TextInRectangle"] != null)
                {
                    List<Graphic> textInRectangleMembers = FindAllTextInRectangleMembers(_editGraphic);

                    if (textInRectangleMembers.Count > 0)
                    {
                        foreach (var item in textInRectangleMembers)
                        {
                            item.ZIndex = _lastMinZIndex;
                        }
                    }
                }
                // falls mehrere Zeichnungselemente zu einem CircleInfo gehören, so muss diese Gruppe detektiert werden
                else if (_editGraphic != null && _editGraphic.Attributes["CircleInfo"] != null)
                {
                    List<Graphic> circleInfoMembers = FindAllCircleInfoMembers(_editGraphic);

                    if (circleInfoMembers.Count > 0)
                    {
                        foreach (var item in circleInfoMembers)
                        {
                            item.ZIndex = _lastMinZIndex;
                        }
                    }


                }
                // falls mehrere Zeichnungselemente zu einem SymbolInRectangle gehören, so muss diese Gruppe detektiert werden
                else if (_editGraphic != null && _editGraphic.Attributes["SymbolInRectangle"] != null)
                {
                    List<Graphic> symbolInRectangleMembers = FindAllSymbolInRectangleMembers(_editGraphic);

                    if (symbolInRectangleMembers.Count > 0)
                    {
                        foreach (var item in symbolInRectangleMembers)
                        {
                            item.ZIndex = _lastMinZIndex;
                        }
                    }

                }
                else if (_editGraphic != null && _editGraphic.Attributes["PropagationClubGuid"] != null)
                {
                    var propGuid = _editGraphic.Attributes["PropagationClubGuid"].ToString();

                    List<Graphic> propClubMembers = FindAllPropClubMembers(_editGraphic , propGuid);

                    if (propClubMembers.Count() > 0)
                    {
                        foreach (var item in propClubMembers)
                        {
                            item.ZIndex = _lastMinZIndex;
                        }
                    }
                }
                else
                {
                    // A graphic without any composite marker is moved alone.
                    _editGraphic.ZIndex = _lastMinZIndex;
                }

                // After sending a graphic back, only "bring to front" stays enabled.
                _mainViewModel.SendToBackButtonIsEnabled = false;
                _mainViewModel.BringToFrontButtonIsEnabled = true;

                IsChangeForViewerAvailable = true;
            }
        }


        /// <summary>
        /// liefert das Rechteck zur Texteinfügung, abhängig von der aktuellen Textgröße in Pixel
        /// </summary>
        /// <returns></returns>
        //Workaround zur Ermittlung Textgröße. Unschön weil Dimensionen von shp nicht bekannt sind.
        private Polygon GetRectangle4Text(MapPoint center, Size textSize)
        {
            // Returns null for a missing center, or when the text size is 1 pixel or less in
            // either dimension.
            if (center == null || textSize.Width <= 1 || textSize.Height <= 1)
            {
                return null;
            }
            // The box is built in screen pixels around the projected center, and its corners are
            // converted back to map coordinates. Example: center at screen (200,100) with size
            // 80×20 gives corners (160,90) and (240,110). The map-size of the rectangle therefore
            // depends on the zoom at the time of the call.
            var point = _pThematicMapViewModel.ConvLocationToScreen(center);

            double left = point.X - textSize.Width / 2;
            double top = point.Y - textSize.Height / 2;

            double right = point.X + textSize.Width / 2;
            double bottom = point.Y + textSize.Height / 2;

            var p1_new = new System.Windows.Point(left, top);
            var p3_new = new System.Windows.Point(right, bottom);

            var leftTop = _pThematicMapViewModel.ConvScreenToLocation(p1_new);
            var rightBottom = _pThematicMapViewModel.ConvScreenToLocation(p3_new);

            return GetRectangle(leftTop, rightBottom);
        }
        /// <summary>
        /// Maps a stored style name to the line style by exact, case-sensitive match. Unknown
        /// names, null and, for instance, "dash" all give Null, which means no visible line.
        /// </summary>
        public SimpleLineStyle GetSimpleLineStyleByName(string name)
        {
            if (name == "Dash")
                return SimpleLineStyle.Dash;
            if (name == "DashDot")
                return SimpleLineStyle.DashDot;
            if (name == "DashDotDot")
                return SimpleLineStyle.DashDotDot;
            if (name == "Dot")
                return SimpleLineStyle.Dot;
            if (name == "Null")
                return SimpleLineStyle.Null;
            if (name == "Solid")
                return SimpleLineStyle.Solid;
            return SimpleLineStyle.Null;
        }

        /// <summary>
        /// Exact, case-sensitive name match. Any unrecognised name falls back to the X marker.
        /// </summary>
        private SimpleMarkerStyle GetSimpleMarkerStyleByName(string name)
        {
            if (name == "Circle")
                return SimpleMarkerStyle.Circle;
            if (name == "Cross")
                return SimpleMarkerStyle.Cross;
            if (name == "Diamond")
                return SimpleMarkerStyle.Diamond;
            if (name == "Square")
                return SimpleMarkerStyle.Square;
            if (name == "X")
                return SimpleMarkerStyle.X;
            if (name == "Triangle")
                return SimpleMarkerStyle.Triangle;
            return SimpleMarkerStyle.X;
        }

        /// <summary>
        /// Exact, case-sensitive name match, used by AddGroupingBoxSymbol. Unknown names give the
        /// Null fill style, which means no fill.
        /// </summary>
        public SimpleFillStyle GetSimpleFillStyleByName(string name)
        {
            if (name == "BackwardDiagonal")
                return SimpleFillStyle.BackwardDiagonal;
            if (name == "Cross")
                return SimpleFillStyle.Cross;
            if (name == "DiagonalCross")
                return SimpleFillStyle.DiagonalCross;
            if (name == "ForwardDiagonal")
                return SimpleFillStyle.ForwardDiagonal;
            if (name == "Horizontal")
                return SimpleFillStyle.Horizontal;
            if (name == "Null")
                return SimpleFillStyle.Null;
            if (name == "Solid")
                return SimpleFillStyle.Solid;
            if (name == "Vertical")
                return SimpleFillStyle.Vertical;
            return SimpleFillStyle.Null;
        }

        /// <summary>
        /// Stores the GroupKey attribute that DeleteGraphic later reads, and appends the graphic to
        /// that key's list, creating the list on first use. Example: two calls with "G1" leave one
        /// entry "G1" holding both graphics. A blank key changes nothing.
        /// </summary>
        public void TryAddGraphicToGroupBoxList(string groupKey, Graphic graphic)
        {
            if (!String.IsNullOrWhiteSpace(groupKey))
            {
                // Hinzufügen eines Eintrages für die Gruppierung von Graphic-Objekten
                graphic.Attributes.Add("GroupKey", groupKey);

                List<Graphic> list = null;

                if (_groupIdToGraphicListDict.TryGetValue(groupKey, out list))
                {
                    list.Add(graphic);
                    return;
                }
                // Falls nicht vorhanden entsprechende Liste hinzufügen
                list = new List<Graphic>();
                list.Add(graphic);
                _groupIdToGraphicListDict.Add(groupKey, list);
            }
        }


        /// <summary>
        /// Builds a grouping-box outline graphic from string-encoded symbol settings. The new
        /// graphic is added to the supplied list and given the requested ZIndex. Colors go through
        /// WPF ColorConverter, for example "#80FF0000" or "Red", and outlineWidth through
        /// Double.Parse with the current culture. An unparsable value throws.
        /// </summary>
        public OutlineGraphic AddGroupingBoxSymbol(Polygon polygon, string color, string style, string outlineColor, string outlineStyle, string outlineWidth, string geometryType, string groupKey, int zIndex, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            // graphicsOverlay must not be null. Only its ID is used, stored as GraphicsOverlayId;
            // the graphic itself is not added to the overlay here.
            string overlayId = graphicsOverlay.ID;
            OutlineGraphic newGraphic = new OutlineGraphic(this);

            Esri.ArcGISRuntime.Geometry.Geometry geometry = polygon;

            // Erzeugt SimpleFillSymbol für die Vorschau
            SimpleFillSymbol sfs = _graphicSymbol.GetPolygonSymbol();

            sfs.Color = (Color)ColorConverter.ConvertFromString(color);
            sfs.Style = GetSimpleFillStyleByName(style);
            sfs.Outline.Color = (Color)ColorConverter.ConvertFromString(outlineColor);
            sfs.Outline.Style = GetSimpleLineStyleByName(outlineStyle);
            sfs.Outline.Width = Double.Parse(outlineWidth);
            newGraphic.Symbol = sfs;

            // Neue Umringlinie festlegen
            double area = GeometryEngine.GeodesicArea(geometry, GeodeticCurveType.Geodesic);
            newGraphic.Geometry = geometry;
            newGraphic.Attributes.Add("GraphicsOverlayId", overlayId);
            newGraphic.Attributes.Add("GeometryType", geometryType);
            newGraphic.Attributes.Add("GroupKey", groupKey);
            // N2 uses the current culture's number format with two decimals. The m² suffix is
            // added only for a positive area: 1234.5 gives "1,234.50 m²" under en-US, while 0
            // stays "0.00".
            string areaString = area.ToString("N2"); // default Ausgabe dieser Eigenschaft
            if (area > 0)
                areaString = area.ToString("N2") + " m²";
            newGraphic.Attributes.Add("Area", areaString);
            // Grouping boxes get a fixed length value of "-1".
            newGraphic.Attributes.Add("Length", "-1");

            graphics.Add(newGraphic);
            newGraphic.ZIndex = zIndex;

            return newGraphic;
        }
    }
}
