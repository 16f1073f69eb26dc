// Plain stand-in for Fluent.Ribbon's ColorGallery: a WPF Control holding a selected colour.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fluent
{
    public class ColorGallery : Control
    {
        public event RoutedEventHandler SelectedColorChanged;

        public Color? SelectedColor { get; set; }
    }
}
