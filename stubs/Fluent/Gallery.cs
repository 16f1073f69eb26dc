// Plain stand-in for Fluent.Ribbon's Gallery: a WPF ListBox with grouping and row settings.
using System.Windows.Controls;

namespace Fluent
{
    public class Gallery : ListBox
    {
        public string GroupBy { get; set; }

        public int MaxItemsInRow { get; set; }
    }
}
