/*
 * Keeps a text graphic sized and placed inside a rectangular outline graphic on the map, using
 * GraphicModel for geometry and GraphicSymbol for measuring text and choosing font sizes. The
 * stored screen width and height drive the font choice. ChangeTextFontSizeToFillRectangle fits the
 * font to them, and if the measured text still overflows, UpdateToShowText grows and re-rotates
 * the rectangle around its left-top vertex. After the rectangle is edited,
 * UpdateTextAfterEditRectGraphic first rewrites its vertex order in CheckVertex, then re-reads
 * width, height and angle, moves the text and refits it. ChangeTextFontSizeAfterZoom moves and
 * refits the text but never resizes the rectangle.
 */
using System.Linq;
using System.Windows;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using JalreRia.Helpers;

namespace JalreRia.Models
{
    public class TextInRectangle
    {
        /// <summary>
        /// Supplies every geometry helper used here: vertex tuples, angles, rotation, and rectangle
        /// and polygon construction.
        /// </summary>
        GraphicModel _graphicModel;
        /// <summary>
        /// Set to a fresh GUID string in the constructor, so each instance gets its own value.
        /// </summary>
        public string GuidStr { get; set; }
        /// <summary>
        /// The size that the fitting code compares with TEXT_MIN_WIDTH/HEIGHT and passes to
        /// GetFontSizeToFillRectangle. It is taken from the box tuple after an edit, or from the
        /// padded text size after UpdateToShowText.
        /// </summary>
        public double RectWidthScreen { get; set; }
        public double RectHeightScreen { get; set; }
        /// <summary>
        /// Not set by the constructor; callers must assign both graphics before any other method
        /// runs. The methods cast TextGraphic.Symbol to TextSymbol.
        /// </summary>
        public OutlineGraphic RectGraphic { get; set; }
        public Graphic TextGraphic { get; set; }
        public string SymbolText { get; set; }
        /// <summary>
        /// Changes only when a fit succeeds. The minimum-size fallback changes the symbol's font
        /// but leaves this value, which is passed back into GetFontSizeToFillRectangle on the next
        /// fit.
        /// </summary>
        public double FontSize { get; set; }

        internal TextInRectangle(GraphicModel graphicModel, string text)
        {
            _graphicModel = graphicModel;

            GuidStr = System.Guid.NewGuid().ToString();

            SymbolText = text;
        }

        /// <summary>
        /// The size must be strictly above both minimums and the text non-blank, otherwise the
        /// symbol falls back to MIN_FONT_SIZE. Any positive result from GetFontSizeToFillRectangle
        /// is accepted.
        /// </summary>
        internal void ChangeTextFontSizeToFillRectangle()
        {
            var textSymbol = (Esri.ArcGISRuntime.Symbology.TextSymbol)TextGraphic.Symbol;
            if (RectWidthScreen > GraphicSymbol.TEXT_MIN_WIDTH && RectHeightScreen > GraphicSymbol.TEXT_MIN_HEIGHT)
            {
                double newFS = 0;
                if (!string.IsNullOrWhiteSpace(this.SymbolText)) {
                    newFS = GraphicSymbol.GetFontSizeToFillRectangle(this.SymbolText, this.FontSize, this.RectWidthScreen, this.RectHeightScreen);
                }
                if (newFS > 0)
                {
                    this.FontSize = newFS;
                    textSymbol.Font.FontSize = newFS;
                }
                else
                {
                    // 矩形内に文字を表示できない場合は、最小サイズの文字を表示に目立たなく表示
                    textSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;
                }
            }
            else
            {
                // 矩形内に文字を表示できない場合は、最小サイズの文字を表示に目立たなく表示
                textSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;
            }

            // Measures at whatever size was just applied, fallback included, so even minimum-size
            // text that overflows the padded bounds makes UpdateToShowText enlarge the rectangle.
            Size textSize = GraphicSymbol.MeasureText(textSymbol.Text, textSymbol.Font.FontSize);
            if (textSize.Width * GraphicSymbol.TEXT_WIDTH_OFFSET_FACTOR > RectWidthScreen || textSize.Height * GraphicSymbol.TEXT_HEIGHT_OFFSET_FACTOR > RectHeightScreen) // 矩形から文字がはみ出す場合
            {
                // 矩形を文字サイズに合わせてサイズ変更
                UpdateToShowText(textSymbol);
            }

        }
        /// <summary>
        /// Unlike the method above, the size bounds are inclusive, a fitted size must exceed 1
        /// rather than 0, the symbol text is reset from SymbolText, and overflowing text does not
        /// resize the rectangle.
        /// </summary>
        internal void ChangeTextFontSizeAfterZoom() 
        {
            // Re-anchors the text at the rectangle's left-top point from GraphicModel before the
            // font is refitted.
            MapPoint leftTopMapPoint = _graphicModel.GetLeftTopPointForText(this.RectGraphic);
            TextGraphic.Geometry = leftTopMapPoint;

            var textSymbol = (Esri.ArcGISRuntime.Symbology.TextSymbol)TextGraphic.Symbol;
            if (RectWidthScreen >= GraphicSymbol.TEXT_MIN_WIDTH && RectHeightScreen >= GraphicSymbol.TEXT_MIN_HEIGHT)
            {
                double newFS = 0;
                if (!string.IsNullOrWhiteSpace(this.SymbolText)) {
                    newFS = GraphicSymbol.GetFontSizeToFillRectangle(this.SymbolText, this.FontSize, this.RectWidthScreen, this.RectHeightScreen);
                }
                if (newFS > 1)
                {
                    this.FontSize = newFS;
                    textSymbol.Text = this.SymbolText;
                    textSymbol.Font.FontSize = newFS;
                }
                else
                {
                    // 矩形内に文字を表示できない場合は、最小サイズの文字を表示に目立たなく表示
                    textSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;   
                }
            }
            else
            {
                // 矩形内に文字を表示できない場合は、最小サイズの文字を表示に目立たなく表示
                textSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;
            }
        }

        /// <summary>
        /// Makes the padded text size the new box. The box is built from the left-top vertex,
        /// rotated by the old first edge's angle around that vertex, and stored as the new screen
        /// size.
        /// </summary>
        internal void UpdateToShowText(TextSymbol textSymbol)
        {
            // Items 1 and 2 give the edge used for the angle and item 3 the anchor. This path uses
            // GetOutlineBoxVertexTuple, while the edit path uses GetOutlineBoxVertexForText.
            var outlineBoxExtentVertex = _graphicModel.GetOutlineBoxVertexTuple(RectGraphic);
            MapPoint oriGinalvertex1 = outlineBoxExtentVertex.Item1;
            MapPoint oriGinalvertex2 = outlineBoxExtentVertex.Item2;
            MapPoint lefttopVertex = outlineBoxExtentVertex.Item3;

            double angle = _graphicModel.GetAngle(oriGinalvertex1, oriGinalvertex2);

            // Copied before the blank check, so blank text is still stored even though the
            // rectangle then stays unchanged.
            SymbolText = textSymbol.Text;
            // 文字にサイズに合わせてboxサイズ変更
            if (!string.IsNullOrWhiteSpace(textSymbol.Text))
            {
                Size textSize = GraphicSymbol.MeasureText(textSymbol.Text, textSymbol.Font.FontSize);
                if (textSize.Width > 0 && textSize.Height > 0              )
                {
                    // Padded by the CREATE_ factors, which are separate from the OFFSET factors
                    // used in the overflow test.
                    var boudingBox = RectGraphic.AddBoundingBox4TextToLeftTopPoint(lefttopVertex, textSize.Width * GraphicSymbol.CREATE_TEXT_WIDTH_OFFSET_FACTOR, textSize.Height * GraphicSymbol.CREATE_TEXT_HEIGHT_OFFSET_FACTOR);
                    // A null box leaves geometry and screen size untouched, but SymbolText has
                    // already been overwritten.
                    if (boudingBox == null)
                    {
                        return;
                    }
                    // Only the first part's points are rotated; the result replaces the whole
                    // geometry.
                    var points = boudingBox.Parts[0].GetPoints().ToList();
                    Polygon a_result = _graphicModel.RotateVerteicesToPolygon(points, angle, lefttopVertex);



                    RectGraphic.Geometry = a_result;
                    // 文字 + margin を含めて矩形を再定義定義
                    this.RectWidthScreen = textSize.Width * GraphicSymbol.CREATE_TEXT_WIDTH_OFFSET_FACTOR;
                    this.RectHeightScreen = textSize.Height * GraphicSymbol.CREATE_TEXT_HEIGHT_OFFSET_FACTOR;
                }
            }
        }
        /// <summary>
        /// Order after an edit: rewrite the vertex order, adopt the edited graphic, read box size
        /// and edge angle, move the text, refit the font, and only then set the text angle.
        /// </summary>
        internal void UpdateTextAfterEditRectGraphic(OutlineGraphic outlineGraphic, MapPoint oldCenter)
        {
            // Must run before the box tuple is read, because it may replace
            // outlineGraphic.Geometry with a rebuilt rectangle or a reordered polygon.
            CheckVertex(outlineGraphic, oldCenter);
            RectGraphic = outlineGraphic;
            var outlineBoxExtentVertex = _graphicModel.GetOutlineBoxVertexForText(outlineGraphic);
            MapPoint oriGinalvertex1 = outlineBoxExtentVertex.Item1;
            MapPoint oriGinalvertex2 = outlineBoxExtentVertex.Item2;
            MapPoint lefttopVertex = outlineBoxExtentVertex.Item3;
            double boxWidth = outlineBoxExtentVertex.Item5;
            double boxHeight = outlineBoxExtentVertex.Item6;

            double Angle = _graphicModel.GetAngle(oriGinalvertex1, oriGinalvertex2);

            this.RectWidthScreen = boxWidth;
            this.RectHeightScreen = boxHeight;

            TextGraphic.Geometry = lefttopVertex;
            var textSymbol = (Esri.ArcGISRuntime.Symbology.TextSymbol)TextGraphic.Symbol;
            // May call UpdateToShowText, which replaces this same graphic's geometry and the
            // screen size. The angle computed above is still applied afterwards.
            this.ChangeTextFontSizeToFillRectangle();
            textSymbol.Angle = Angle;
        }

        /// <summary>
        /// Needs a Polygon whose first part has at least four points. Any other geometry leaves
        /// polygon null, and a shorter part makes ElementAt throw.
        /// </summary>
        private void CheckVertex(OutlineGraphic outlineGraphic, MapPoint oldCenter)
        {
            var polygon = outlineGraphic.Geometry as Polygon;
            var extent = polygon.Extent;
            var centerMapPoint = extent.GetCenter();
            var points = polygon.Parts[0].GetPoints().ToList();


            bool Is_equal_X = GraphicsUtil.IsApproximatelyEqual(centerMapPoint.X, oldCenter.X, 0.01);
            bool Is_equal_Y = GraphicsUtil.IsApproximatelyEqual(centerMapPoint.Y, oldCenter.Y, 0.01);

            // If IsApproximatelyEqual, called with 0.01, reports the center unchanged in both X
            // and Y, the geometry is kept as it is.
            if (Is_equal_X && Is_equal_Y)
            {
                return;
            }
            // The first three cases need points 0 and 1 to have exactly equal Y, and they rebuild
            // the box with GetRectangle from two opposite corners. Example:
            // (10,5),(0,5),(0,0),(10,0) matches here because 10>0, 5==5 and 5>0, so GetRectangle
            // receives (0,5) and (10,0).
            if (points.ElementAt(0).X > points.ElementAt(1).X && points.ElementAt(0).Y == points.ElementAt(1).Y && points.ElementAt(0).Y > points.ElementAt(3).Y)
            {
                var leftBottomPoint = points.ElementAt(1);
                var rightTopPoint = points.ElementAt(3);
                var newResult = _graphicModel.GetRectangle(leftBottomPoint, rightTopPoint);
                outlineGraphic.Geometry = newResult;
            }
            else if (points.ElementAt(0).X < points.ElementAt(1).X && points.ElementAt(0).Y == points.ElementAt(1).Y && points.ElementAt(0).Y < points.ElementAt(3).Y)
            {
                // Mirrored in both X and Y from the first case, so corners 3 and 1 are passed.
                var leftBottomPoint = points.ElementAt(3);
                var rightTopPoint = points.ElementAt(1);
                var newResult = _graphicModel.GetRectangle(leftBottomPoint, rightTopPoint);
                outlineGraphic.Geometry = newResult;
            }
            else if (points.ElementAt(0).X > points.ElementAt(1).X && points.ElementAt(0).Y == points.ElementAt(1).Y && points.ElementAt(0).Y < points.ElementAt(3).Y)
            {
                // Point 0 is right of point 1 and below point 3, so corners 2 and 0 are passed.
                var leftBottomPoint = points.ElementAt(2);
                var rightTopPoint = points.ElementAt(0);
                var newResult = _graphicModel.GetRectangle(leftBottomPoint, rightTopPoint);
                outlineGraphic.Geometry = newResult;
            }
            else
            {
                // Otherwise the four points are permuted rather than rebuilt, which keeps their
                // coordinates. The first matching test picks the order, for example 1,0,3,2 when
                // point 0 is right of point 1 and point 1 is above point 2. Only four points are
                // copied.
                var newPointCollection = new PointCollection();
                if (points.ElementAt(0).X > points.ElementAt(1).X && points.ElementAt(1).Y > points.ElementAt(2).Y)
                {
                    newPointCollection.Add(points.ElementAt(1).X, points.ElementAt(1).Y);
                    newPointCollection.Add(points.ElementAt(0).X, points.ElementAt(0).Y);
                    newPointCollection.Add(points.ElementAt(3).X, points.ElementAt(3).Y);
                    newPointCollection.Add(points.ElementAt(2).X, points.ElementAt(2).Y);
                }
                else if (points.ElementAt(0).X > points.ElementAt(1).X && points.ElementAt(1).Y < points.ElementAt(2).Y)
                {
                    newPointCollection.Add(points.ElementAt(2).X, points.ElementAt(2).Y);
                    newPointCollection.Add(points.ElementAt(3).X, points.ElementAt(3).Y);
                    newPointCollection.Add(points.ElementAt(0).X, points.ElementAt(0).Y);
                    newPointCollection.Add(points.ElementAt(1).X, points.ElementAt(1).Y);
                }
                else if (points.ElementAt(0).X < points.ElementAt(1).X && points.ElementAt(0).Y < points.ElementAt(3).Y)
                {
                    newPointCollection.Add(points.ElementAt(3).X, points.ElementAt(3).Y);
                    newPointCollection.Add(points.ElementAt(2).X, points.ElementAt(2).Y);
                    newPointCollection.Add(points.ElementAt(1).X, points.ElementAt(1).Y);
                    newPointCollection.Add(points.ElementAt(0).X, points.ElementAt(0).Y);
                }
                else if (points.ElementAt(0).X < points.ElementAt(1).X && points.ElementAt(0).Y > points.ElementAt(3).Y)
                {
                    // This order matches the input, as does the final fallback.
                    newPointCollection.Add(points.ElementAt(0).X, points.ElementAt(0).Y);
                    newPointCollection.Add(points.ElementAt(1).X, points.ElementAt(1).Y);
                    newPointCollection.Add(points.ElementAt(2).X, points.ElementAt(2).Y);
                    newPointCollection.Add(points.ElementAt(3).X, points.ElementAt(3).Y);
                }
                else if (points.ElementAt(0).X > points.ElementAt(1).X && points.ElementAt(2).Y < points.ElementAt(3).Y)
                {
                    // With point 0 right of point 1, this test is reached when points 1 and 2
                    // share Y, because both strict orderings were handled above.
                    newPointCollection.Add(points.ElementAt(3).X, points.ElementAt(3).Y);
                    newPointCollection.Add(points.ElementAt(0).X, points.ElementAt(0).Y);
                    newPointCollection.Add(points.ElementAt(1).X, points.ElementAt(1).Y);
                    newPointCollection.Add(points.ElementAt(2).X, points.ElementAt(2).Y);
                }
                else
                {
                    newPointCollection.Add(points.ElementAt(0).X, points.ElementAt(0).Y);
                    newPointCollection.Add(points.ElementAt(1).X, points.ElementAt(1).Y);
                    newPointCollection.Add(points.ElementAt(2).X, points.ElementAt(2).Y);
                    newPointCollection.Add(points.ElementAt(3).X, points.ElementAt(3).Y);
                }
                // Replaces the edited graphic's geometry in place with a polygon built from the
                // reordered points.
                var newPolygon = _graphicModel.CreatePolygon(newPointCollection);
                outlineGraphic.Geometry = newPolygon;
            }
        }

    }
}
