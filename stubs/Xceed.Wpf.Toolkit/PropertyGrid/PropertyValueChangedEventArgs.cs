// Plain stand-in for Xceed WPF Toolkit's PropertyValueChangedEventArgs and its handler.
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

    public class PropertyValueChangedEventArgs : RoutedEventArgs
    {
    }
}
