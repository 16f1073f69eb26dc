// Plain stand-in for Xceed WPF Toolkit's IItemsSource: gives the choices for a property.
namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    public interface IItemsSource
    {
        ItemCollection GetValues();
    }
}
