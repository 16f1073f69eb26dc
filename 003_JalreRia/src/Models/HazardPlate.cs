/*
 * Models a two-part hazard plate drawn on the thematic map as an upper and a lower element, each a
 * rectangle graphic with a centered text graphic showing its NumberText. After the outline is
 * edited, UpdateHazardPlateAfterEdit splits the outline's extent into two equal halves and moves
 * both elements' graphics into them. It records the upper half's on-screen size and then calls
 * UpdateHazardPlateTextFontSize, which gives both texts one shared font size that fits.
 * UpdateAttributeHazardPlate stores a plate reference in all four element graphics under the key
 * "HazardPlate".
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using System;
using System.Linq;
using JalreRia.ViewModels;
using System.Windows;
using JalreRia.Helpers;

namespace JalreRia.Models
{
    public class HazardPlate
    {
        /// <summary>
        /// Supplies rectangle geometry and the spatial reference for the end point and the split
        /// points.
        /// </summary>
        private GraphicModel _graphicModel = null;
        /// <summary>
        /// Supplies the start point's spatial reference and converts map geometry to a screen size.
        /// </summary>
        private PThematicMapViewModel _pThematicMapViewModel = null;

        public HazardPlateElement UpperElement
        {
            get;
            set;
        }

        public HazardPlateElement LowerElement
        {
            get;
            set;
        }

        public string GuidStr
        {
            get;
            set;
        }

        /// <summary>
        /// Starting size for fitting the upper text; it is overwritten with the fitted size
        /// whenever fitting gives a positive value.
        /// </summary>
        public double FontSize
        {
            get;
            set;
        }

        /// <summary>
        /// Screen size of the upper half, set by UpdateHazardPlateAfterEdit and used for both
        /// halves when fitting text.
        /// </summary>
        public double RectWidthScreen
        {
            get;
            set;
        }

        public double RectHeightScreen
        {
            get;
            set;
        }

        public MapPoint StartPoint
        {
            get;
            set;
        }

        public MapPoint EndPoint
        {
            get;
            set;
        }

        public OutlineGraphic BoundingBoxGraphic
        {
            get;
            set;
        }

        internal HazardPlate(GraphicModel graphicModel, PThematicMapViewModel pThematicMapViewModel)
        {
            _graphicModel = graphicModel;
            _pThematicMapViewModel = pThematicMapViewModel;
            // Each instance gets a new GUID string as its identifier.
            GuidStr = Guid.NewGuid().ToString();
        }

        internal void UpdateAttributeHazardPlate(HazardPlate changedHazardPlate)
        {
            UpperElement.UpdateAttributeHazardPlate(changedHazardPlate);
            LowerElement.UpdateAttributeHazardPlate(changedHazardPlate);
        }

        internal void UpdateHazardPlateTextFontSize()
        {
            TextSymbol upperTextSymbol = UpperElement.TextGraphic.Symbol as TextSymbol;
            upperTextSymbol.Text = UpperElement.NumberText;

            TextSymbol lowerTextSymbol = LowerElement.TextGraphic.Symbol as TextSymbol;
            lowerTextSymbol.Text = LowerElement.NumberText;

            // Halves smaller on screen than the text minimums get MIN_FONT_SIZE without fitting,
            // and FontSize itself is left unchanged.
            if (RectWidthScreen >= GraphicSymbol.TEXT_MIN_WIDTH && RectHeightScreen >= GraphicSymbol.TEXT_MIN_HEIGHT)
            {
                double fontSizeToFillRect = 0;
                double textSizeToFillRectUpper = 0;

                if (!String.IsNullOrWhiteSpace(UpperElement.NumberText))
                {
                    // The fitting box is reduced by 8 in width and 5 in height as padding; e.g. a
                    // 100 x 40 half fits the text into 92 x 35.
                    textSizeToFillRectUpper = GraphicSymbol.GetFontSizeToFillRectangle(UpperElement.NumberText, FontSize, RectWidthScreen - 8, RectHeightScreen - 5);
                    fontSizeToFillRect = textSizeToFillRectUpper;
                }

                double textSizeToFillRectLower = 0;
                if (!String.IsNullOrWhiteSpace(LowerElement.NumberText))
                {
                    double tempFontSize = FontSize;
                    // The lower text starts from the upper's fitted size if there is one, and the
                    // smaller result wins so both lines share one size; e.g. upper 18 and lower 14
                    // gives 14 for both.
                    if (textSizeToFillRectUpper > 0) { tempFontSize = textSizeToFillRectUpper; }
                    textSizeToFillRectLower = GraphicSymbol.GetFontSizeToFillRectangle(LowerElement.NumberText, tempFontSize, RectWidthScreen - 8, RectHeightScreen - 5);
                    fontSizeToFillRect = textSizeToFillRectLower;

                    if (textSizeToFillRectUpper > 0 && textSizeToFillRectLower > 0)
                    {
                        fontSizeToFillRect = Math.Min(textSizeToFillRectUpper, textSizeToFillRectLower);
                    }
                }

                // Zero means both texts were empty or whitespace, or fitting gave no positive
                // size, so the minimum font is used.
                if (fontSizeToFillRect > 0)
                {
                    FontSize = fontSizeToFillRect;
                    upperTextSymbol.Font.FontSize = fontSizeToFillRect;
                    lowerTextSymbol.Font.FontSize = fontSizeToFillRect;
                    return;
                }
                else
                {
                    upperTextSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;
                    lowerTextSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;
                    return;
                }
            }
            else
            {
                // Zu klein
                upperTextSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;
                lowerTextSymbol.Font.FontSize = GraphicSymbol.MIN_FONT_SIZE;
                return;
            }
        }

        internal void UpdateHazardPlateAfterEdit(OutlineGraphic outlineGraphic)
        {
            OutlineGraphic upperRectGraphic = UpperElement.RectGraphic;
            Graphic upperTextGraphic = UpperElement.TextGraphic;
            TextSymbol upperTextSymbol = upperTextGraphic.Symbol as TextSymbol;
            upperTextSymbol.Text = UpperElement.NumberText;

            OutlineGraphic lowerRectGraphic = LowerElement.RectGraphic;
            Graphic lowerTextGraphic = LowerElement.TextGraphic;
            TextSymbol lowerTextSymbol = lowerTextGraphic.Symbol as TextSymbol;
            lowerTextSymbol.Text = LowerElement.NumberText;

            // Only the bounding extent of the edited outline is used, so the plate is rebuilt as
            // an axis-aligned box.
            Envelope outlineExtent = outlineGraphic.Geometry.Extent;

            #region Startpunkt liegt immer links oben

            // The start point is the top-left corner and the end point the bottom-right corner of
            // that extent.
            MapPoint sPoint = new MapPoint(outlineExtent.XMin, outlineExtent.YMax, _pThematicMapViewModel.GetSpatialReference());
            MapPoint ePoint = new MapPoint(outlineExtent.XMax, outlineExtent.YMin, _graphicModel.GetSpatialReference());

            StartPoint = sPoint;
            EndPoint = ePoint;
            #endregion

            // distY is negative because ePoint is the lower corner; e.g. YMax 100 and YMin 40 give
            // distY -30, so upperEndPoint.Y = 40 + 30 = 70, the vertical middle.
            double distY = (ePoint.Y - sPoint.Y) / 2;

            MapPoint upperEndPoint = new MapPoint(ePoint.X, ePoint.Y - distY, _graphicModel.GetSpatialReference());
            Geometry upperRect = _graphicModel.GetRectangle(sPoint, upperEndPoint);
            MapPoint upperRectCenter = (upperRect.Extent.GetCenter());

            upperRectGraphic.Geometry = upperRect;
            upperTextGraphic.Geometry = upperRectCenter;

            Size upperRectSize = _pThematicMapViewModel.GetScreenWidthAndHeight(upperRect, _pThematicMapViewModel.PThematicMapContent);
            double upperRectScreenWidth = upperRectSize.Width;
            double upperRectScreenHeight = upperRectSize.Height;

            // The lower half runs from the left edge at the split line down to the bottom-right
            // corner.
            MapPoint lowerStartPoint = new MapPoint(sPoint.X, upperEndPoint.Y, _graphicModel.GetSpatialReference());
            Polygon lowerRect = _graphicModel.GetRectangle(lowerStartPoint, ePoint);
            MapPoint lowerRectCenter = lowerRect.Extent.GetCenter();

            lowerRectGraphic.Geometry = lowerRect;
            lowerTextGraphic.Geometry = lowerRectCenter;

            // When either screen dimension equals exactly 0.00001, the geometries have already
            // moved, but the stored screen size and the font sizes are not updated.
            if (upperRectSize.Width == 0.00001 || upperRectSize.Height == 0.00001) { return; }
            RectWidthScreen = upperRectScreenWidth;
            RectHeightScreen = upperRectScreenHeight;

            UpdateHazardPlateTextFontSize();
        }
    }

    public class HazardPlateElement
    {
        private bool _isUpperElement = false;

        public OutlineGraphic RectGraphic
        {
            get;
            set;
        }

        public Graphic TextGraphic
        {
            get;
            set;
        }

        public bool IsUpperElement
        {
            get { return _isUpperElement; }
            set { _isUpperElement = value; }
        }

        public string NumberText
        {
            get;
            set;
        }

        internal HazardPlateElement(string text)
        {
            this.NumberText = text;
        }

        internal void UpdateAttributeHazardPlate(HazardPlate changedHazardPlate)
        {
            // Both graphics carry the plate under the key "HazardPlate", so code holding either
            // graphic can reach the whole plate.
            RectGraphic.Attributes["HazardPlate"] = changedHazardPlate;
            TextGraphic.Attributes["HazardPlate"] = changedHazardPlate;
        }
    }
}
