// Plain stand-in for EO.Wpf's Needle: a WPF Control holding the value it points at.
using System.Windows.Controls;

namespace EO.Wpf.Gauge
{
    public class Needle : Control
    {
        public double Value { get; set; }
    }
}
