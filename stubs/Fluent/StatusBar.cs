// Plain stand-in for Fluent.Ribbon's StatusBar: a WPF StatusBar.
namespace Fluent
{
    public class StatusBar : System.Windows.Controls.Primitives.StatusBar
    {
    }
}
