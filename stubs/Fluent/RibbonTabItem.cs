// Plain stand-in for Fluent.Ribbon's RibbonTabItem: a WPF TabItem whose content is a row of RibbonGroupBoxes.
using System.Windows.Controls;
using System.Windows.Markup;

namespace Fluent
{
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel _groupsPanel = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Content = _groupsPanel;
        }

        public UIElementCollection Groups
        {
            get { return _groupsPanel.Children; }
        }
    }
}
