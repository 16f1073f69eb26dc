using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PConnectionTestsView.xaml
    /// </summary>
    public partial class PConnectionTestsView : UserControl
    {
        public PConnectionTestsView()
        {
            InitializeComponent();
        }
    }
}
