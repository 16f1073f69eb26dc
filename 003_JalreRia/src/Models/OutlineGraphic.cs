using System;
using System.Windows;
using System.Windows.Media;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using JalreRia.Helpers;

namespace JalreRia.Models
{
    /// <summary>
    /// A rectangular frame on the map: the box of a text, a tactical symbol or a hazard plate, or
    /// the box around a group. Sizes are given in screen pixels of the current map view.
    /// </summary>
    public class OutlineGraphic : Graphic
    {
        private GraphicModel _graphicModel;

        private bool _isTransparent;

        public OutlineGraphic(GraphicModel graphicModel)
        {
            _graphicModel = graphicModel;
        }

        /// <summary>
        /// A group box is drawn with a blue outline while it is selected and stays invisible
        /// otherwise; setting the value replaces the symbol.
        /// </summary>
        public bool IsTransparent
        {
            get { return _isTransparent; }
            set
            {
                _isTransparent = value;
                if (value)
                {
                    Symbol = new SimpleFillSymbol { Style = SimpleFillStyle.Null, Outline = new SimpleLineSymbol { Color = Colors.Transparent } };
                }
                else
                {
                    Symbol = GraphicSymbol.GetOutlineSymbol(Colors.Blue);
                }
            }
        }

        /// <summary>
        /// The rectangle between two opposite corners, in map coordinates.
        /// </summary>
        public Polygon CreateGeometry(MapPoint leftTop, MapPoint rightBottom)
        {
            return _graphicModel.GetRectangle(leftTop, rightBottom);
        }

        /// <summary>
        /// A box of the given screen size whose left-top corner is the given point. Null without a
        /// point.
        /// </summary>
        public Polygon AddBoundingBox4TextToLeftTopPoint(MapPoint leftTop, double width, double height)
        {
            if (leftTop == null) return null;

            Point leftTopScreen = _graphicModel.ConvLocationToScreen(leftTop);
            MapPoint rightBottom = _graphicModel.ConvScreenToLocation(new Point(leftTopScreen.X + width, leftTopScreen.Y + height));
            return _graphicModel.GetRectangle(leftTop, rightBottom);
        }

        /// <summary>
        /// A box of the given screen size centred on the point of a picture symbol. Null without a
        /// point.
        /// </summary>
        public Polygon AddBoundingBox4Symbol(MapPoint center, double width, double height)
        {
            if (center == null) return null;

            Point centerScreen = _graphicModel.ConvLocationToScreen(center);
            MapPoint leftTop = _graphicModel.ConvScreenToLocation(new Point(centerScreen.X - width / 2, centerScreen.Y - height / 2));
            MapPoint rightBottom = _graphicModel.ConvScreenToLocation(new Point(centerScreen.X + width / 2, centerScreen.Y + height / 2));
            return _graphicModel.GetRectangle(leftTop, rightBottom);
        }

        /// <summary>
        /// Width and height of the box in screen pixels, measured along its edges so that a
        /// rotated box keeps its size; 0 and 0 when the box has no polygon.
        /// </summary>
        public Tuple<double, double> GetWidthAndHeightScreen()
        {
            var vertexTuple = _graphicModel.GetOutlineBoxVertexTuple(this);
            if (vertexTuple == null) return Tuple.Create(0.0, 0.0);

            return Tuple.Create(vertexTuple.Item5, vertexTuple.Item6);
        }
    }
}
