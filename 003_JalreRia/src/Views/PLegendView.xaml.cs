using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PLegendView.xaml
    /// </summary>
    public partial class PLegendView : UserControl
    {
        public PLegendView()
        {
            InitializeComponent();
        }
    }
}
