// Plain stand-in for Fluent.Ribbon's RibbonWindow: a WPF Window, no ribbon title bar.
using System.Windows;

namespace Fluent
{
    public class RibbonWindow : Window
    {
    }
}
