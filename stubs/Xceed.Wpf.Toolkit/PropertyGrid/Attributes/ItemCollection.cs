// Plain stand-in for Xceed WPF Toolkit's ItemCollection: choices with their display names.
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    public class ItemCollection : List<KeyValuePair<object, string>>
    {
        public void Add(object value)
        {
            Add(value, value?.ToString());
        }

        public void Add(object value, string displayName)
        {
            base.Add(new KeyValuePair<object, string>(value, displayName));
        }
    }
}
