/*
 * Builds the map graphics for drawn elements on the thematic map: text framed by an outline
 * rectangle, polylines and polygons labelled with geodesic length or area, circles with an X
 * centre marker, and picture symbols framed by a rectangle. Each composite element ties its member
 * graphics together through one shared object (TextInRectangle, CircleInfo or SymbolInRectangle),
 * stored under the same attribute key on every member, usually alongside its Guid string, so code
 * holding one graphic can reach its siblings. Some methods only append to a caller-supplied list,
 * and the caller places the graphics on an overlay; others add straight to the overlay and to the
 * view model's graphic collection. LastAddedText and LastAddedSymbol keep the most recent text and
 * symbol so that the next one starts with the same font size or on-screen size.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TCAMShared.Data;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.UserControls;
using JalreRia.ViewModels;
using Geometry = Esri.ArcGISRuntime.Geometry.Geometry;

namespace JalreRia.Models
{
    public partial class GraphicModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the circle and centre graphics of the circle this graphic belongs to, read from
        /// its shared CircleInfo attribute. If that attribute holds null the list comes back empty,
        /// so callers can treat non-circle graphics the same way.
        /// </summary>
        private List<Graphic> FindAllCircleInfoMembers(Graphic graphic)
        {
            List<Graphic> result = new List<Graphic>();
            if (graphic.Attributes["CircleInfo"] != null)
            {
                CircleInfo circle = (CircleInfo)graphic.Attributes["CircleInfo"];
                if (circle != null)
                {
                    result.Add(circle.CircleGraphic);
                    result.Add(circle.CenterGraphic);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates an outline graphic with the temporary rectangle symbol and places it on the
        /// overlay with the given id. If no overlay matches the id, the graphic is still built and
        /// returned but not drawn.
        /// </summary>
        internal OutlineGraphic BuildRectGraphic(Geometry geometry, string graphicsOverlayId)
        {
            OutlineGraphic outlineGraphic = new OutlineGraphic(this);
            outlineGraphic.Geometry = geometry;
            outlineGraphic.Symbol = GraphicSymbol.GetSymbolForTempRectGraphic();

            GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetGraphicsOverlay(graphicsOverlayId);
            if (graphicsOverlay != null)
            {
                graphicsOverlay.Graphics.Add(outlineGraphic);
            }

            return outlineGraphic;
        }

        /// <summary>
        /// Text is anchored at the top-left corner of its box, so the corner point is returned
        /// unchanged.
        /// </summary>
        internal MapPoint GetTextPosFromOutline(MapPoint leftTopMapPointOfOutlineBox)
        {
            return (leftTopMapPointOfOutlineBox);
        }

        /// <summary>
        /// Takes the first vertex of the outline polygon's first part as the text anchor. Which
        /// corner that is depends on the order in which the rectangle's vertices were built.
        /// </summary>
        internal MapPoint GetTextPositionFromOutline(OutlineGraphic outlineGraphic)
        {
            return (outlineGraphic.Geometry as Polygon).Parts[0].GetPoints().ToList().ElementAt(0);
        }

        /// <summary>
        /// Builds a text element from stored values: an outline rectangle plus a text graphic,
        /// linked through one TextInRectangle. It returns without adding anything when the point or
        /// rectangle is null or the text is blank. Both graphics only go into the caller's list, so
        /// the caller must put them on an overlay.
        /// </summary>
        internal void AddTextInRectangle(Polygon rect, MapPoint mapPointForText, double fontSize, double angle,
          string text, double rectWidthScreen, double rectHeightScreen, string geometryType,
          string groupKey, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            if (mapPointForText == null || rect == null || string.IsNullOrWhiteSpace(text)) return;

            #region 添加文字外接框
            OutlineGraphic outlineGraphic = new OutlineGraphic(this);
            outlineGraphic.Geometry = rect;
            outlineGraphic.Symbol = GraphicSymbol.GetSymbolForRectGraphic();
            #endregion

            #region 添加文字
            // The font size passed in goes to GraphicSymbol, and the size actually on the symbol
            // is what gets stored on TextInRectangle below.
            var textSymbol = GraphicSymbol.GetTextSymbolInRectangle(fontSize); //生成框内文字
            textSymbol.Text = text;
            textSymbol.Angle = angle;

            Graphic textGraphic = new Graphic();
            // The text is placed from the rectangle's own vertex, so it follows the saved
            // rectangle geometry and not mapPointForText.
            MapPoint mapPoint = GetTextPositionFromOutline(outlineGraphic);
            textGraphic.Geometry = mapPoint;
            textGraphic.Symbol = textSymbol;
            #endregion

            TextInRectangle textInRectangle = new TextInRectangle(this, text);
            textInRectangle.FontSize = textSymbol.Font.FontSize;
            textInRectangle.TextGraphic = textGraphic;
            textInRectangle.RectGraphic = outlineGraphic;
            // The stored screen size of the box is kept as given and is not recomputed from the
            // map here.
            textInRectangle.RectWidthScreen = rectWidthScreen;
            textInRectangle.RectHeightScreen = rectHeightScreen;

            // Both graphics carry the same overlay id, TextInRectangle object and Guid, so
            // selecting either the frame or the text finds the whole element. The frame keeps the
            // caller's geometryType; the text is always tagged TextInRectangle.
            outlineGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            outlineGraphic.Attributes.Add("GeometryType", geometryType);
            outlineGraphic.Attributes.Add("TextInRectangle", textInRectangle);
            outlineGraphic.Attributes.Add("TextInRectangleGuid", textInRectangle.GuidStr);

            textGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            textGraphic.Attributes.Add("GeometryType", GeometryTypeEnum.TextInRectangle.ToString());
            textGraphic.Attributes.Add("TextInRectangle", textInRectangle);
            textGraphic.Attributes.Add("TextInRectangleGuid", textInRectangle.GuidStr);

            graphics.Add(outlineGraphic);
            graphics.Add(textGraphic);
            // Grouping is skipped for a blank key, so ungrouped text is not registered with any
            // group box.
            if (!string.IsNullOrWhiteSpace(groupKey))
            {
                TryAddGraphicToGroupBoxList(groupKey, outlineGraphic);
                TryAddGraphicToGroupBoxList(groupKey, textGraphic);
            }
            // The next CreateTextInRectangle takes its default font size from this element through
            // GetLastAddedTextFontSize.
            LastAddedText = textInRectangle;
        }

        /// <summary>
        /// Color is parsed by the WPF ColorConverter, so names such as "Red" or hex such as
        /// "#FFFF0000" both work. Width goes through double.Parse, which throws on text that is not
        /// a number in the current culture.
        /// </summary>
        public Graphic AddPolylineSymbol(Polyline polyline, string color,
            string style, string width, string geometryType,
            string groupKey, int zIndex, List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            string graphicsOverlayId = graphicsOverlay.ID;
            var result = new Graphic();
            Geometry geometry = polyline;
            SimpleLineSymbol symbol = GraphicSymbolVM.GetPolylineSymbol();

            symbol.Color = (Color)ColorConverter.ConvertFromString(color);
            symbol.Style = GetSimpleLineStyleByName(style);
            symbol.Width = double.Parse(width);
            result.Symbol = symbol;

            // Geodesic length is in meters. For example 1234.567 becomes "1,234.57 m" under an
            // en-US culture. A zero length is stored as plain "0" with no unit.
            double length = GeometryEngine.GeodesicLength(geometry, GeodeticCurveType.Geodesic);
            result.Geometry = geometry;
            result.Attributes.Add("GraphicsOverlayId", graphicsOverlayId);
            result.Attributes.Add("GeometryType", geometryType);
            string lengthStr = length.ToString();
            if (length > 0) lengthStr = length.ToString("N2") + " m";
            result.Attributes.Add("Length", lengthStr);

            // Area is stored as the string "-1", and AddPolygonSymbol stores the same value for
            // Length.
            result.Attributes.Add("Area", "-1");
            graphics.Add(result);
            // Unlike AddTextInRectangle, the group key is passed on without a blank check.
            TryAddGraphicToGroupBoxList(groupKey, result);
            result.ZIndex = zIndex;
            return result;
        }

        /// <summary>
        /// Builds a filled polygon graphic, labelled with its geodesic area. When geometryType is
        /// Circle it also rebuilds the shape as a true circle and adds an X centre marker. The
        /// marker and the polygon are both appended to the caller's list and group, and only the
        /// polygon graphic is returned.
        /// </summary>
        public Graphic AddPolygonSymbol(Polygon polygon, string color, string style,
            string outlineColor, string outlineStyle, string outlineWidth, string geometryType,
            string groupKey, int zIndex, List<Graphic> graphics, GraphicsOverlay graphicsOverlay, List<MapPoint> mapPointList)
        {
            string graphicsOverlayId = graphicsOverlay.ID;
            var result = new Graphic();
            SimpleFillSymbol symbol = GraphicSymbolVM.GetPolygonSymbol();
            symbol.Color = (Color)ColorConverter.ConvertFromString(color);
            symbol.Style = GetSimpleFillStyleByName(style);
            symbol.Outline.Color = (Color)ColorConverter.ConvertFromString(outlineColor);
            symbol.Outline.Style = GetSimpleLineStyleByName(outlineStyle);
            symbol.Outline.Width = double.Parse(outlineWidth);
            result.Symbol = symbol;

            if (geometryType == GeometryTypeEnum.Circle.ToString())
            {
                // The centre is the middle of the drawn shape's extent. The radius is the distance
                // from there to the second entry of mapPointList, so the list must hold at least
                // two points or ElementAt throws.
                MapPoint center = polygon.Extent.GetCenter();
                MapPoint toppestLeft = mapPointList.ElementAt(1);
                var radius = DoCalculateDistance(center, toppestLeft);

                CircleInfo circleInfo = new CircleInfo(radius, center);
                Polygon circlePolygon = CreateCircleGeometry(circleInfo);
                // If the radius fails IsRadiusValid, CreateCircleGeometry gives null and the drawn
                // polygon is kept as it is.
                if (circlePolygon != null) polygon = circlePolygon;

                Graphic resultCenter = new Graphic();
                resultCenter.Geometry = center;
                SimpleMarkerSymbol markerSymbol = _graphicSymbol.GetPointSymbol(SimpleMarkerStyle.X);
                // The centre marker takes the fill color, so it matches its circle.
                markerSymbol.Color = symbol.Color;
                resultCenter.Symbol = markerSymbol;

                circleInfo.CircleGraphic = result;
                circleInfo.CenterGraphic = resultCenter;

                // The circle graphic also receives the CircleInfo attribute below, so
                // FindAllCircleInfoMembers works from either the centre or the circle.
                resultCenter.Attributes.Add("CircleInfo", circleInfo);
                resultCenter.Attributes.Add("CircleInfoGuid", circleInfo.GuidStr);
                resultCenter.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
                resultCenter.Attributes.Add("GeometryType", geometryType);

                result.Attributes.Add("CircleInfo", circleInfo);
                graphics.Add(resultCenter);
                TryAddGraphicToGroupBoxList(groupKey, resultCenter);
                resultCenter.ZIndex = zIndex;
            }

            // Area is measured on the final polygon, which is the regenerated circle when one was
            // built.
            double area = GeometryEngine.GeodesicArea(polygon, GeodeticCurveType.Geodesic);

            result.Geometry = polygon;
            result.Attributes.Add("GraphicsOverlayId", graphicsOverlayId);
            result.Attributes.Add("GeometryType", geometryType);
            // A non-positive area still gets two decimals but no unit; for example 0 becomes
            // "0.00", while 1500 becomes "1,500.00 m²" under en-US.
            string areaStr = area.ToString("N2");
            if (area > 0) areaStr = area.ToString("N2") + " m²";
            result.Attributes.Add("Area", areaStr);
            result.Attributes.Add("Length", "-1");
            graphics.Add(result);
            TryAddGraphicToGroupBoxList(groupKey, result);
            result.ZIndex = zIndex;
            return result;
        }

        /// <summary>
        /// Default font size for new text: 10, unless the last added text is larger than
        /// MIN_FONT_SIZE and its box still has geometry. When either screen dimension of that box
        /// comes back as exactly 0.00001, the default is used instead.
        /// </summary>
        internal double GetLastAddedTextFontSize()
        {
            double fontSize = 10d;
            TextInRectangle lastAddedText = LastAddedText;
            if (lastAddedText != null && lastAddedText.FontSize > GraphicSymbol.MIN_FONT_SIZE && lastAddedText.RectGraphic.Geometry != null)
            {
                Size screenWidthAndHeight = _pThematicMapViewModel.GetScreenWidthAndHeight(lastAddedText.RectGraphic.Geometry, _pThematicMapViewModel.PThematicMapContent);
                if (screenWidthAndHeight.Width == 0.00001 || screenWidthAndHeight.Height == 0.00001)
                {
                    return fontSize;
                }

                fontSize = lastAddedText.FontSize;
            }

            return fontSize;
        }

        /// <summary>
        /// Builds a full 360-degree arc polygon around the centre using the stored radius in
        /// meters. It returns null when the info is null or its radius is not valid, and
        /// AddPolygonSymbol relies on that null to keep the drawn shape.
        /// </summary>
        private Polygon CreateCircleGeometry(CircleInfo circleInfo)
        {
            if (circleInfo != null && circleInfo.IsRadiusValid())
            {
                double radiusInMeters = circleInfo.Radius;
                int fillStyle = 0;
                double swingAngleInDegree = 360d;
                return GetArcPolygon(circleInfo.Center, radiusInMeters, swingAngleInDegree, fillStyle, 0, 0d);
            }
            return null;
        }

        /// <summary>
        /// Builds a circle and its X centre marker from an existing CircleInfo. It links both
        /// through that object and adds them directly to the overlay and the view model's graphic
        /// collection, so the caller does not add them again. The group key is optional and
        /// defaults to null.
        /// </summary>
        private void CreateCircleGraphics(CircleInfo circleInfo, Geometry circlePolygon, string geometryType, GraphicsOverlay graphicsOverlay, string groupKey = null)
        {
            Graphic resultCircle = new Graphic();
            resultCircle.Geometry = circlePolygon;
            resultCircle.Symbol = _graphicSymbol.GetCircleSymbol();

            double area = GeometryEngine.GeodesicArea(circlePolygon, GeodeticCurveType.Geodesic);
            double radius = -1;
            string lengthStr = radius.ToString();
            if (radius > 0) lengthStr = radius.ToString("N2") + " m";
            // Zero area stays the plain string "0"; a positive area gets two decimals and " m²".
            string areaStr = area.ToString();
            if (area > 0) areaStr = area.ToString("N2") + " m²";

            Graphic resultCenter = new Graphic();
            resultCenter.Geometry = circleInfo.Center;
            resultCenter.Symbol = _graphicSymbol.GetPointSymbol(SimpleMarkerStyle.X);

            circleInfo.CircleGraphic = resultCircle;
            circleInfo.CenterGraphic = resultCenter;
            resultCenter.Attributes.Add("CircleInfo", circleInfo);
            resultCenter.Attributes.Add("CircleInfoGuid", circleInfo.GuidStr);
            resultCenter.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            resultCenter.Attributes.Add("GeometryType", geometryType);

            resultCircle.Attributes.Add("CircleInfo", circleInfo);
            resultCircle.Attributes.Add("CircleInfoGuid", circleInfo.GuidStr);
            resultCircle.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            resultCircle.Attributes.Add("GeometryType", geometryType.ToString());
            resultCircle.Attributes.Add("Length", lengthStr);
            resultCircle.Attributes.Add("Area", areaStr);

            List<Graphic> graphicsList = new List<Graphic>();
            graphicsList.Add(resultCircle);
            graphicsList.Add(resultCenter);
            TryAddGraphicToGroupBoxList(groupKey, resultCircle);
            TryAddGraphicToGroupBoxList(groupKey, resultCenter);
            GraphicsUtil.AddGraphicsToGraphicsOverlay(graphicsOverlay, graphicsList);
            _pThematicMapViewModel.GetGraphicCollectionList().AddRange(graphicsList);
        }

        /// <summary>
        /// Interactive text creation. It takes the default font size from the last added text and
        /// asks for the text in a modal dialog. It places the text at the top-left of the given
        /// outline's extent and sizes a new frame from the measured text. The given outline only
        /// supplies that position; a separate outline graphic becomes the frame.
        /// </summary>
        internal void CreateTextInRectangle(OutlineGraphic outlineGraphic)
        {
            if (outlineGraphic == null || outlineGraphic.Geometry == null) return;
            var textSymbol = GraphicSymbol.GetTextSymbolInRectangle(GetLastAddedTextFontSize()); //生成框内文字
            textSymbol.Text = "";

            // Nothing is created when the dialog is cancelled or the entered text is blank.
            if (!ShowTextDialog(textSymbol)) return;
            if (string.IsNullOrWhiteSpace(textSymbol.Text)) return;

            Envelope envelope = outlineGraphic.Geometry.Extent;
            // XMin and YMax of the extent give the top-left corner in the map's current spatial
            // reference.
            MapPoint mapPoint = new MapPoint(envelope.XMin, envelope.YMax, _pThematicMapViewModel.GetSpatialReference());
            MapPoint textPoint = GetTextPosFromOutline(mapPoint);
            Graphic textGraphic = new Graphic();
            textGraphic.Geometry = textPoint;
            textGraphic.Symbol = textSymbol;
            //创建文字外接文字形状背景,计算文本所占空间
            Size size = GraphicSymbol.MeasureText(textSymbol.Text, textSymbol.Font.FontSize);
            // Zero measured width or height ends the call with nothing added, since a zero-sized
            // frame could not be built.
            if (size.Width == 0 || size.Height == 0) return;

            #region 添加文字外接框
            OutlineGraphic outlineRect = new OutlineGraphic(this);
            outlineRect.Symbol = GraphicSymbol.GetSymbolForRectGraphic();

            TextInRectangle textInRectangle = new TextInRectangle(this, textSymbol.Text);
            textInRectangle.RectGraphic = outlineRect;
            textInRectangle.FontSize = textSymbol.Font.FontSize;
            textInRectangle.TextGraphic = textGraphic;

            // The frame is the measured text size scaled by the width and height factors, so it is
            // larger than the bare text when those factors exceed 1.
            textInRectangle.RectWidthScreen = size.Width * GraphicSymbol.CREATE_TEXT_WIDTH_OFFSET_FACTOR;
            textInRectangle.RectHeightScreen = size.Height * GraphicSymbol.CREATE_TEXT_HEIGHT_OFFSET_FACTOR;

            //用左上角坐标组成矩形
            outlineRect.Geometry = outlineRect.AddBoundingBox4TextToLeftTopPoint(mapPoint,
                textInRectangle.RectWidthScreen, textInRectangle.RectHeightScreen);
            #endregion

            #region 添加到文字图形层
            // Text created here always goes to the element overlay, whatever overlay the given
            // outline lives on.
            GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
            outlineRect.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            outlineRect.Attributes.Add("GeometryType", GeometryTypeEnum.TextInRectangle.ToString());
            outlineRect.Attributes.Add("TextInRectangle", textInRectangle);
            outlineRect.Attributes.Add("TextInRectangleGuid", textInRectangle.GuidStr);

            textGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            textGraphic.Attributes.Add("GeometryType", GeometryTypeEnum.TextInRectangle.ToString());
            textGraphic.Attributes.Add("TextInRectangle", textInRectangle);
            textGraphic.Attributes.Add("TextInRectangleGuid", textInRectangle.GuidStr);

            List<Graphic> graphicsList = new List<Graphic>();
            graphicsList.Add(outlineRect);
            graphicsList.Add(textGraphic);

            GraphicsUtil.AddGraphicsToGraphicsOverlay(graphicsOverlay, graphicsList);
            _pThematicMapViewModel.GetGraphicCollectionList().AddRange(graphicsList);
            #endregion

            // The new text becomes the source of the default font size for the next call.
            LastAddedText = textInRectangle;
        }

        /// <summary>
        /// Reopens the text dialog on the existing text symbol of the element this graphic belongs
        /// to. UpdateToShowText runs only when the dialog returns OK; a graphic whose
        /// TextInRectangle attribute is null is ignored.
        /// </summary>
        internal void EditTextInRectangle(Graphic graphic)
        {
            if (graphic.Attributes["TextInRectangle"] != null)
            {
                TextInRectangle textInRectangle = (TextInRectangle)graphic.Attributes["TextInRectangle"];
                var textGraphic = textInRectangle.TextGraphic;
                TextSymbol textSymbol = textGraphic.Symbol as TextSymbol;

                bool showed = ShowTextDialog(textSymbol);
                if (!showed) return;
                textInRectangle.UpdateToShowText(textSymbol);
            }
        }

        /// <summary>
        /// Shows the text dialog modally over the main window and returns true only when
        /// DialogResult is true. A null symbol gives false without opening any dialog.
        /// </summary>
        internal bool ShowTextDialog(TextSymbol textSymbol)
        {
            bool result = false;
            if (textSymbol != null)
            {
                TextInputDialog textInputDialog = new TextInputDialog(textSymbol) { Owner = Application.Current.MainWindow };
                textInputDialog.InputTextBox.Focus();
                var dResult = textInputDialog.ShowDialog(); //窗体显示方式为模态，父窗体不可用
                if (dResult ?? false) result = true;
            }

            return result;
        }

        /// <summary>
        /// Frames a picture marker graphic with an outline rectangle and links the two through one
        /// SymbolInRectangle. A null polygon means the frame is built around the point from the
        /// symbol's width and height; otherwise the given polygon is used as the frame. The frame
        /// always goes into the caller's list; outside a restore it also goes straight onto the
        /// overlay and into the collection. The picture graphic itself is not added anywhere here.
        /// </summary>
        internal SymbolInRectangle AddSymbolInRectangle(Graphic pictureGraphic, Polygon polygon, string groupKey, bool isRestore,
            List<Graphic> graphics, GraphicsOverlay graphicsOverlay)
        {
            // Casting a null geometry or symbol yields null, which the check below catches; a
            // geometry or symbol of another type throws instead.
            MapPoint mapPoint = (MapPoint)pictureGraphic.Geometry;
            PictureMarkerSymbol pictureMarkerSymbol = (PictureMarkerSymbol)pictureGraphic.Symbol;

            if (mapPoint == null || pictureMarkerSymbol == null) return null;
            SymbolInRectangle symbolInRectangle = new SymbolInRectangle(this);
            OutlineGraphic outlineGraphic = new OutlineGraphic(this);

            if (polygon == null)
            {
                //由符号创建外接矩形几何图形，加入GraphicsOverlay
                outlineGraphic.Geometry = outlineGraphic.AddBoundingBox4Symbol(mapPoint, pictureMarkerSymbol.Width, pictureMarkerSymbol.Height);
            }
            else
            {
                //使用矩形裁剪图符号
                outlineGraphic.Geometry = polygon;
            }

            symbolInRectangle.RectGraphic = outlineGraphic;
            symbolInRectangle.PictureGraphic = pictureGraphic;
            Size result = _pThematicMapViewModel.GetScreenWidthAndHeight(((Graphic)outlineGraphic).Geometry, _pThematicMapViewModel.PThematicMapContent);
            // When either screen dimension comes back as exactly 0.00001, null is returned before
            // any attribute or list is touched.
            if (result.Width == 0.00001 || result.Height == 0.00001)
            {
                return null;
            }

            symbolInRectangle.RectWidthScreen = result.Width;
            symbolInRectangle.RectHeightScreen = result.Height;

            outlineGraphic.Attributes.Add("GraphicsOverlayId", graphicsOverlay.ID);
            outlineGraphic.Attributes.Add("GeometryType", GeometryTypeEnum.SymbolInRectangle.ToString());
            outlineGraphic.Attributes.Add("SymbolInRectangle", symbolInRectangle);
            outlineGraphic.Attributes.Add("SymbolInRectangleGuid", symbolInRectangle.GuidStr);
            // The frame copies the picture's symbol id and icon file name, so the picture graphic
            // must already carry both attributes.
            outlineGraphic.Attributes.Add("SymbolGraphicId", pictureGraphic.Attributes["SymbolGraphicId"].ToString());
            outlineGraphic.Attributes.Add("IconFileName", pictureGraphic.Attributes["IconFileName"].ToString());

            pictureGraphic.Attributes.Add("SymbolInRectangle", symbolInRectangle);
            pictureGraphic.Attributes.Add("SymbolInRectangleGuid", symbolInRectangle.GuidStr);

            graphics.Add(outlineGraphic);
            // During a restore the caller adds the graphics to the overlay itself, so only the
            // list is filled here.
            if (!isRestore)
            {
                graphicsOverlay.Graphics.Add(outlineGraphic);
                _pThematicMapViewModel.GetGraphicCollectionList()?.Add(outlineGraphic);
            }
            TryAddGraphicToGroupBoxList(groupKey, outlineGraphic);
            // The next symbol starts at this frame's screen size through GetLastAddedSymbolSize.
            LastAddedSymbol = symbolInRectangle;
            return symbolInRectangle;
        }

        /// <summary>
        /// Default on-screen size for a new symbol: 42 by 42, or the last symbol's frame as it
        /// measures on screen now. Both stored screen sizes must exceed 0.1 first. A match also
        /// writes the fresh measurement back into the last symbol, so the size follows the current
        /// map scale.
        /// </summary>
        internal Size GetLastAddedSymbolSize()
        {
            Size result = new Size(42, 42);

            SymbolInRectangle lastAddedSymbol = LastAddedSymbol;
            if (lastAddedSymbol != null && lastAddedSymbol.RectGraphic != null &&
                lastAddedSymbol.RectGraphic.Geometry != null && lastAddedSymbol.RectWidthScreen > 0.1
                && lastAddedSymbol.RectHeightScreen > 0.1)
            {
                Size screenWidthAndHeight = _pThematicMapViewModel.GetScreenWidthAndHeight(lastAddedSymbol.RectGraphic.Geometry, _pThematicMapViewModel.PThematicMapContent);
                if (screenWidthAndHeight.Width == 0.00001 || screenWidthAndHeight.Height == 0.00001)
                {
                    return result;
                }

                lastAddedSymbol.RectWidthScreen = screenWidthAndHeight.Width;
                lastAddedSymbol.RectHeightScreen = screenWidthAndHeight.Height;
                result = new System.Windows.Size(lastAddedSymbol.RectWidthScreen, lastAddedSymbol.RectHeightScreen);
            }
            return result;
        }
    }
}
