/*
 * Shows a WinForms PropertyGrid inside a WPF user control by wrapping it in a WindowsFormsHost,
 * which is added to PropertyEditorMainGrid once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace EvreNor.Dialogs
{
    /// <summary>
    /// Interaction logic for PropertyEditor.xaml
    /// </summary>
    public partial class PropertyEditor : System.Windows.Controls.UserControl
    {
        public PropertyEditor()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded event adds a new host and grid; no SelectedObject is set here, so the
            // grid starts empty.
            WindowsFormsHost winHost = new WindowsFormsHost(); 
            PropertyGrid propGrd = new PropertyGrid();

            propGrd.CommandsVisibleIfAvailable = true;
            propGrd.TabIndex = 1;
            propGrd.Text = "Property Grid";

            winHost.Child = propGrd;
            this.PropertyEditorMainGrid.Children.Add(winHost);
        }
    }
}
