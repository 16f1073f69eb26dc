// Plain stand-in for Fluent.Ribbon's RibbonTabControl: a WPF TabControl of RibbonTabItems.
using System.Windows.Controls;

namespace Fluent
{
    public class RibbonTabControl : TabControl
    {
    }
}
