// Plain stand-in for Xceed WPF Toolkit's CategoryOrderAttribute: the place of a category in the grid.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        public CategoryOrderAttribute(string name, int order)
        {
        }
    }
}
