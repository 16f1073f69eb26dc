// Plain stand-in for EO.Wpf's DropDownMenuMode: when a tab control shows its list of tabs.
namespace EO.Wpf
{
    public enum DropDownMenuMode
    {
        Always
    }
}
