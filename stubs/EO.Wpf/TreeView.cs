// Plain stand-in for EO.Wpf's TreeView: a WPF TreeView.
namespace EO.Wpf
{
    public class TreeView : System.Windows.Controls.TreeView
    {
    }
}
