using System;
using System.Windows.Media;

namespace JalreRia.Helpers
{
    /// <summary>
    /// Application-wide defaults and the current sizes of the main window in screen pixels. The
    /// window owner keeps the window values up to date, PMainView the ribbon and status bar
    /// heights; the map progression takes its screenshots from them.
    /// </summary>
    public sealed class AppDefaults
    {
        /// <summary>
        /// Background colour of the application, also used for labels and the scale bar on the map.
        /// </summary>
        public static readonly Color MAINBackgroundColor = Color.FromRgb(0x2B, 0x57, 0x9A);

        #region Singleton

        private static volatile AppDefaults _instance;
        private static object _syncRoot = new object();

        public static AppDefaults Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new AppDefaults();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion Singleton

        public int ActualMainWindowLeft { get; set; }

        public int ActualMainWindowTop { get; set; }

        public int ActualMainWindowWidth { get; set; }

        public int ActualMainWindowHeight { get; set; }

        public int ActualTitleBarHeight { get; set; }

        public int ActualMainRibbonHeight { get; set; }

        public int ActualStatusBarHeight { get; set; }

        /// <summary>
        /// Horizontal resolution of the screen in dots per inch, e.g. 96 at 100 % scaling.
        /// </summary>
        public int DPI
        {
            get
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    return (int)graphics.DpiX;
                }
            }
        }

        /// <summary>
        /// True when the program runs in a Windows Remote Desktop session.
        /// </summary>
        public bool IsRDPSession
        {
            get { return System.Windows.Forms.SystemInformation.TerminalServerSession; }
        }

        /// <summary>
        /// The Esri client ID, encrypted with the Cipher passphrase. None is held here, so it is empty.
        /// </summary>
        public string GetArcGISRuntimeEnvironmentClientId()
        {
            return "";
        }
    }
}
