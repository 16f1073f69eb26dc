// Plain stand-in for Fluent.Ribbon's Ribbon: its own RibbonTabControl of RibbonTabItems, with a backstage menu
// that is held but not shown.
using System.Windows.Controls;

namespace Fluent
{
    public class Ribbon : RibbonTabControl
    {
        public event SelectionChangedEventHandler SelectedTabChanged;

        public object Menu { get; set; }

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
