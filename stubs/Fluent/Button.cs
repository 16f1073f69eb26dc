// Plain stand-in for Fluent.Ribbon's Button: a WPF Button whose header is its content, with a size name.
namespace Fluent
{
    public class Button : System.Windows.Controls.Button
    {
        public object Header { get { return Content; } set { Content = value; } }

        public string SizeDefinition { get; set; }
    }
}
