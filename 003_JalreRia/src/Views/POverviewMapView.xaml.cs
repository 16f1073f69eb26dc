using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for POverviewMapView.xaml
    /// </summary>
    public partial class POverviewMapView : UserControl
    {
        public POverviewMapView()
        {
            InitializeComponent();
        }
    }
}
