/*
 * Code-behind that only loads the view's XAML and holds no logic of its own.
 */
using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PFeatureDataMultiFormView.xaml
    /// </summary>
    public partial class PFeatureDataMultiFormView : UserControl
    {
        public PFeatureDataMultiFormView()
        {
            InitializeComponent();
        }
    }
}
