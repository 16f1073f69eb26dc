// Plain stand-in for Xceed WPF Toolkit's ItemCollection and Item: choices with their display names.
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    public class Item
    {
        public string DisplayName { get; set; }

        public object Value { get; set; }
    }

    public class ItemCollection : List<Item>
    {
        public void Add(object value)
        {
            Add(value, value?.ToString());
        }

        public void Add(object value, string displayName)
        {
            Add(new Item { DisplayName = displayName, Value = value });
        }
    }
}
