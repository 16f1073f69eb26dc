// Plain stand-in for Fluent.Ribbon's ToggleButton: a WPF ToggleButton with a header, a group name and a size name.
namespace Fluent
{
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public object Header { get; set; }

        public string GroupName { get; set; }

        public string SizeDefinition { get; set; }
    }
}
