// Plain stand-in for Fluent.Ribbon's BackstageTabControl: a WPF TabControl.
using System.Windows.Controls;

namespace Fluent
{
    public class BackstageTabControl : TabControl
    {
    }
}
