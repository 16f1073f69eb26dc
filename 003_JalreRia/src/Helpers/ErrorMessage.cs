/*
 * Shows error and hint dialogs over the main window and logs each message through NLog. Both
 * methods prepare the text the same way before showing it: blank text is replaced, a final period
 * is added and an optional file name is appended.
 */
using NLog;
using System;
using System.Windows;

namespace JalreRia.Helpers
{
    public sealed class ErrorMessage
    {
        #region Data

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion Data

        #region Singleton

        private static volatile ErrorMessage _instance;
        private static object _syncRoot = new object();

        /// <summary>
        /// Lazily created singleton, guarded by double-checked locking on a volatile field.
        /// </summary>
        public static ErrorMessage Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ErrorMessage();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion Singleton

        public void Show(
            string message,
            string callerInfo,
            Exception e = null,
            string optionalFilename = null)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                message = "Leeres Antwortobjekt";
            }

            if (string.IsNullOrWhiteSpace(callerInfo))
            {
                callerInfo = "-";
            }

            // For example, "Load failed" with optionalFilename "a.xml" becomes "Load
            // failed.\n\nDatei: a.xml"; text that already ends in a period is left as it is.
            if (!message.EndsWith("."))
            {
                message += ".";
            }

            if (optionalFilename != null)
            {
                message += $"\n\nDatei: {optionalFilename}";
            }

            // Without an exception only the message is shown. With one, the dialog also shows the
            // exception's Message, while the log gets its full ToString, stack trace included. In
            // both branches the log entry is written after the ShowModal call.
            if (e == null)
            {
                ErrorMessageBox errorMessageBox = new ErrorMessageBox();

                errorMessageBox.ShowModal(Application.Current.MainWindow, "Das hat nicht funktioniert", message);

                _logger.Error(string.Format("error [{0}]: {1}", callerInfo, message));
            }
            else
            {
                ErrorMessageBox errorMessageBox = new ErrorMessageBox();

                errorMessageBox.ShowModal(Application.Current.MainWindow, "Das hat nicht funktioniert", message + "\n\nFolgende Meldung hat das System zurückgegeben:\n  " + e.Message);
                _logger.Error(string.Format("error [{0}]: {1} exception: {2}", callerInfo, message, e.ToString()));
            }
        }

        /// <summary>
        /// Prepares the text the same way as Show but uses a hint title, and logs at Debug level
        /// instead of Error.
        /// </summary>
        public void Info(string message, string callerInfo, string optionalFilename = null)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                message = "Info";
            }

            if (string.IsNullOrWhiteSpace(callerInfo))
            {
                callerInfo = "-";
            }

            if (!message.EndsWith("."))
            {
                message += ".";
            }

            if (optionalFilename != null)
            {
                message += $"\n\nDatei: {optionalFilename}";
            }

            ErrorMessageBox errorMessageBox = new ErrorMessageBox();

            errorMessageBox.ShowModal(Application.Current.MainWindow, "Hinweis", message);

            _logger.Debug(string.Format("info [{0}]: {1}", callerInfo, message));
        }
    }
}
