// Plain stand-in for Fluent.Ribbon's Ribbon: its own RibbonTabControl of RibbonTabItems, with a backstage menu
// that is held but not shown.
using System.Windows.Controls;

namespace Fluent
{
    public class Ribbon : RibbonTabControl
    {
        public event SelectionChangedEventHandler SelectedTabChanged;

        private object _menu;

        // The menu (the backstage) is a logical child, so the regions inside it find the window's region manager.
        public object Menu
        {
            get { return _menu; }
            set
            {
                RemoveLogicalChild(_menu);
                _menu = value;
                AddLogicalChild(value);
            }
        }

        public RibbonTabItem SelectedTabItem
        {
            get { return SelectedItem as RibbonTabItem; }
            set { SelectedItem = value; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedTabChanged?.Invoke(this, e);
        }
    }
}
