/*
 * Code-behind for a user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PMapProgressionProgressBarView.xaml
    /// </summary>
    public partial class PMapProgressionProgressBarView : UserControl
    {
        public PMapProgressionProgressBarView()
        {
            InitializeComponent();
        }
    }
}
