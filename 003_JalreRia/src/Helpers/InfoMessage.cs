using System.Windows;

namespace JalreRia.Helpers
{
    /// <summary>
    /// Modal German yes/no questions over the main window. Uses Application.Current.MainWindow, so
    /// calls belong on the UI thread.
    /// </summary>
    public sealed class InfoMessage
    {
        #region Singleton

        private static volatile InfoMessage _instance;
        private static object _syncRoot = new object();

        public static InfoMessage Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new InfoMessage();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion Singleton

        /// <summary>
        /// Asks with the question icon. Yes or No, or None when the box is closed otherwise.
        /// </summary>
        public MessageBoxResult Question(string message, string title)
        {
            return ShowYesNo(message, title, MessageBoxImage.Question);
        }

        /// <summary>
        /// Asks with the warning icon, before something is lost. Yes or No, or None when the box is
        /// closed otherwise.
        /// </summary>
        public MessageBoxResult Caution(string message, string title)
        {
            return ShowYesNo(message, title, MessageBoxImage.Warning);
        }

        private MessageBoxResult ShowYesNo(string message, string title, MessageBoxImage image)
        {
            InfoMessageBox infoMessageBox = new InfoMessageBox();
            infoMessageBox.OkButton.Visibility = Visibility.Collapsed;
            infoMessageBox.CancelButton.Visibility = Visibility.Collapsed;
            infoMessageBox.DoneButton.Visibility = Visibility.Collapsed;

            infoMessageBox.ShowModal(Application.Current.MainWindow, title, message, image);

            return infoMessageBox.Result;
        }
    }
}
