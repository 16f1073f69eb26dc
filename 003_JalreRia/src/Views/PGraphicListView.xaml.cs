using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PGraphicListView.xaml
    /// </summary>
    public partial class PGraphicListView : UserControl
    {
        public PGraphicListView()
        {
            InitializeComponent();
        }
    }
}
