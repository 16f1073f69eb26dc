// Plain stand-in for Fluent.Ribbon's RibbonTabItem: a WPF TabItem.
using System.Windows.Controls;

namespace Fluent
{
    public class RibbonTabItem : TabItem
    {
    }
}
