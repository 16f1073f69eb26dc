// Plain stand-in for Fluent.Ribbon's StatusBarItem: a WPF StatusBarItem.
namespace Fluent
{
    public class StatusBarItem : System.Windows.Controls.Primitives.StatusBarItem
    {
    }
}
