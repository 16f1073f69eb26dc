// Plain stand-in for EO.Wpf's TabItemOverflowStrategy: how tab items share a row that is too narrow.
namespace EO.Wpf
{
    public enum TabItemOverflowStrategy
    {
        StretchFixed
    }
}
