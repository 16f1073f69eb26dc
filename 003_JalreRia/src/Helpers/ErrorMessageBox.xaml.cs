using System.Windows;

namespace JalreRia.Helpers
{
    /// <summary>
    /// Interaction Logic For ErrorMessageBox
    /// </summary>
    public partial class ErrorMessageBox : Window
    {
        public ErrorMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens ErrorMessageBox As Modal Dialog
        /// </summary>
        /// <param name="owner">Owner Window</param>
        /// <param name="header">Error Header Text</param>
        /// <param name="message">Error Message</param>
        public void ShowModal(Window owner, string header, string message)
        {
            // A null or hidden owner keeps the XAML CenterScreen placement, since WPF rejects an
            // Owner that has never been shown.
            if (owner != null && owner.IsVisible)
            {
                Owner = owner;
                // Subtracts 100, half the XAML height of 200, to centre vertically; an owner with
                // Top 0 and Height 800 gives Top 300.
                Top = owner.Top + ((owner.Height / 2) - 100);
                Left = owner.Left + ((owner.Width / 2) - (Width / 2));
            }

            ErrorMessageBoxLabel.Content = header;
            ErrorMessageBoxTextBlock.Text = message;

            ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
