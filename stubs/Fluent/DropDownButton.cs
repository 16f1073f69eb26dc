// Plain stand-in for Fluent.Ribbon's DropDownButton: a WPF HeaderedItemsControl that tells when its drop-down opens.
using System;
using System.Windows.Controls;

namespace Fluent
{
    public class DropDownButton : HeaderedItemsControl
    {
        public event EventHandler DropDownOpened;

        public string SizeDefinition { get; set; }
    }
}
