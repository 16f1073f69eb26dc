using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PCircleInputView.xaml
    /// </summary>
    public partial class PCircleInputView : UserControl
    {
        public PCircleInputView()
        {
            InitializeComponent();
        }
    }
}
