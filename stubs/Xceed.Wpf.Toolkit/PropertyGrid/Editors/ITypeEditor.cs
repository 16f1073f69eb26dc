// Plain stand-in for Xceed WPF Toolkit's ITypeEditor: makes the editor element for a property item.
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}
