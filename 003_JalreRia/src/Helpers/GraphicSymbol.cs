/*
 * Builds ArcGIS Runtime symbols for drawn shapes, lines, points and text, and works out font sizes
 * so that text fits a given rectangle. The instance getters all read the same FillColor, FillStyle
 * and LineSize state, so callers set those properties before asking for a symbol; the static
 * getters use fixed colours and styles instead. The font-size methods measure text with WPF
 * FormattedText in the same Verdana face the text symbols use, and step the size by whole points.
 * The rectangle fitters first grow or shrink against width and height together, then refine with
 * the width helper, whose result caps the height helper. The label methods build one
 * AttributeLabelClass per text graphic and swap it on an overlay when its font size changes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;

namespace JalreRia.Helpers
{
    class GraphicSymbol
    {
        #region Constants

        /// <summary>
        /// Shared by the text symbols and by every measuring call, so measured sizes match the font
        /// the map actually draws.
        /// </summary>
        internal const string FONT_FAMILY = "Verdana";
        /// <summary>
        /// Fallback size returned when a search would land on exactly 0 or when
        /// GetFontSizeToFillRectangle throws; it is the default result of
        /// GetFontSizeToFillRectangle2 for invalid input.
        /// </summary>
        internal const double MIN_FONT_SIZE = 0.031;
        /// <summary>
        /// Measured width and height are multiplied by these factors before comparing with the
        /// rectangle, leaving a margin; at 10 points a 100-unit-wide text counts as 110 wide.
        /// </summary>
        internal const double TEXT_WIDTH_OFFSET_FACTOR = 1.1;
        internal const double TEXT_HEIGHT_OFFSET_FACTOR = 1.05;
        internal const double CREATE_TEXT_WIDTH_OFFSET_FACTOR = 1.2;
        internal const double CREATE_TEXT_HEIGHT_OFFSET_FACTOR = 1.005;
        internal const double TEXT_MIN_WIDTH = 8;
        internal const double TEXT_MIN_HEIGHT = 5;
        private const double FONT_STEP_SIZE = 0.1;

        #endregion Constants

        #region Fields

        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used both as fill colour and as outline colour by the instance getters, so outline and
        /// fill of a shape always share one colour.
        /// </summary>
        private Color _fillColor;
        private SimpleFillStyle _fillStyle;
        /// <summary>
        /// Cast to double and used as the outline or line width; 0 gives a zero-width outline.
        /// </summary>
        private int _lineSize;

        #endregion Fields

        #region Properties

        internal Color FillColor
        {
            get { return _fillColor; }
            set { _fillColor = value; }
        }

        internal SimpleFillStyle FillStyle
        {
            get { return _fillStyle; }
            set { _fillStyle = value; }
        }

        internal int LineSize
        {
            get { return _lineSize; }
            set { _lineSize = value; }
        }

        #endregion Properties

        #region Constructor

        internal GraphicSymbol()
        {
        }

        #endregion Constructor

        #region Symbols

        /// <summary>
        /// Same recipe as the ellipse, rectangle, triangle and circle getters: a solid outline and
        /// a fill in FillColor, with FillStyle deciding how the interior is painted.
        /// </summary>
        internal SimpleFillSymbol GetPolygonSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = _fillStyle,
                Color = _fillColor,
                Outline = outline
            };

            return symbol;
        }

        /// <summary>
        /// Maps arcNumber 0 to 3 onto blue, red, orange and yellow; any other value keeps the
        /// yellow default, so arcNumber 7 gives yellow.
        /// </summary>
        internal SimpleFillSymbol GetPropagationClubSymbol(int arcNumber)
        {
            Color symbolColor = Colors.Yellow;

            if (arcNumber == 0)
            {
                symbolColor = Colors.Blue;
            }
            else if (arcNumber == 1)
            {
                symbolColor = Colors.Red;
            }
            else if (arcNumber == 2)
            {
                symbolColor = Colors.Orange;
            }
            else if (arcNumber == 3)
            {
                symbolColor = Colors.Yellow;
            }
            // Alpha 127 makes the colour roughly half transparent; since Color is a struct this
            // changes only the local copy, which then feeds both outline and fill.
            symbolColor.A = (byte)127;

            SimpleLineSymbol outline = new SimpleLineSymbol();
            outline.Color = symbolColor;
            outline.Style = SimpleLineStyle.Solid;
            outline.Width = 2.0;

            SimpleFillSymbol symbol = new SimpleFillSymbol();
            // Diagonal cross hatching lets the map under the area stay visible.
            symbol.Style = SimpleFillStyle.DiagonalCross;
            symbol.Color = symbolColor;
            symbol.Outline = outline;

            return symbol;
        }

        internal SimpleFillSymbol GetEllipseSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = _fillStyle,
                Color = _fillColor,
                Outline = outline
            };

            return symbol;
        }

        internal SimpleFillSymbol GetRectangleSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = _fillStyle,
                Color = _fillColor,
                Outline = outline
            };

            return symbol;
        }

        internal static SimpleFillSymbol GetOutlineSymbol(Color lineColor)
        {
            // lineColor is a struct passed by value, so lowering its alpha to 63 does not change
            // the caller's colour.
            lineColor.A = (byte)63;
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = lineColor,
                Style = SimpleLineStyle.Dot,
                Width = (double)3
            };

            // A Null fill style draws no interior, so only the dotted outline shows.
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = SimpleFillStyle.Null,
                Outline = outline
            };

            return symbol;
        }

        internal SimpleFillSymbol GetTriangleSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = _fillStyle,
                Color = _fillColor,
                Outline = outline
            };

            return symbol;
        }

        internal SimpleFillSymbol GetCircleSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = _fillStyle,
                Color = _fillColor,
                Outline = outline
            };

            return symbol;
        }

        internal SimpleFillSymbol GetArrowSymbol()
        {
            // Unlike the other shape getters no line Style is set here, so the outline keeps the
            // library's default style.
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Width = (double)_lineSize,
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = _fillStyle,
                Color = _fillColor,
                Outline = outline
            };

            return symbol;
        }

        internal SimpleLineSymbol GetPolylineSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };

            return outline;
        }

        internal SimpleLineSymbol GetLineSegmentSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };

            return outline;
        }

        internal SimpleLineSymbol GetEditLineSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = Colors.Red,
                Style = SimpleLineStyle.Solid,
                Width = 3,
            };

            return outline;
        }

        internal SimpleLineSymbol GetFreehandSymbol()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = _fillColor,
                Style = SimpleLineStyle.Solid,
                Width = (double)_lineSize
            };

            return outline;
        }

        internal SimpleMarkerSymbol GetPointSymbol(SimpleMarkerStyle style)
        {
            // Marker size is fixed at 12 regardless of LineSize; only colour and marker style
            // vary.
            SimpleMarkerSymbol symbol = new SimpleMarkerSymbol
            {
                Color = _fillColor,
                Style = style,
                Size = 12
            };

            return symbol;
        }

        internal TextSymbol GetTextSymbol(double fontSize)
        {
            // Black text on a white background, anchored right and bottom relative to the label
            // point.
            TextSymbol textSymbol = new TextSymbol
            {
                Color = Colors.Black,
                BackgroundColor = Colors.White,
                HorizontalTextAlignment = HorizontalTextAlignment.Right,
                VerticalTextAlignment = VerticalTextAlignment.Bottom
            };
            SymbolFont textSymbolFont = new SymbolFont
            {
                FontFamily = FONT_FAMILY,
                FontSize = fontSize,
                FontStyle = SymbolFontStyle.Normal,
                FontWeight = SymbolFontWeight.Normal,
                TextDecoration = SymbolTextDecoration.None
            };
            textSymbol.Font = textSymbolFont;

            return textSymbol;
        }

        /// <summary>
        /// Black 3-wide border around an opaque orange fill; FromRgb sets alpha to 255.
        /// </summary>
        internal static SimpleFillSymbol GetRectangleSymbolForHazardPlate()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = Colors.Black,
                Style = SimpleLineStyle.Solid,
                Width = 3
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = SimpleFillStyle.Solid,
                Color = Color.FromRgb(255, 128, 64),
                Outline = outline
            };

            return symbol;
        }

        internal static SimpleFillSymbol GetSymbolForRectGraphic()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = Colors.Black,
                Style = SimpleLineStyle.Solid,
                Width = 1
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = SimpleFillStyle.Solid,
                Color = Colors.White,
                Outline = outline
            };

            return symbol;
        }

        /// <summary>
        /// Outline and fill are both white, so the border cannot be told apart from the interior.
        /// </summary>
        internal static SimpleFillSymbol GetSymbolForTempRectGraphic()
        {
            SimpleLineSymbol outline = new SimpleLineSymbol
            {
                Color = Colors.White,
                Style = SimpleLineStyle.Solid,
                Width = 1
            };
            SimpleFillSymbol symbol = new SimpleFillSymbol
            {
                Style = SimpleFillStyle.Solid,
                Color = Colors.White,
                Outline = outline
            };

            return symbol;
        }

        /// <summary>
        /// With isHazardPlate the text is centred in both directions; otherwise it is anchored
        /// right and top.
        /// </summary>
        internal static TextSymbol GetTextSymbolInRectangle(double fontSize, bool isHazardPlate = false)
        {
            TextSymbol textSymbol = new TextSymbol();
            textSymbol.Color = Colors.Black;
            if (isHazardPlate == true)
            {
                textSymbol.HorizontalTextAlignment = HorizontalTextAlignment.Center;
                textSymbol.VerticalTextAlignment = VerticalTextAlignment.Middle;
            }
            else
            {
                textSymbol.HorizontalTextAlignment = HorizontalTextAlignment.Right;
                textSymbol.VerticalTextAlignment = VerticalTextAlignment.Top;
            }
            SymbolFont textSymbolFont = new SymbolFont();
            textSymbolFont.FontFamily = FONT_FAMILY;
            textSymbolFont.FontSize = fontSize;
            textSymbolFont.FontStyle = SymbolFontStyle.Normal;
            textSymbolFont.FontWeight = SymbolFontWeight.Normal;
            textSymbolFont.TextDecoration = SymbolTextDecoration.None;
            textSymbol.Font = textSymbolFont;

            return textSymbol;
        }

        #endregion Symbols

        #region Miscellaneous

        /// <summary>
        /// Holds one string and re-measures it at different sizes; TextSize stores the rounded size
        /// from MeasureText, so callers compare whole numbers.
        /// </summary>
        private class MeasureFormattedText
        {
            private string _text;

            public Size TextSize { get; set; }

            public MeasureFormattedText(string text)
            {
                _text = text;
            }

            public void MeasureTextSize(double fontSize)
            {
                TextSize = MeasureText(_text, fontSize);
            }
        }

        /// <summary>
        /// Rounds both dimensions to whole units; Math.Round uses round-half-to-even by default, so
        /// a width of 10.5 becomes 10 and 11.5 becomes 12.
        /// </summary>
        internal static Size MeasureText(string text, double fontSize)
        {
            Size textSize = MeasureTextSize(text, fontSize);
            return new Size(Math.Round(textSize.Width, 0), Math.Round(textSize.Height, 0));
        }

        /// <summary>
        /// FormattedText lays out the text left to right in the current culture with the Verdana
        /// face at fontSize and reports its extent in WPF device-independent units.
        /// </summary>
        internal static Size MeasureTextSize(string text, double fontSize)
        {
            var ft = new FormattedText(
                        text,
                        CultureInfo.CurrentCulture,
                        System.Windows.FlowDirection.LeftToRight,
                        new Typeface(new System.Windows.Media.FontFamily(FONT_FAMILY), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        fontSize,
                        Brushes.Black);
            return new Size(ft.Width, ft.Height);
        }

        /// <summary>
        /// Returns initialFontSize unchanged when any of the three numbers is 0 or negative, and
        /// MIN_FONT_SIZE if anything inside throws.
        /// </summary>
        internal static double GetFontSizeToFillRectangle(string text, double initialFontSize, double rectWidth, double rectHeight)
        {
            double fontSize = initialFontSize;
            try
            {
                if (rectWidth > 0 && rectHeight > 0 && initialFontSize > 0)
                {
                    double useFontSize = initialFontSize;
                    // One FormattedText is built at the starting size and then resized with
                    // SetFontSize, so the text and typeface are set up only once per call.
                    FormattedText ft = new FormattedText(
                        text,
                        CultureInfo.CurrentCulture,
                        System.Windows.FlowDirection.LeftToRight,
                        new Typeface(new System.Windows.Media.FontFamily(FONT_FAMILY), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        initialFontSize,
                        Brushes.Black);

                    // Grow branch: if the padded text fits strictly inside at the starting size,
                    // try larger sizes one point at a time.
                    if (ft.Width * TEXT_WIDTH_OFFSET_FACTOR < rectWidth && ft.Height * TEXT_HEIGHT_OFFSET_FACTOR < rectHeight)
                    {
                        useFontSize += 1;

                        // The condition stays true while growing, so the loop ends only at the
                        // break, on the first size that overflows; the step back returns the last
                        // size that fitted. Example: start 10, 11 fits, 12 overflows, result 11.
                        while (useFontSize > 0)
                        {
                            ft.SetFontSize(useFontSize);
                            if (ft.Width * TEXT_WIDTH_OFFSET_FACTOR <= rectWidth && ft.Height * TEXT_HEIGHT_OFFSET_FACTOR <= rectHeight)
                            {
                                useFontSize += 1;
                            }
                            else
                            {
                                useFontSize -= 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Shrink branch: a start of exactly 1 would give 0, so MIN_FONT_SIZE is
                        // tried instead.
                        useFontSize -= 1;
                        if (useFontSize == 0)
                        {
                            useFontSize = MIN_FONT_SIZE;
                        }

                        while (useFontSize > 0)
                        {
                            ft.SetFontSize(useFontSize);
                            // Keeps shrinking only while both width and height overflow, so it
                            // stops as soon as either dimension fits.
                            if (ft.Width * TEXT_WIDTH_OFFSET_FACTOR >= rectWidth && ft.Height * TEXT_HEIGHT_OFFSET_FACTOR >= rectHeight)
                            {
                                useFontSize -= 1;
                            }
                            else
                            {
                                // Refines the stopping size: the width search may go up by at most
                                // one point, and its result becomes the upper limit of the height
                                // search, so the final size satisfies the stricter of the two
                                // checks.
                                double editFontSize = GetFontSizeToFillWidth(text, useFontSize, rectWidth, (useFontSize + 1));
                                useFontSize = GetFontSizeToFillHeight(text, useFontSize, rectHeight, editFontSize);
                                break;
                            }
                        }
                    }
                    fontSize = useFontSize;
                }
            }
            catch (Exception)
            {
                fontSize = MIN_FONT_SIZE;
            }

            return fontSize;
        }

        /// <summary>
        /// Same search as GetFontSizeToFillRectangle, but measuring through MeasureFormattedText,
        /// so it compares rounded sizes; it has no exception handler and returns MIN_FONT_SIZE
        /// rather than the starting size for invalid input.
        /// </summary>
        internal static double GetFontSizeToFillRectangle2(string text, double initialFontSize, double rectWidth, double rectHeight)
        {
            double fontSize = MIN_FONT_SIZE;
            if (rectWidth > 0 && rectHeight > 0 && initialFontSize > 0)
            {
                double useFontSize = initialFontSize;
                GraphicSymbol.MeasureFormattedText measureFt = new GraphicSymbol.MeasureFormattedText(text);
                measureFt.MeasureTextSize(initialFontSize);
                if (measureFt.TextSize.Width * TEXT_WIDTH_OFFSET_FACTOR < rectWidth && measureFt.TextSize.Height * TEXT_HEIGHT_OFFSET_FACTOR < rectHeight)
                {
                    useFontSize += 1;

                    while (useFontSize > 0)
                    {
                        measureFt.MeasureTextSize(useFontSize);
                        if (measureFt.TextSize.Width * TEXT_WIDTH_OFFSET_FACTOR <= rectWidth && measureFt.TextSize.Height * TEXT_HEIGHT_OFFSET_FACTOR <= rectHeight)
                        {
                            useFontSize += 1;
                        }
                        else
                        {
                            useFontSize -= 1;
                            break;
                        }
                    }
                }
                else
                {
                    // A start of exactly 1 would give 0, so MIN_FONT_SIZE is used instead.
                    useFontSize -= 1;
                    if (useFontSize == 0)
                    {
                        useFontSize = MIN_FONT_SIZE;
                    }

                    while (useFontSize > 0)
                    {
                        measureFt.MeasureTextSize(useFontSize);
                        if (measureFt.TextSize.Width * TEXT_WIDTH_OFFSET_FACTOR >= rectWidth && measureFt.TextSize.Height * TEXT_HEIGHT_OFFSET_FACTOR >= rectHeight)
                        {
                            useFontSize -= 1;
                        }
                        else
                        {
                            // As in the first variant, width refinement with a one-point ceiling,
                            // then height refinement capped by the width result.
                            double editFontSize = GetFontSizeToFillWidth(text, useFontSize, rectWidth, (useFontSize + 1));
                            useFontSize = GetFontSizeToFillHeight(text, useFontSize, rectHeight, editFontSize);
                            break;
                        }
                    }
                }
                fontSize = useFontSize;
            }

            return fontSize;
        }

        /// <summary>
        /// Searches on width alone in one-point steps without going above maxFontSize; returns
        /// initialFontSize untouched when rectWidth or initialFontSize is not positive.
        /// </summary>
        internal static double GetFontSizeToFillWidth(string text, double initialFontSize, double rectWidth, double maxFontSize)
        {
            double fontSize = initialFontSize;
            double stepSize = 1;
            if (rectWidth > 0 && initialFontSize > 0)
            {
                double useFontSize = initialFontSize;
                FormattedText ft = new FormattedText(
                        text,
                        CultureInfo.CurrentCulture,
                        System.Windows.FlowDirection.LeftToRight,
                        new Typeface(new System.Windows.Media.FontFamily(FONT_FAMILY), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        initialFontSize,
                        Brushes.Black);

                if (ft.Width * TEXT_WIDTH_OFFSET_FACTOR < rectWidth)
                {
                    useFontSize += stepSize;
                    // When one step up already reaches the ceiling, the size drops back to the
                    // start so the loop re-measures from there. Example with start 8 and max 9
                    // where 8 fits: 9 equals max, back to 8; 8 fits, so 9; if 9 is too wide the
                    // result is 8, otherwise 10, later clamped to 9.
                    if (useFontSize == maxFontSize)
                    {
                        useFontSize -= stepSize;
                    }

                    while (useFontSize > 0 && useFontSize <= maxFontSize)
                    {
                        ft.SetFontSize(useFontSize);
                        if (ft.Width * TEXT_WIDTH_OFFSET_FACTOR > rectWidth)
                        {
                            useFontSize -= stepSize;
                            break;
                        }
                        else
                        {
                            useFontSize += stepSize;
                        }
                    }
                }
                else
                {
                    useFontSize -= stepSize;
                    if (useFontSize == 0)
                    {
                        useFontSize = MIN_FONT_SIZE;
                    }

                    // Shrinks one point at a time until the padded width fits strictly inside the
                    // rectangle.
                    while (useFontSize > 0 && useFontSize <= maxFontSize)
                    {
                        ft.SetFontSize(useFontSize);
                        if (ft.Width * TEXT_WIDTH_OFFSET_FACTOR < rectWidth)
                        {
                            break;
                        }
                        else
                        {
                            useFontSize -= stepSize;
                        }
                    }
                }
                // The grow loop can leave the size one step above the ceiling when the largest
                // size still fits; this clamp brings it back.
                if (useFontSize > maxFontSize)
                {
                    useFontSize = maxFontSize;
                }
                fontSize = useFontSize;
            }

            return fontSize;
        }

        /// <summary>
        /// Height version of the width search, with one difference: when initialFontSize is not
        /// positive or is already at or above maxFontSize, it returns maxFontSize. In the rectangle
        /// fitters this means a width result no larger than the current size is passed through
        /// unchanged.
        /// </summary>
        private static double GetFontSizeToFillHeight(string text, double initialFontSize, double rectHeight, double maxFontSize)
        {
            double fontSize = initialFontSize;
            double stepSize = 1;
            if (initialFontSize > 0 && initialFontSize < maxFontSize)
            {
                double useFontSize = initialFontSize;
                FormattedText ft = new FormattedText(
                        text,
                        CultureInfo.CurrentCulture,
                        System.Windows.FlowDirection.LeftToRight,
                        new Typeface(new System.Windows.Media.FontFamily(FONT_FAMILY), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        initialFontSize,
                        Brushes.Black);

                if (ft.Height * TEXT_HEIGHT_OFFSET_FACTOR < rectHeight)
                {
                    useFontSize += stepSize;
                    // Reaching the ceiling in one step restarts from the start size, as in the
                    // width search. Example with start 8 and max 9 where 8 fits: back to 8, then 9
                    // is tested; the result is 8 if 9 is too tall, otherwise 9 after the clamp.
                    if (useFontSize == maxFontSize)
                    {
                        useFontSize -= stepSize;
                    }

                    while (useFontSize > 0 && useFontSize <= maxFontSize)
                    {
                        ft.SetFontSize(useFontSize);
                        if (ft.Height * TEXT_HEIGHT_OFFSET_FACTOR > rectHeight)
                        {
                            useFontSize -= stepSize;
                            break;
                        }
                        else
                        {
                            useFontSize += stepSize;
                        }
                    }
                }
                else
                {
                    // A start of exactly 1 would give 0, so MIN_FONT_SIZE is tried instead.
                    useFontSize -= stepSize;
                    if (useFontSize == 0)
                    {
                        useFontSize = MIN_FONT_SIZE;
                    }

                    while (useFontSize > 0 && useFontSize <= maxFontSize)
                    {
                        ft.SetFontSize(useFontSize);
                        if (ft.Height * TEXT_HEIGHT_OFFSET_FACTOR < rectHeight)
                        {
                            break;
                        }
                        else
                        {
                            useFontSize -= stepSize;
                        }
                    }
                }
                // Keeps the result at or below the limit from the width search.
                if (useFontSize > maxFontSize)
                {
                    useFontSize = maxFontSize;
                }
                fontSize = useFontSize;
            }
            else
            {
                fontSize = maxFontSize;
            }

            return fontSize;
        }

        /// <summary>
        /// Each text graphic gets its own label class: the text comes from its GraphicLabel
        /// attribute and the where clause limits the class to graphics whose TextGraphicId equals
        /// the given id.
        /// </summary>
        internal AttributeLabelClass CreateLabelClass(string textGraphicId, double fontSize)
        {
            AttributeLabelClass labelClass = new AttributeLabelClass();
            labelClass.TextExpression = "[GraphicLabel]";
            labelClass.Symbol = GetTextSymbol(fontSize);
            labelClass.IsWordWrapEnabled = true;
            // Labels wrap after 20 characters rather than growing into one long line.
            labelClass.WordWrapLength = 20;
            labelClass.IsVisible = true;
            labelClass.WhereClause = "[TextGraphicId] ='" + textGraphicId + "'";

            return labelClass;
        }

        /// <summary>
        /// Changes a text graphic's font size by removing its label class from the overlay and
        /// adding a fresh one built by CreateLabelClass. Does nothing when the overlay or id is
        /// null, or when no class matches.
        /// </summary>
        internal void ReplaceLabelClass4Text(string textGraphicId, GraphicsOverlay graphicsOverlay, double fontSize)
        {
            try
            {
                if (graphicsOverlay != null && textGraphicId != null)
                {
                    AttributeLabelClassCollection labelClasses = graphicsOverlay.Labeling.LabelClasses;
                    AttributeLabelClass labelClass = null;
                    int labelClassIndex = -1;
                    for (int i = 0; i < labelClasses.Count; i++)
                    {
                        labelClass = labelClasses.ElementAt(i);
                        // Matches the first class whose where clause contains the id anywhere in
                        // its text, so the earliest match in collection order is the one replaced.
                        if (labelClass != null && labelClass.WhereClause.IndexOf(textGraphicId) > -1)
                        {
                            labelClassIndex = i;
                            break;
                        }
                    }
                    if (labelClassIndex > -1)
                    {
                        // The replacement is appended at the end of the collection rather than put
                        // back at the old index, so the order of the label classes changes.
                        labelClasses.RemoveAt(labelClassIndex);
                        AttributeLabelClass newLabelClass = CreateLabelClass(textGraphicId, fontSize);
                        graphicsOverlay.Labeling.LabelClasses.Add(newLabelClass);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a label class with a null where clause, is shown to the
                // user through ErrorMessage.Instance.Show with this method's name instead of being
                // thrown to the caller.
                ErrorMessage.Instance.Show("Der Text konnte nicht ersetzt werden.", "ReplaceLabelClass4Text", ex, null);
            }
        }

        #endregion
    }
}
