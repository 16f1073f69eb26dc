// Stand-in for Esri ArcGIS Runtime 10.2 Toolkit (legend): a WPF control that holds the layers and
// the scale it is bound to; it draws no legend entries.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Esri.ArcGISRuntime.Layers;

namespace Esri.ArcGISRuntime.Toolkit.Controls
{
    public class Legend : Control
    {
        public static readonly DependencyProperty LayersProperty =
            DependencyProperty.Register(nameof(Layers), typeof(IEnumerable<Layer>), typeof(Legend));

        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(nameof(Scale), typeof(double), typeof(Legend));

        public IEnumerable<Layer> Layers
        {
            get { return (IEnumerable<Layer>)GetValue(LayersProperty); }
            set { SetValue(LayersProperty, value); }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
    }
}
