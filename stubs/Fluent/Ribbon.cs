// Plain stand-in for Fluent.Ribbon's Ribbon: its own RibbonTabControl of RibbonTabItems; the backstage menu is
// shown as its last tab, and a change of tab is told from load on.
using System;
using System.Windows.Controls;

namespace Fluent
{
    public class Ribbon : RibbonTabControl
    {
        public event SelectionChangedEventHandler SelectedTabChanged;

        public object Menu { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (Menu != null)
            {
                Items.Add(new TabItem { Header = (Menu as HeaderedContentControl)?.Header, Content = Menu });
            }
        }

        public RibbonTabItem SelectedTabItem
        {
            set { SelectedItem = value; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (IsLoaded)
            {
                SelectedTabChanged?.Invoke(this, e);
            }
        }
    }
}
