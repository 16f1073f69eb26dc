// Plain stand-in for Fluent.Ribbon's BackstageTabItem: a WPF TabItem.
using System.Windows.Controls;

namespace Fluent
{
    public class BackstageTabItem : TabItem
    {
    }
}
