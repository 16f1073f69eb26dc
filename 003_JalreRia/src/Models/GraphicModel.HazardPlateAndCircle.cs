/*
 * Builds, looks up and deletes the map graphics for three composite objects: a two-part hazard
 * plate, a circle with a centre marker, and text inside a rectangle. Each composite keeps its
 * member graphics in a model object (HazardPlate, CircleInfo, TextInRectangle), and every member
 * carries that object and its guid in its attributes, so any one clicked graphic leads back to all
 * its siblings. Hazard plates are built first by AddHazardPlate or BuildHazardPlate and only then
 * tagged and collected by AddHazardPlateToLayer, which also creates the bounding box. Deletion
 * removes each member from its own overlay and from the view model's graphic collection list.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.ViewModels;
using Geometry = Esri.ArcGISRuntime.Geometry.Geometry;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        #region delete
        /// <summary>
        /// Removes every graphic of the circle the given graphic belongs to. Each member is looked
        /// up through its own GraphicsOverlayId attribute, so members in different overlays are all
        /// reached.
        /// </summary>
        private void DeleteCircleInfoGraphics(Graphic graphic)
        {
            // A graphic without a CircleInfo attribute deletes nothing, but the border visibility
            // below is still collapsed.
            if (graphic.Attributes["CircleInfo"] != null)
            {
                foreach (Graphic elementGraphic in FindAllCircleInfoMembers(graphic))
                {
                    // Removal from the overlay and removal from the collection list are separate
                    // steps; a member with no resolvable overlay is still taken out of the list.
                    var overlayId = elementGraphic.Attributes["GraphicsOverlayId"].ToString();
                    if (!String.IsNullOrWhiteSpace(overlayId))
                    {
                        GraphicsOverlay overlay = _pThematicMapViewModel.GetGraphicsOverlay(overlayId);
                        if (overlay != null)
                        {
                            overlay.Graphics.Remove(elementGraphic);
                        }
                    }
                    // The list is fetched again for the Remove call rather than cached.
                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                    {
                        _pThematicMapViewModel.GetGraphicCollectionList().Remove(elementGraphic);
                    }

                }
            }

            // Runs on every call, even when nothing was deleted.
            _mainViewModel.PointPolygonLineBorderVisibility = Visibility.Collapsed;
        }

        #endregion


        #region HazardPlate

        /// <summary>
        /// Collects a hazard plate's five graphics in the order upper rectangle, upper text, lower
        /// rectangle, lower text, bounding box. Returns an empty list when the graphic has no
        /// HazardPlate attribute. The bounding box entry is whatever the plate holds in
        /// BoundingBoxGraphic, which AddHazardPlateToLayer assigns.
        /// </summary>
        internal List<Graphic> FindAllHazardPlateMembers(Graphic graphic)
        {
            List<Graphic> graphics = new List<Graphic>();
            if (graphic.Attributes["HazardPlate"] != null)
            {

                HazardPlate hazardPlate = (HazardPlate)graphic.Attributes["HazardPlate"];
                if (hazardPlate != null)
                {
                    graphics.Add((Graphic)hazardPlate.UpperElement.RectGraphic);
                    graphics.Add(hazardPlate.UpperElement.TextGraphic);
                    graphics.Add((Graphic)hazardPlate.LowerElement.RectGraphic);
                    graphics.Add(hazardPlate.LowerElement.TextGraphic);
                    graphics.Add((Graphic)hazardPlate.BoundingBoxGraphic);
                }
            }
            return graphics;
        }

        /// <summary>
        /// Builds a hazard plate from a caller-supplied font size and texts, without the sizing
        /// checks and font fitting of BuildHazardPlate and without adding anything to an overlay.
        /// The points are used as given, so startPoint is taken as the upper corner and endPoint as
        /// the opposite lower corner.
        /// </summary>
        internal HazardPlate AddHazardPlate(MapPoint startPoint,
           MapPoint endPoint, double fontSize, string upperElementText, string lowerElementText)
        {
            // The midpoint lies halfway between the two Y values at endPoint's X, so the upper
            // rectangle spans the full width. Example: start Y 100 and end Y 60 give mid Y 60 +
            // 40/2 = 80, making the upper half 100..80 and the lower half 80..60.
            MapPoint midPoint = new MapPoint(endPoint.X, endPoint.Y - (endPoint.Y - startPoint.Y) / 2, _pThematicMapViewModel.GetSpatialReference());
            Geometry upperRectangleGeometry = GetRectangle(startPoint, midPoint);

            // No plate is created when the upper rectangle cannot be formed.
            if (upperRectangleGeometry == null)
            {
                return null;
            }

            HazardPlate hazardPlate = new HazardPlate(this, _pThematicMapViewModel);
            HazardPlateElement upperElement = new HazardPlateElement(upperElementText);
            HazardPlateElement lowerElement = new HazardPlateElement(lowerElementText);
            // The screen size of the upper half is stored on the plate as RectWidthScreen and
            // RectHeightScreen; if either dimension comes back as exactly 0.00001 the method
            // returns null.
            var changedObjectSize = _pThematicMapViewModel.GetScreenWidthAndHeight(upperRectangleGeometry, _pThematicMapViewModel.PThematicMapContent);

            if (changedObjectSize.Width == 0.00001 || changedObjectSize.Height == 0.00001)
            {
                return null;
            }
            double rectWidthScreen = changedObjectSize.Width;
            double rectHeightScreen = changedObjectSize.Height;

            MapPoint upperRectCenter = upperRectangleGeometry.Extent.GetCenter();
            hazardPlate.FontSize = fontSize;
            hazardPlate.RectWidthScreen = rectWidthScreen;
            hazardPlate.RectHeightScreen = rectHeightScreen;
            hazardPlate.StartPoint = startPoint;
            hazardPlate.EndPoint = endPoint;

            OutlineGraphic upperRectGraphic = new OutlineGraphic(this);

            upperRectGraphic.Symbol = GraphicSymbol.GetRectangleSymbolForHazardPlate();
            upperRectGraphic.Geometry = upperRectangleGeometry;

            Graphic textGraphic = new Graphic();
            textGraphic.Geometry = upperRectCenter;

            TextSymbol upperTextSymbol = GraphicSymbol.GetTextSymbolInRectangle(fontSize, true);
            upperTextSymbol.Text = upperElement.NumberText;
            textGraphic.Symbol = upperTextSymbol;

            // The lower half starts at start X and mid Y and ends at endPoint, so both halves
            // share the same left and right edges.
            MapPoint lowerStartPoint = new MapPoint(startPoint.X, midPoint.Y, _pThematicMapViewModel.GetSpatialReference());
            Polygon lowerRectangleGeometry = GetRectangle(lowerStartPoint, endPoint);
            OutlineGraphic lowerRectGraphic = new OutlineGraphic(this);
            lowerRectGraphic.Symbol = GraphicSymbol.GetRectangleSymbolForHazardPlate();
            lowerRectGraphic.Geometry = lowerRectangleGeometry;
            MapPoint lowerRectCenter = lowerRectangleGeometry.Extent.GetCenter();

            Graphic textGraphic2 = new Graphic();
            textGraphic2.Geometry = lowerRectCenter;

            TextSymbol lowerTextSymbol = GraphicSymbol.GetTextSymbolInRectangle(fontSize, true);
            lowerTextSymbol.Text = lowerElement.NumberText;
            textGraphic2.Symbol = lowerTextSymbol;

            // Only the upper element is flagged with IsUpperElement; the lower element is left at
            // its default.
            upperElement.RectGraphic = upperRectGraphic;
            upperElement.TextGraphic = textGraphic;
            upperElement.IsUpperElement = true;
            lowerElement.RectGraphic = lowerRectGraphic;
            lowerElement.TextGraphic = textGraphic2;

            hazardPlate.UpperElement = upperElement;
            hazardPlate.LowerElement = lowerElement;

            return hazardPlate;
        }

        /// <summary>
        /// Creates a new hazard plate for an interactive drag from two corner points. It sizes one
        /// shared font to fit both texts and adds the four visible graphics to the named overlay.
        /// It returns null when the upper half cannot be built or is too small on screen; nothing
        /// is added to the overlay in that case.
        /// </summary>
        internal HazardPlate BuildHazardPlate(MapPoint startPointSrc, MapPoint endPointSrc,
            string graphicsOverlayId)
        {
            MapPoint startPoint = startPointSrc;
            MapPoint endPoint = endPointSrc;
            // Normalises the corners so startPoint always has the larger Y. Example: start (0,10)
            // and end (20,50) become start (0,50) and end (20,10), so the upper element is the
            // half with the larger Y whichever way the user dragged.
            if (endPointSrc.Y > startPointSrc.Y)
            {
                startPoint = new MapPoint(startPointSrc.X, endPointSrc.Y, this._pThematicMapViewModel.GetSpatialReference());
                endPoint = new MapPoint(endPointSrc.X, startPointSrc.Y, this._pThematicMapViewModel.GetSpatialReference());
            }
            MapPoint midPoint = new MapPoint(endPoint.X, endPoint.Y - (endPoint.Y - startPoint.Y) / 2, _pThematicMapViewModel.GetSpatialReference());
            Geometry upperRectangleGeometry = GetRectangle(startPoint, midPoint);

            if(upperRectangleGeometry == null)
            {
                return null;
            }

            HazardPlate hazardPlate = new HazardPlate(this,_pThematicMapViewModel);
            // The two elements are constructed from these strings, and their NumberText values
            // drive the font fitting below.
            HazardPlateElement upperElement = new HazardPlateElement("Gefahrnummer");
            HazardPlateElement lowerElement = new HazardPlateElement("UN-Nummer");

            // The overlay is resolved here but only used at the end, after all early returns, so a
            // rejected plate leaves the overlay untouched.
            GraphicsOverlay overlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);

            //Font size calculation
            var changedObjectSize = _pThematicMapViewModel.GetScreenWidthAndHeight(upperRectangleGeometry, _pThematicMapViewModel.PThematicMapContent);

            if (changedObjectSize.Width == 0.00001 || changedObjectSize.Height == 0.00001) {
                return null;
            }

            double rectWidthScreen = changedObjectSize.Width;
            double rectHeightScreen = changedObjectSize.Height;

            // Eight and five screen units are taken off width and height as padding below, so
            // anything smaller would leave no positive space for the text; such a plate is
            // rejected.
            if (rectWidthScreen < 8 || rectHeightScreen < 5)
            {
                return null;
            }

            MapPoint upperRectCenter = upperRectangleGeometry.Extent.GetCenter();
            double upperFontSizeToFill = 1;

            // The upper text is fitted with 1 as the second argument. The lower text is then
            // fitted with the upper result as the second argument, both within the padded
            // upper-half size.
            double upperFontSize =
                GraphicSymbol.GetFontSizeToFillRectangle(upperElement.NumberText, upperFontSizeToFill,
                rectWidthScreen - 8,
                rectHeightScreen - 5);

            double lowerFontSizeToFill = GraphicSymbol.GetFontSizeToFillRectangle(lowerElement.NumberText, upperFontSize,
                rectWidthScreen - 8,
                rectHeightScreen - 5);

            // The smaller of the two sizes is used for both texts so that each fits its half. A
            // result of zero or below falls back to GraphicSymbol.MIN_FONT_SIZE.
            double fontSize = Math.Min(upperFontSize, lowerFontSizeToFill);
            if (fontSize <= 0) {
                fontSize = GraphicSymbol.MIN_FONT_SIZE;
            }

            hazardPlate.FontSize = fontSize;
            // The screen size is kept on the plate along with the normalised corners, not the raw
            // input points.
            hazardPlate.RectWidthScreen = rectWidthScreen;
            hazardPlate.RectHeightScreen = rectHeightScreen;
            hazardPlate.StartPoint = startPoint;
            hazardPlate.EndPoint = endPoint;

            OutlineGraphic upperRectGraphic = new OutlineGraphic(this);

            upperRectGraphic.Symbol = GraphicSymbol.GetRectangleSymbolForHazardPlate();
            upperRectGraphic.Geometry = upperRectangleGeometry;

            Graphic textGraphic = new Graphic();
            textGraphic.Geometry = upperRectCenter;

            TextSymbol upperTextSymbol = GraphicSymbol.GetTextSymbolInRectangle(fontSize, true);
            upperTextSymbol.Text = upperElement.NumberText;
            textGraphic.Symbol = upperTextSymbol;

            MapPoint lowerStartPoint = new MapPoint(startPoint.X, midPoint.Y, _pThematicMapViewModel.GetSpatialReference());
            // The lower half has the same screen height as the upper half, so the font fitted to
            // the upper half also fits the lower one.
            Geometry lowerRectangleGeometry = GetRectangle(lowerStartPoint, endPoint);
            OutlineGraphic lowerRectGraphic = new OutlineGraphic(this);
            lowerRectGraphic.Symbol = GraphicSymbol.GetRectangleSymbolForHazardPlate();
            lowerRectGraphic.Geometry = lowerRectangleGeometry;
            MapPoint lowerRectCenter = lowerRectangleGeometry.Extent.GetCenter();

            Graphic textGraphic2 = new Graphic();
            textGraphic2.Geometry = lowerRectCenter;

            TextSymbol lowerTextSymbol = GraphicSymbol.GetTextSymbolInRectangle(fontSize, true);
            lowerTextSymbol.Text = lowerElement.NumberText;
            textGraphic2.Symbol = lowerTextSymbol;

            upperElement.RectGraphic = upperRectGraphic;
            upperElement.TextGraphic = textGraphic;
            upperElement.IsUpperElement = true;
            lowerElement.RectGraphic = lowerRectGraphic;
            lowerElement.TextGraphic = textGraphic2;

            //Add graphics to GraphicsOverlay
            overlay.Graphics.Add(upperRectGraphic);
            // Only the two rectangles and two texts go into the overlay here. The bounding box
            // does not exist yet; AddHazardPlateToLayer creates it later.
            overlay.Graphics.Add(lowerRectGraphic);
            overlay.Graphics.Add(textGraphic);
            overlay.Graphics.Add(textGraphic2);
            hazardPlate.UpperElement = upperElement;
            hazardPlate.LowerElement = lowerElement;

            return hazardPlate;
        }

        /// <summary>
        /// Returns the plate's bounding box for any member graphic, or null when the graphic
        /// carries no HazardPlate attribute.
        /// </summary>
        internal OutlineGraphic FindBoundingBoxForHazardPlate(Graphic graphic)
        {
            OutlineGraphic outlineGraphic = null;
            if (graphic.Attributes["HazardPlate"] == null) return null;


            HazardPlate hazardPlate = (HazardPlate)graphic.Attributes["HazardPlate"];
            if (hazardPlate != null)
            {
                outlineGraphic = hazardPlate.BoundingBoxGraphic;
            }

            return outlineGraphic;
        }


        /// <summary>
        /// 在某个群组中，检测特定的对象是否存在，不存在则添加，存在则忽略
        /// </summary>
        internal void AddHazardPlateToLayer(HazardPlate hazardPlate,string geometryType,string groupKey,List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            // A null plate, such as one rejected by BuildHazardPlate, is silently ignored, so
            // callers can pass its result straight through.
            if (hazardPlate == null)
            {
                return;
            }

            HazardPlateElement upperElement = hazardPlate.UpperElement;
            HazardPlateElement lowerElement = hazardPlate.LowerElement;
            OutlineGraphic upperRectGraphic = upperElement.RectGraphic;
            Graphic textGraphic = upperElement.TextGraphic;
            OutlineGraphic lowerRectGraphic = lowerElement.RectGraphic;
            Graphic textGraphic2 = lowerElement.TextGraphic;

            // The bounding box covers the whole plate from StartPoint to EndPoint, spanning both
            // halves. It gets no symbol here.
            Polygon rectangleWithBufferGeometry = GetRectangle(hazardPlate.StartPoint, hazardPlate.EndPoint);
           
            OutlineGraphic boundingBoxGraphic = new OutlineGraphic(this);
            boundingBoxGraphic.Geometry = rectangleWithBufferGeometry;

            // Storing the box on the plate lets FindAllHazardPlateMembers and
            // FindBoundingBoxForHazardPlate reach it from any member.
            hazardPlate.BoundingBoxGraphic = boundingBoxGraphic;

            /*核心属性修改，此属性为唯一标识，不能修改，否则无法在图层中寻找到确切的对象，从而产生不存在的问题*/
            string guidStr = hazardPlate.GuidStr;
            //Add common attribute
            upperRectGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            // All five graphics get the same overlay id, geometry type, plate and guid. Deletion
            // and lookup can therefore start from whichever graphic was hit.
            upperRectGraphic.Attributes.Add("GeometryType", geometryType);
            upperRectGraphic.Attributes.Add("HazardPlate", hazardPlate);
            // The rectangle and text of the same half share one HazardPlateElement, which lets
            // edit code tell which half a hit graphic belongs to.
            upperRectGraphic.Attributes.Add("HazardPlateElement", upperElement);
            upperRectGraphic.Attributes.Add("HazardPlateGuid", guidStr);

            textGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            textGraphic.Attributes.Add("GeometryType", geometryType);
            textGraphic.Attributes.Add("HazardPlate", hazardPlate);
            textGraphic.Attributes.Add("HazardPlateElement", upperElement);
            textGraphic.Attributes.Add("HazardPlateGuid", guidStr);

            lowerRectGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            lowerRectGraphic.Attributes.Add("GeometryType", geometryType);
            lowerRectGraphic.Attributes.Add("HazardPlate", hazardPlate);
            lowerRectGraphic.Attributes.Add("HazardPlateElement", lowerElement);
            lowerRectGraphic.Attributes.Add("HazardPlateGuid", guidStr);


            textGraphic2.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            textGraphic2.Attributes.Add("GeometryType", geometryType);
            textGraphic2.Attributes.Add("HazardPlate", hazardPlate);
            textGraphic2.Attributes.Add("HazardPlateElement", lowerElement);
            textGraphic2.Attributes.Add("HazardPlateGuid", guidStr);

            boundingBoxGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            boundingBoxGraphic.Attributes.Add("GeometryType", geometryType);
            boundingBoxGraphic.Attributes.Add("HazardPlate", hazardPlate);
            // The bounding box has no HazardPlateElement attribute, because it belongs to neither
            // half.
            boundingBoxGraphic.Attributes.Add("HazardPlateGuid", guidStr);

            // The caller's list receives the five members in the order rectangles, texts, bounding
            // box. This order differs from the one FindAllHazardPlateMembers returns.
            graphics.Add(upperRectGraphic);
            graphics.Add(lowerRectGraphic);
            graphics.Add(textGraphic);
            graphics.Add(textGraphic2);
            graphics.Add(boundingBoxGraphic);

            // Group registration is skipped for a blank or whitespace group key; the graphics are
            // still added to the list above.
            if (!string.IsNullOrWhiteSpace(groupKey))
            {
                TryAddGraphicToGroupBoxList(groupKey, upperRectGraphic);
                TryAddGraphicToGroupBoxList(groupKey, lowerRectGraphic);
                TryAddGraphicToGroupBoxList(groupKey, textGraphic);
                TryAddGraphicToGroupBoxList(groupKey, textGraphic2);
                TryAddGraphicToGroupBoxList(groupKey, boundingBoxGraphic);
            }
        }
        #endregion

        #region Circle
        /// <summary>
        /// 在某个群组中，检测特定的对象是否存在，不存在则添加，存在则忽略
        /// </summary>
        internal void AddCircleToLayer(Polygon circle, CircleInfo circleInfo, string color, string style, string outlineColor, string outlineStyle, string outlineWidth, string markerColor, string markerStyle, string markerSize, string geometryType, string groupKey, int zIndex, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            // Nothing is created without a CircleInfo; the overlay argument is used only for its
            // ID, and the graphics are handed back through the list rather than added to the
            // overlay.
            if (circleInfo == null)
            {
                return;
            }


            var overlayId = graphicsOverlay.ID;
            Graphic circleGraphic = new Graphic() { Geometry = circle };

            // The geodesic area of the polygon is formatted with two decimals. Example: 1234.567
            // becomes "1,234.57 m²" under a culture that uses comma grouping. A value of zero or
            // below keeps the bare number with no unit.
            double att = GeometryEngine.GeodesicArea(circle);
            var str = att.ToString("N2");
            if (att > 0)
                str = att.ToString("N2") + " m²";
            SimpleFillSymbol fillSymbol = GraphicSymbolVM.GetPolygonSymbol();
            // The colour strings are parsed by the WPF ColorConverter, such as "#FF0000" or a
            // named colour. The outline width is parsed with double.Parse under the current
            // culture.
            fillSymbol.Color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(color);
            fillSymbol.Style = GetSimpleFillStyleByName(style);
            fillSymbol.Outline.Color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(outlineColor);
            fillSymbol.Outline.Style = GetSimpleLineStyleByName(outlineStyle);
            fillSymbol.Outline.Width = double.Parse(outlineWidth);
            circleGraphic.Symbol = fillSymbol;

            Graphic centerGraphic = new Graphic()
            { Geometry = circleInfo.Center };

            SimpleMarkerSymbol markerSymbol;
            // With a marker colour, the centre marker takes the given colour, style and size.
            // Without one, it falls back to an X marker in the fill colour, and markerStyle and
            // markerSize are ignored.
            if (!string.IsNullOrEmpty(markerColor))
            {
                markerSymbol = new SimpleMarkerSymbol();
                markerSymbol.Color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(markerColor);
                markerSymbol.Style = GetSimpleMarkerStyleByName(markerStyle);
                markerSymbol.Size = double.Parse(markerSize);
            }
            else
            {
                markerSymbol = _graphicSymbol.GetPointSymbol(SimpleMarkerStyle.X);
                markerSymbol.Color = fillSymbol.Color;
            }

            centerGraphic.Symbol = markerSymbol;

            // The CircleInfo is updated to point at the new graphics before they are tagged, so
            // lookups through the attribute find the current pair.
            circleInfo.CircleGraphic = circleGraphic;
            circleInfo.CenterGraphic = centerGraphic;

            // Both graphics carry the CircleInfo, its guid, the overlay id and the geometry type.
            // Area and the "-1" Length are set only on the circle graphic.
            circleGraphic.Attributes.Add("CircleInfo", circleInfo);
            circleGraphic.Attributes.Add("CircleInfoGuid", circleInfo.GuidStr);
            circleGraphic.Attributes.Add("GraphicsOverlayId", overlayId);
            circleGraphic.Attributes.Add("GeometryType", geometryType);
            circleGraphic.Attributes.Add("Area", str);
            centerGraphic.Attributes.Add("CircleInfo", circleInfo);
            centerGraphic.Attributes.Add("CircleInfoGuid", circleInfo.GuidStr);
            centerGraphic.Attributes.Add("GraphicsOverlayId", overlayId);
            centerGraphic.Attributes.Add("GeometryType", geometryType);
            circleGraphic.Attributes.Add("Length", "-1");


            graphics.Add(circleGraphic);
            graphics.Add(centerGraphic);

            // The group key is passed on as given, whatever its value.
            TryAddGraphicToGroupBoxList(groupKey, circleGraphic);
            TryAddGraphicToGroupBoxList(groupKey, centerGraphic);

            // The circle and its centre marker share one ZIndex, so they keep their stacking
            // relative to other graphics together.
            circleGraphic.ZIndex = zIndex;
            centerGraphic.ZIndex = zIndex;
        }
        #endregion

        #region TextInRectangle
        /// <summary>
        /// Removes the rectangle and text of a TextInRectangle from their overlays and from the
        /// graphic collection list. Overlay ids are read with GetGraphicAttributeNullSafe, and
        /// members without a usable id are only removed from the list.
        /// </summary>
        internal void DeleteTextInRectangle(Graphic graphic)
        {
            if (graphic.Attributes["TextInRectangle"] != null)
            {
                foreach (Graphic elementGraphic in FindAllTextInRectangleMembers(graphic))
                {
                    string overlayId = JalreRia.Helpers.GraphicsUtil.GetGraphicAttributeNullSafe(elementGraphic, "GraphicsOverlayId");
                    if (!String.IsNullOrWhiteSpace(overlayId))
                    {
                        GraphicsOverlay overlay = _pThematicMapViewModel.GetGraphicsOverlay(overlayId);
                        if (overlay != null)
                        {
                            overlay.Graphics.Remove(elementGraphic);
                        }
                    }
                    if (_pThematicMapViewModel.GetGraphicCollectionList() != null)
                    {
                        _pThematicMapViewModel.GetGraphicCollectionList().Remove(elementGraphic);
                    }
                }
            }
            // Collapsed on every call, even when the graphic was not a TextInRectangle member.
            _mainViewModel.CommonObjectBorderVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the rectangle of the TextInRectangle a graphic belongs to. Both the object and
        /// its guid attribute must be present, otherwise the result is null.
        /// </summary>
        internal OutlineGraphic FindRectGraphicForText(Graphic sirGraphic)
        {
            OutlineGraphic outlineGraphic = null;
            if (sirGraphic.Attributes["TextInRectangle"] != null && sirGraphic.Attributes["TextInRectangleGuid"] != null)
            {
                string guid = sirGraphic.Attributes["TextInRectangleGuid"].ToString();
                TextInRectangle textInRectangle = (TextInRectangle)sirGraphic.Attributes["TextInRectangle"];
                if (textInRectangle != null)
                {
                    outlineGraphic = textInRectangle.RectGraphic;
                }
            }

            return outlineGraphic;
        }

        /// <summary>
        /// Refits the text after a move. The dictionary lets a move that touches several members of
        /// one TextInRectangle resize it only once: the first member's guid is recorded and later
        /// members with that guid are skipped.
        /// </summary>
        internal void ChangeTextAfterMoving(Graphic graphic, Dictionary<string, TextInRectangle> textInRectangleIdDic, double diffXForProp, double diffYForProp)
        {
            if (graphic.Attributes["TextInRectangleGuid"] != null && graphic.Attributes["TextInRectangle"] != null)
            {
                string guid = graphic.Attributes["TextInRectangleGuid"].ToString();
                if (!textInRectangleIdDic.ContainsKey(guid))
                {
                    TextInRectangle textInRectangle = (TextInRectangle)graphic.Attributes["TextInRectangle"];
                    // The guid is recorded before the null and size checks, so an entry whose
                    // resize is skipped is still treated as done for this move.
                    textInRectangleIdDic.Add(guid, textInRectangle);
                    if (textInRectangle != null)
                    {

                        // The screen size is re-read from the rectangle's new geometry. If either
                        // dimension is exactly 0.00001, the method returns without changing the
                        // stored size or the font.
                        var changedObjectSize = _pThematicMapViewModel.GetScreenWidthAndHeight(textInRectangle.RectGraphic.Geometry, _pThematicMapViewModel.PThematicMapContent);

                        if (changedObjectSize.Width == 0.00001 || changedObjectSize.Height == 0.00001)
                        {
                            return;
                        }
                        textInRectangle.RectWidthScreen = changedObjectSize.Width;
                        textInRectangle.RectHeightScreen = changedObjectSize.Height;
                        textInRectangle.ChangeTextFontSizeToFillRectangle();
                    }
                }

            }
        }

        /// <summary>
        /// The explicit cast means the graphic must be an OutlineGraphic or null; any other Graphic
        /// type throws an InvalidCastException here. A null graphic makes the condition below false
        /// and nothing happens.
        /// </summary>
        internal void UpdateTextAfterEdit(Graphic graphic, MapPoint oldCenter)
        {
            OutlineGraphic outlineGraphic = (OutlineGraphic)graphic;

            if (outlineGraphic != null && outlineGraphic.Attributes["TextInRectangle"] != null && graphic.Attributes["TextInRectangleGuid"] != null)
            {
                TextInRectangle textInRectangle = (TextInRectangle)outlineGraphic.Attributes["TextInRectangle"];
                if (textInRectangle != null)
                {
                    // The old centre is passed on with the edited rectangle so the TextInRectangle
                    // can reposition its text relative to where the rectangle was.
                    textInRectangle.UpdateTextAfterEditRectGraphic(outlineGraphic, oldCenter);
                }
            }
        }

        /// <summary>
        /// Returns the rectangle followed by the text graphic, or an empty list when the graphic
        /// has no TextInRectangle attribute. DeleteTextInRectangle iterates this list.
        /// </summary>
        internal List<Graphic> FindAllTextInRectangleMembers(Graphic graphic)
        {
            List<Graphic> graphics = new List<Graphic>();
            if (graphic.Attributes["TextInRectangle"] != null)
            {

                TextInRectangle textInRectangle = (TextInRectangle)graphic.Attributes["TextInRectangle"];
                if (textInRectangle != null)
                {
                    graphics.Add((Graphic)textInRectangle.RectGraphic);
                    graphics.Add(textInRectangle.TextGraphic);
                }
            }
            return graphics;
        }
        #endregion
    }
}
