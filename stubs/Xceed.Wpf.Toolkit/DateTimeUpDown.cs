// Plain stand-in for Xceed WPF Toolkit's DateTimeUpDown: a WPF Control holding its display format.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimeUpDown : Control
    {
        public DateTimeFormat Format { get; set; }
    }
}
