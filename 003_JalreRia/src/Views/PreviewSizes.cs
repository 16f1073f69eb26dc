/*
 * Observable list of preview sizes that notifies bindings when items are added or removed.
 */
using System.Collections.ObjectModel;

namespace JalreRia.Views
{
    public class PreviewSizes : ObservableCollection<PreviewSize>
    {
        public PreviewSizes()
        {
        }
    }
}
