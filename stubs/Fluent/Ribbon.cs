// Plain stand-in for Fluent.Ribbon's Ribbon: a WPF TabControl of RibbonTabItems with a backstage menu.
using System.Windows.Controls;

namespace Fluent
{
    public class Ribbon : TabControl
    {
        public event SelectionChangedEventHandler SelectedTabChanged;

        public object Menu { get; set; }

        public object SelectedTabItem
        {
            get { return SelectedItem; }
            set { SelectedItem = value; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedTabChanged?.Invoke(this, e);
        }
    }
}
