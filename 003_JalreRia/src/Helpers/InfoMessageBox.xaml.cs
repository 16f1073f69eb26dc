using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Resources;

namespace JalreRia.Helpers
{
    /// <summary>
    /// Interaktionslogik für InfoMessageBox.xaml
    /// </summary>
    public partial class InfoMessageBox : Fluent.RibbonWindow
    {
        /// <summary>
        /// Stays MessageBoxResult.None when the window is closed without pressing a button, e.g.
        /// from the title bar.
        /// </summary>
        private MessageBoxResult _messageBoxResult;

        public InfoMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Meaningful only after ShowModal has returned.
        /// </summary>
        public MessageBoxResult Result
        {
            get { return this._messageBoxResult; }
        }

        /// <summary>
        /// Blocks until the dialog closes. A closed WPF window cannot be shown again, so use a new
        /// instance for each call.
        /// </summary>
        public void ShowModal(Window owner, string header, string message, MessageBoxImage mbImage)
        {
            // WPF rejects an Owner that has not been shown yet. Without a visible owner, the
            // window keeps its default position.
            if (owner != null && owner.IsVisible)
            {
                this.Owner = owner;
                // 100 is half of the 200 height set in the XAML. For an owner with Top 50 and
                // Height 800, Top becomes 50 + 400 - 100 = 350.
                this.Top = owner.Top + (owner.Height / 2) - 100;
                this.Left = owner.Left + (owner.Width / 2) - (Convert.ToDouble(this.Width) / 2);
            }

            this.Titel.Text = header;
            this.Message.Text = message;

            // Only None falls through and leaves the image empty. Hand, Stop, Exclamation and
            // Asterisk share values with the cases below.
            switch (mbImage)
            {
                case MessageBoxImage.Warning:
                    this.QuestionImage.Source = FindResource("icons_Warning") as DrawingImage;
                    break;
                case MessageBoxImage.Information:
                    this.QuestionImage.Source = FindResource("icons_Info_Blue") as DrawingImage;
                    break;
                case MessageBoxImage.Question:
                    this.QuestionImage.Source = FindResource("icons_Question") as DrawingImage;
                    break;
                case MessageBoxImage.Error:
                    this.QuestionImage.Source = FindResource("icons_Error") as DrawingImage;
                    break;
            }

            this.ShowDialog();
        }

        #region Button Event Handling

        /// <summary>
        /// Handles the click event of the CancelButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">the <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this._messageBoxResult = MessageBoxResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Handles the click event of the NoButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">the <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this._messageBoxResult = MessageBoxResult.No;
            this.Close();
        }

        /// <summary>
        /// Handles the click event of the YesButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">the <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this._messageBoxResult = MessageBoxResult.Yes;
            this.Close();
        }

        /// <summary>
        /// Handles the click event of the OkButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">the <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this._messageBoxResult = MessageBoxResult.OK;
            this.Close();
        }

        /// <summary>
        /// Handles the click event of the DoneButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">the <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports OK, the same as OkButton, so callers cannot tell the two apart.
            this._messageBoxResult = MessageBoxResult.OK;
            this.Close();
        }

        #endregion

    }

}
