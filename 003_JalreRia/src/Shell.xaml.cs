using Fluent;
using System;
using System.Windows;
using JalreRia.Helpers;
using JalreRia.Views;

namespace JalreRia
{
    /// <summary>
    /// The main window. It holds PMainView in its region, tells it when the window is activated
    /// or deactivated, and keeps the window metrics in AppDefaults current for the screenshots of
    /// the map progression.
    /// </summary>
    public partial class Shell : RibbonWindow
    {
        public Shell()
        {
            InitializeComponent();
            Title = AppVersions.Instance.TCAMVersionLong;
        }

        /// <summary>
        /// PMainView is told only once it has loaded: the window is activated before its content
        /// is loaded, and PMainView's region views exist only from its Loaded handler on.
        /// </summary>
        private void RibbonWindow_Activated(object sender, EventArgs e)
        {
            PMainView mainView = PMainViewContent.Content as PMainView;
            if (mainView != null && mainView.IsLoaded)
            {
                mainView.RibbonWindow_Activated();
            }
        }

        private void RibbonWindow_Deactivated(object sender, EventArgs e)
        {
            PMainView mainView = PMainViewContent.Content as PMainView;
            if (mainView != null && mainView.IsLoaded)
            {
                mainView.RibbonWindow_Deactivated();
            }
        }

        /// <summary>
        /// Taken from Loaded on, when the window has its place on the screen. The title bar height
        /// is the distance from the window's top to its content.
        /// </summary>
        private void RibbonWindow_MetricsChanged(object sender, EventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            AppDefaults.Instance.ActualMainWindowLeft = Convert.ToInt32(Left);
            AppDefaults.Instance.ActualMainWindowTop = Convert.ToInt32(Top);
            AppDefaults.Instance.ActualMainWindowWidth = Convert.ToInt32(ActualWidth);
            AppDefaults.Instance.ActualMainWindowHeight = Convert.ToInt32(ActualHeight);
            AppDefaults.Instance.ActualTitleBarHeight = Convert.ToInt32(PMainViewContent.TranslatePoint(new Point(0, 0), this).Y);
        }
    }
}
