// Plain stand-in for EO.Wpf's ContextMenu: a WPF ContextMenu.
namespace EO.Wpf
{
    public class ContextMenu : System.Windows.Controls.ContextMenu
    {
    }
}
