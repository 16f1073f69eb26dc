// Plain stand-in for EO.Wpf's TabItem: a WPF TabItem.
namespace EO.Wpf
{
    public class TabItem : System.Windows.Controls.TabItem
    {
    }
}
