/*
 * Shows one shared busy overlay over the main window and disables the main grid while work runs.
 * Initialize must hand over the WPF elements first; until then Open and Close only move the
 * nesting counter. Open and Close form a counted pair, so with nested callers the overlay stays up
 * until the outermost caller closes it.
 */
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace JalreRia.Helpers
{
    internal class BusyDialog
    {
        #region Data

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private TextBlock _mapBusyInfoText;
        private Grid _mapBusyGrid;
        private Grid _mainGrid;
        private Image _blurredBackgroundImage;
        private int _busyCount = 0;

        #endregion Data

        #region Singleton

        private static volatile BusyDialog _instance;
        private static object _syncRoot = new object();

        /// <summary>
        /// Lazily created singleton; the volatile field and the second null check inside the lock
        /// keep concurrent first calls from creating two instances.
        /// </summary>
        public static BusyDialog Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new BusyDialog();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion Singleton

        #region Public

        public void Initialize(
            TextBlock mapBusyInfoText,
            Grid mapBusyGrid,
            Grid mainGrid,
            Image blurredBackgroundImage
        )
        {
            _mapBusyInfoText = mapBusyInfoText;
            _mapBusyGrid = mapBusyGrid;
            _mainGrid = mainGrid;
            _blurredBackgroundImage = blurredBackgroundImage;
        }

        public void Open(string message, bool blurredBackground=false)
        {
            if (_mapBusyInfoText != null && _mapBusyGrid != null && _mainGrid != null)
            {
                _mapBusyInfoText.Text = message;
                _mapBusyGrid.Visibility = Visibility.Visible;
                _mainGrid.IsEnabled = false;
            }

            // Counts even when the elements are missing, so Close calls still have to balance Open
            // calls.
            _busyCount++;

            if (blurredBackground && _blurredBackgroundImage != null)
            {
                _blurredBackgroundImage.Visibility = Visibility.Visible;
            }
        }

        public void ChangeMessage(string message)
        {
            if (_mapBusyInfoText != null)
            {
                _mapBusyInfoText.Text = message;
            }
        }

        /// <summary>
        /// Only the last matching Close hides the overlay. After two Opens the count is 2; the
        /// first Close leaves 1 with the overlay visible, and the second hides it and sets 0. An
        /// extra Close at 0 hides it again and stays at 0.
        /// </summary>
        public void Close()
        {
            if (_busyCount > 1)
            {
                _busyCount--;
            }
            else
            {
                if (_mapBusyInfoText != null && _mapBusyGrid != null && _mainGrid != null)
                {
                    _mapBusyInfoText.Text = " ";
                    _mapBusyGrid.Visibility = Visibility.Hidden;
                    _mainGrid.IsEnabled = true;
                }

                _busyCount = 0;
            }

            // The blur image is hidden on every Close, including inner ones that leave the overlay
            // up.
            if (_blurredBackgroundImage != null)
            {
                _blurredBackgroundImage.Visibility = Visibility.Hidden;
            }
        }

        #endregion Public
    }
}
