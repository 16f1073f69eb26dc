// Small working replacement for Prism: the named values a navigation hands to its target.
using System.Collections.Generic;

namespace Prism.Regions
{
    public class NavigationParameters
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        /// <summary>The value stored under <paramref name="key"/>, or null when there is none.</summary>
        public object this[string key]
        {
            get
            {
                object value;
                _values.TryGetValue(key, out value);
                return value;
            }
        }
    }
}
