// Plain stand-in for Xceed WPF Toolkit's ItemsSourceAttribute: names the IItemsSource that lists a property's choices.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ItemsSourceAttribute : Attribute
    {
        public ItemsSourceAttribute(Type type)
        {
        }
    }
}
