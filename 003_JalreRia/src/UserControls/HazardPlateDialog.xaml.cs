/*
 * Shows a HazardPlate's upper and lower number texts in two text boxes and, when OK is clicked,
 * writes the edited texts back into that same passed-in object.
 */
using System.Windows;
using System.Windows.Controls;
using JalreRia.Models;

namespace JalreRia.UserControls
{
    /// <summary>
    /// HazardPlateDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class HazardPlateDialog : Fluent.RibbonWindow
    {
        private HazardPlate _dangerSign;

        public HazardPlateDialog(HazardPlate dangerSign)
        {
            // Must run before SetData, which fills the named text boxes.
            InitializeComponent();

            _dangerSign = dangerSign;

            SetData(_dangerSign);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Edits go straight into the caller's object, and setting DialogResult then closes the
            // window.
            GetData(_dangerSign);
            DialogResult = true;
        }

        private void SetData(HazardPlate dangerSign)
        {
            HazardIdNumberTextBox.Text = dangerSign.UpperElement.NumberText;
            UNNumberTextBox.Text = dangerSign.LowerElement.NumberText;
        }

        private void GetData(HazardPlate dangerSign)
        {
            dangerSign.UpperElement.NumberText = HazardIdNumberTextBox.Text;
            dangerSign.LowerElement.NumberText = UNNumberTextBox.Text;
        }
    }
}
