// Plain stand-in for EO.Wpf's TabControl: a WPF TabControl holding its overflow and drop-down settings.
namespace EO.Wpf
{
    public class TabControl : System.Windows.Controls.TabControl
    {
        public TabItemOverflowStrategy TabItemOverflowStrategy { get; set; }

        public DropDownMenuMode DropDownMenuMode { get; set; }
    }
}
