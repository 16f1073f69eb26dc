/*
 * Keeps the pre-alarm window reusable: closing only hides it, then asks PMainViewContentRegion to
 * navigate to PMainView with an AlarmInfo under the key CloseAlarm.
 */
using Prism.Regions;
using System.ComponentModel;
using System.Windows;

namespace JalreRia.SubWindows
{
    public partial class PCatastrophePreAlarmWindow : Fluent.RibbonWindow
    {
        private IRegionManager _regionManager;
        public PCatastrophePreAlarmWindow(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            // This is attached before InitializeComponent, so the manager is already in place when
            // the window's XAML loads.
            SetValue(RegionManager.RegionManagerProperty, _regionManager);
            InitializeComponent();
            this.Closing += PCatastrophePreAlarmWindow_Closing;
        }

        private void PCatastrophePreAlarmWindow_Closing(object sender, CancelEventArgs e)
        {
            // Set Cancel property to true and hide window.
            e.Cancel = true;
            // Cancelling and hiding keeps this instance alive, because a WPF window that has
            // really closed cannot be shown again.
            Visibility = Visibility.Hidden;

            NavigationParameters navigationParameter = new NavigationParameters();
            Data.AlarmInfo alarmInfo = new Data.AlarmInfo("-1", "-1", "-1", false);
            navigationParameter.Add("CloseAlarm", alarmInfo);
            _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", navigationParameter);
        }
    }
}
