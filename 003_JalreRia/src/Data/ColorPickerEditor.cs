namespace JalreRia.Data
{
    /// <summary>
    /// Colour picker for a Color property in the property grid, bound two-way to the item's value
    /// unless the property is read-only.
    /// </summary>
    public class ColorPickerEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
    {
        public System.Windows.FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            Xceed.Wpf.Toolkit.ColorPicker colorPicker = new Xceed.Wpf.Toolkit.ColorPicker();

            var valueBinding = new System.Windows.Data.Binding("Value");
            valueBinding.Source = propertyItem;
            valueBinding.Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(colorPicker, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, valueBinding);

            return colorPicker;
        }
    }
}
