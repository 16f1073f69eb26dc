/*
 * Tracks a picture marker graphic placed inside an editable outline rectangle, along with related
 * text and info graphics, under its own GUID string. After the rectangle is edited, the graphic
 * model supplies the corner points, size and rotation. These values move, resize and rotate the
 * picture marker. Size changes can also be applied directly, and both paths keep RectWidthScreen
 * and RectHeightScreen equal to the symbol's size.
 */
using System;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using JalreRia.Helpers;

namespace JalreRia.Models
{
    public class SymbolInRectangle
    {
        public string GuidStr { get; set; }
        public double RectWidthScreen { get; set; }
        public double RectHeightScreen { get; set; }
        public OutlineGraphic RectGraphic { get; set; }
        public Graphic PictureGraphic { get; set; }
        public Graphic DamageAccountTextGraphic { get; set; }
        public Graphic InfoSymbolGraphic { get; set; }
        GraphicModel _graphicModel;
        internal SymbolInRectangle(GraphicModel graphicModel)
        {
            _graphicModel = graphicModel;
            // A new GUID string is assigned to each instance at construction.
            GuidStr = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Uses the first, second, fifth and sixth items of the graphic model's box tuple as
        /// bottom-left, bottom-right, width and height, and derives the rotation from the bottom
        /// edge. PictureGraphic must already carry a PictureMarkerSymbol, or the cast fails.
        /// </summary>
        internal void UpdateSymbolAfterEditRectGraphic(OutlineGraphic outlineGraphic)
        {
            var boxTuple = _graphicModel.GetOutlineBoxVertexTuple(outlineGraphic);
            var bottomLeft = boxTuple.Item1;
            var bottomRight = boxTuple.Item2;
            var width = boxTuple.Item5;
            var height = boxTuple.Item6;
            var angle = _graphicModel.GetAngle(bottomLeft, bottomRight);

            RectWidthScreen = width;
            RectHeightScreen = height;

            PictureGraphic.Geometry = bottomLeft;
            var infoSymbol = (PictureMarkerSymbol)PictureGraphic.Symbol;
            var currentAngle = infoSymbol.Angle;
            if (infoSymbol.Width != RectWidthScreen || infoSymbol.Height != RectHeightScreen)
            {
                infoSymbol.Width = RectWidthScreen;
                infoSymbol.Height = RectHeightScreen;
            }
            // A zero angle leaves the previous rotation in place instead of resetting it.
            if (angle != 0)
                infoSymbol.Angle = angle;

        }
        /// <summary>
        /// A size with both sides positive is applied. Any zero or negative side gives a 0.1 by 0.1
        /// symbol, so it shrinks to nearly invisible rather than taking an invalid size.
        /// </summary>
        internal void ChangeSymbolSize(Size symbolSize)
        {
            var infoSymbol = (PictureMarkerSymbol)PictureGraphic.Symbol;
            if (symbolSize.Width > 0 && symbolSize.Height > 0)
            {
                if (infoSymbol.Width != symbolSize.Width || infoSymbol.Height != symbolSize.Height)
                {
                    infoSymbol.Width = symbolSize.Width;
                    infoSymbol.Height = symbolSize.Height;
                }
            }
            else
            {

                infoSymbol.Width = 0.1;
                infoSymbol.Height = 0.1;
            }
            // The stored rectangle size is read back from the symbol so the two always agree.
            RectWidthScreen = infoSymbol.Width;
            RectHeightScreen = infoSymbol.Height;
        }
    }
}
