// Plain stand-in for Xceed WPF Toolkit's PropertyValueChangedEventArgs.
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyValueChangedEventArgs : RoutedEventArgs
    {
    }
}
