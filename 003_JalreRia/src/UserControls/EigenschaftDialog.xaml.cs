/*
 * A dialog whose OK button sets DialogResult to true, which, when shown modally, also closes it.
 */
using System.Windows;

namespace JalreRia.UserControls
{
    /// <summary>
    /// Interaction logic for EigenschaftDialog.xaml
    /// </summary>
    public partial class EigenschaftDialog
    {
        public EigenschaftDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
