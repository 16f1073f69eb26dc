// Plain stand-in for Xceed WPF Toolkit's PropertyOrderAttribute: the place of a property in its category.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
        }
    }
}
