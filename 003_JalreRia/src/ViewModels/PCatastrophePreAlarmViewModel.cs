/*
 * The alarm arrives under SHOW_NAVIGATION_PARAMETER and goes back under
 * CREATE_NAVIGATION_PARAMETER, a different key, so the main view reads the handed-back alarm under
 * its own key. IsNavigationTarget returns true, so Prism reuses this one instance for each
 * navigation to it, and OnNavigatedTo replaces the alarm.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using JalreRia.Data;

namespace JalreRia.ViewModels
{
    /// <summary>
    /// Shows the alarm of the alarm window. Edit hands the alarm back to the main view, which
    /// opens its alarm grid with it.
    /// </summary>
    public class PCatastrophePreAlarmViewModel : BindableBase, INavigationAware
    {
        private IRegionManager _regionManager;

        private AlarmInfo _alarm;
        public AlarmInfo Alarm
        {
            get { return _alarm; }
            set { SetProperty(ref _alarm, value); }
        }

        public DelegateCommand EditCommand { get; private set; }

        public PCatastrophePreAlarmViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            EditCommand = new DelegateCommand(EditExecute);
        }

        private void EditExecute()
        {
            // Without an alarm, Edit does nothing. The command has no CanExecute, so the button
            // stays enabled either way.
            if (Alarm != null)
            {
                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Add(AlarmInfo.CREATE_NAVIGATION_PARAMETER, Alarm);
                _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", navigationParameters);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            AlarmInfo alarm = navigationContext.Parameters[AlarmInfo.SHOW_NAVIGATION_PARAMETER] as AlarmInfo;
            // A navigation without that parameter keeps the alarm that was shown before.
            if (alarm != null)
            {
                Alarm = alarm;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
