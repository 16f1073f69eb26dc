// Plain stand-in for EO.Wpf's MenuItem: a WPF MenuItem.
namespace EO.Wpf
{
    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }
}
