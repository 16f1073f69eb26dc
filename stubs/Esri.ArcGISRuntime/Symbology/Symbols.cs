// Stand-in for Esri ArcGIS Runtime 10.2 (symbology): symbols and renderers only hold the values
// they are given; nothing draws them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Esri.ArcGISRuntime.Symbology
{
    public enum SimpleFillStyle
    {
        Solid,
        Null,
        Horizontal,
        Vertical,
        ForwardDiagonal,
        BackwardDiagonal,
        Cross,
        DiagonalCross
    }

    public enum SimpleLineStyle
    {
        Solid,
        Null,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }

    public enum SimpleMarkerStyle
    {
        Circle,
        Cross,
        Diamond,
        Square,
        Triangle,
        X
    }

    public enum HorizontalTextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalTextAlignment
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>
    /// Only Normal exists in this stub, while the Runtime's font style enumeration also offers
    /// values such as Italic.
    /// </summary>
    public enum SymbolFontStyle
    {
        Normal
    }

    /// <summary>
    /// Only Normal exists in this stub, while the Runtime's font weight enumeration also offers
    /// Bold.
    /// </summary>
    public enum SymbolFontWeight
    {
        Normal
    }

    public enum SymbolTextDecoration
    {
        None
    }

    public abstract class Symbol
    {
    }

    public abstract class MarkerSymbol : Symbol
    {
        public double Angle { get; set; }

        public double XOffset { get; set; }

        public double YOffset { get; set; }
    }

    /// <summary>A simple symbol: a colour and a style of its kind.</summary>
    public abstract class SimpleSymbol<TStyle> : Symbol
    {
        public Color Color { get; set; }

        public TStyle Style { get; set; }
    }

    /// <summary>
    /// This stub derives the marker from SimpleSymbol, not from MarkerSymbol as in the Runtime, so
    /// it has no Angle, XOffset or YOffset.
    /// </summary>
    public class SimpleMarkerSymbol : SimpleSymbol<SimpleMarkerStyle>
    {
        public double Size { get; set; }
    }

    public class PictureMarkerSymbol : MarkerSymbol
    {
        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>The image address is kept; the stand-in loads no image.</summary>
        internal Uri Source { get; private set; }

        /// <summary>
        /// The address is only stored and the task completes at once, whereas the Runtime loads the
        /// image and faults the task when it cannot be read.
        /// </summary>
        public Task SetSourceAsync(Uri uri)
        {
            Source = uri;
            return Task.FromResult(0);
        }
    }

    public class SimpleLineSymbol : SimpleSymbol<SimpleLineStyle>
    {
        public double Width { get; set; }
    }

    public class SimpleFillSymbol : SimpleSymbol<SimpleFillStyle>
    {
        public SimpleLineSymbol Outline { get; set; }
    }

    public class SymbolFont
    {
        public SymbolFont()
        {
        }

        public SymbolFont(string fontFamily, double fontSize)
        {
            FontFamily = fontFamily;
            FontSize = fontSize;
        }

        public string FontFamily { get; set; }

        public double FontSize { get; set; }

        public SymbolFontStyle FontStyle { get; set; }

        public SymbolFontWeight FontWeight { get; set; }

        public SymbolTextDecoration TextDecoration { get; set; }
    }

    public class TextSymbol : MarkerSymbol
    {
        public string Text { get; set; }

        public Color Color { get; set; }

        public Color BackgroundColor { get; set; }

        public Color BorderLineColor { get; set; }

        public double BorderLineSize { get; set; }

        public SymbolFont Font { get; set; } = new SymbolFont();

        public HorizontalTextAlignment HorizontalTextAlignment { get; set; }

        public VerticalTextAlignment VerticalTextAlignment { get; set; }
    }

    public class CompositeSymbol : Symbol
    {
        public IList<Symbol> Symbols { get; } = new List<Symbol>();
    }

    public abstract class Renderer
    {
    }

    public class SimpleRenderer : Renderer
    {
        public Symbol Symbol { get; set; }
    }
}
