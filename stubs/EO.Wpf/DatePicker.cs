// Plain stand-in for EO.Wpf's DatePicker: a WPF DatePicker.
namespace EO.Wpf
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }
}
