// Plain stand-in for Xceed WPF Toolkit's PropertyItem: a WPF Control holding one property's value.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyItem : Control
    {
        public object Value { get; set; }

        public bool IsReadOnly { get; set; }
    }
}
