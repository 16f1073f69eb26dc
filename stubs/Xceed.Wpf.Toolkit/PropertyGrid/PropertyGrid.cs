// Plain stand-in for Xceed WPF Toolkit's PropertyGrid: a WPF Control holding the object it is given; it lists no properties.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid));

        public event EventHandler<PropertyValueChangedEventArgs> PropertyValueChanged;

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// The stand-in shows no property values, so there is nothing to read again.
        /// </summary>
        public void Update()
        {
        }
    }
}
