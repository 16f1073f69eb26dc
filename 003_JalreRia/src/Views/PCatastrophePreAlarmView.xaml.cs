using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PCatastrophePreAlarmView.xaml
    /// </summary>
    public partial class PCatastrophePreAlarmView : UserControl
    {
        public PCatastrophePreAlarmView()
        {
            InitializeComponent();
        }
    }
}
