// Plain stand-in for EO.Wpf's CircularGauge: a WPF ItemsControl holding its scales.
using System.Windows.Controls;

namespace EO.Wpf.Gauge
{
    public class CircularGauge : ItemsControl
    {
    }
}
