// Plain stand-in for Fluent.Ribbon's ToggleButton: a WPF ToggleButton whose header is its content, with a size name
// and a group name: a checked button unchecks the others of its group.
using System;
using System.Collections.Generic;
using System.Windows;
namespace Fluent
{
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        private static readonly List<WeakReference<ToggleButton>> _buttons = new List<WeakReference<ToggleButton>>();

        public ToggleButton()
        {
            _buttons.Add(new WeakReference<ToggleButton>(this));
        }

        public object Header { get { return Content; } set { Content = value; } }

        public string GroupName { get; set; }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (string.IsNullOrEmpty(GroupName))
            {
                return;
            }
            foreach (WeakReference<ToggleButton> reference in _buttons.ToArray())
            {
                if (reference.TryGetTarget(out ToggleButton other) && other != this && other.GroupName == GroupName && other.IsChecked == true)
                {
                    other.SetCurrentValue(IsCheckedProperty, false);
                }
            }
        }

        public string SizeDefinition { get; set; }
    }
}
