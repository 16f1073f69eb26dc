// Plain stand-in for Fluent.Ribbon's Button: a WPF Button with a header and a size name.
namespace Fluent
{
    public class Button : System.Windows.Controls.Button
    {
        public object Header { get; set; }

        public string SizeDefinition { get; set; }
    }
}
