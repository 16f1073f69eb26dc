// Stand-in for Esri ArcGIS Runtime 10.2 (graphics): a graphic holds its geometry, symbol and
// attributes; collections hold the graphics they are given.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Symbology;

namespace Esri.ArcGISRuntime.Layers
{
    public class Graphic : Feature
    {
        public Graphic()
        {
        }

        public Graphic(Geometry.Geometry geometry, Symbol symbol)
        {
            Geometry = geometry;
            Symbol = symbol;
        }

        public Symbol Symbol { get; set; }

        /// <summary>
        /// Setting this only stores the flag; nothing here draws the selection highlight that the
        /// Runtime's graphics layer shows for a selected graphic.
        /// </summary>
        public bool IsSelected { get; set; }

        public bool IsVisible { get; set; } = true;

        public int ZIndex { get; set; }
    }

    public class GraphicCollection : ObservableCollection<Graphic>
    {
        public void AddRange(IEnumerable<Graphic> graphics)
        {
            foreach (var graphic in graphics)
            {
                Add(graphic);
            }
        }
    }

    public class AttributeLabelClass
    {
        public string TextExpression { get; set; }

        public TextSymbol Symbol { get; set; }

        public bool IsWordWrapEnabled { get; set; }

        public int WordWrapLength { get; set; }

        public bool IsVisible { get; set; }

        public string WhereClause { get; set; }
    }

    public class AttributeLabelClassCollection : Collection<AttributeLabelClass>
    {
    }

    public class LabelProperties
    {
        public AttributeLabelClassCollection LabelClasses { get; } = new AttributeLabelClassCollection();
    }
}
