// Plain stand-in for Xceed WPF Toolkit's DateTimeUpDown: a WPF TextBox holding the time text and its display format.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimeUpDown : TextBox
    {
        public DateTimeFormat Format { get; set; }
    }
}
