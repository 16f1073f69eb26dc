// Plain stand-in for Fluent.Ribbon's DropDownButton: a WPF HeaderedItemsControl showing its items in place; it tells
// that its drop-down opens when the mouse reaches it.
using System;
using System.Windows.Input;
using System.Windows.Controls;

namespace Fluent
{
    public class DropDownButton : HeaderedItemsControl
    {
        public event EventHandler DropDownOpened;

        public string SizeDefinition { get; set; }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            DropDownOpened?.Invoke(this, EventArgs.Empty);
        }
    }
}
