// Plain stand-in for Xceed WPF Toolkit's DateTimeFormat: how a DateTimeUpDown shows its value.
namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        ShortTime
    }
}
