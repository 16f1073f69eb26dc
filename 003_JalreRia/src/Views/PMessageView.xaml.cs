using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PMessageView.xaml
    /// </summary>
    public partial class PMessageView : UserControl
    {
        public PMessageView()
        {
            InitializeComponent();
        }
    }
}
