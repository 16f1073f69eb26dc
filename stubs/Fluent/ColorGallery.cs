// Plain stand-in for Fluent.Ribbon's ColorGallery: a WPF Control holding a selected colour.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fluent
{
    public class ColorGallery : Control
    {
        private Color? _selectedColor;

        public event RoutedEventHandler SelectedColorChanged;

        public Color? SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor == value)
                {
                    return;
                }
                _selectedColor = value;
                SelectedColorChanged?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
