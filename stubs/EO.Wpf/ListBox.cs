// Plain stand-in for EO.Wpf's ListBox: a WPF ListBox.
namespace EO.Wpf
{
    public class ListBox : System.Windows.Controls.ListBox
    {
    }
}
