/*
 * A dialog that edits the text of a given TextSymbol and writes the trimmed result back into that
 * same symbol when OK is pressed, with OK enabled only while the box holds non-blank text.
 */
using Esri.ArcGISRuntime.Symbology;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalreRia.UserControls
{
    /// <summary>
    /// Interaction logic for TextInputDialog.xaml
    /// </summary>
    public partial class TextInputDialog
    {


        public TextInputDialog(TextSymbol textSymbol)
        {
            InitializeComponent();
            _textSymbol = textSymbol;
            InputText = textSymbol.Text;
            // Calling the handler directly sets the initial OK state from the symbol's text; the
            // handler ignores its null arguments.
            InputTextBox_TextChanged(null, null);
        }
        TextSymbol _textSymbol;
        private string InputText
        {
            get
            {
                // Leading and trailing whitespace is dropped, so "  label " is stored as "label".
                return InputTextBox.Text.Trim();
            }
            set
            {
                InputTextBox.Text = value;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The caller's own symbol object is changed; nothing is written to it on cancel.
            _textSymbol.Text = InputText;
            DialogResult = true;
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or whitespace-only text disables OK, so the trimmed text that gets stored is
            // never empty.
            OKButton.IsEnabled = !String.IsNullOrWhiteSpace(InputTextBox.Text);
        }
    }
}
