// Plain stand-in for EO.Wpf's CircularScale: a WPF ItemsControl holding its range and needles.
using System.Windows.Controls;

namespace EO.Wpf.Gauge
{
    public class CircularScale : ItemsControl
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }
}
