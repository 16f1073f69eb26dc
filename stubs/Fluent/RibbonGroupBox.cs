// Plain stand-in for Fluent.Ribbon's RibbonGroupBox: a WPF HeaderedItemsControl.
using System.Windows.Controls;

namespace Fluent
{
    public class RibbonGroupBox : HeaderedItemsControl
    {
    }
}
