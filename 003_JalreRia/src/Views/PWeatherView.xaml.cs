using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PWeatherView.xaml
    /// </summary>
    public partial class PWeatherView : UserControl
    {
        public PWeatherView()
        {
            InitializeComponent();
        }
    }
}
