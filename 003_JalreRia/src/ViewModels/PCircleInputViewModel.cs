using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using JalreRia.Data;

namespace JalreRia.ViewModels
{
    /// <summary>
    /// Asks for the radius of a circle in metres. OK hands a circle with the new radius back to the
    /// main view, Cancel the circle it was given.
    /// </summary>
    public class PCircleInputViewModel : BindableBase, INavigationAware
    {
        private IRegionManager _regionManager;
        private CircleInfo _circleInfo;

        private string _radiusText;
        public string RadiusText
        {
            get { return _radiusText; }
            set
            {
                SetProperty(ref _radiusText, value);
                OKCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand OKCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public PCircleInputViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            OKCommand = new DelegateCommand(OKExecute, OKCanExecute);
            CancelCommand = new DelegateCommand(CancelExecute);
        }

        /// <summary>
        /// The circle with the radius typed, or null while it is no valid radius. The radius is
        /// read in the current culture, so "12,5" is 12.5 on a German system.
        /// </summary>
        private CircleInfo GetNewCircleInfo()
        {
            double radius;
            if (_circleInfo != null && double.TryParse(RadiusText, out radius))
            {
                CircleInfo newCircleInfo = new CircleInfo(radius, _circleInfo.Center);
                if (newCircleInfo.IsRadiusValid())
                {
                    return newCircleInfo;
                }
            }
            return null;
        }

        private bool OKCanExecute()
        {
            return GetNewCircleInfo() != null;
        }

        private void OKExecute()
        {
            CircleInfo newCircleInfo = GetNewCircleInfo();
            if (newCircleInfo != null)
            {
                Send(CircleInfo.SET_OK_CIRCLE_RADIUS_NAVIGATION_PARAMETER, newCircleInfo);
            }
        }

        private void CancelExecute()
        {
            Send(CircleInfo.SET_CANCEL_CIRCLE_RADIUS_NAVIGATION_PARAMETER, _circleInfo);
        }

        private void Send(string key, CircleInfo circleInfo)
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add(key, circleInfo);
            _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", navigationParameters);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            CircleInfo circleInfo = navigationContext.Parameters[CircleInfo.GET_CIRCLE_RADIUS_NAVIGATION_PARAMETER] as CircleInfo;
            if (circleInfo != null)
            {
                _circleInfo = circleInfo;
                // A circle still being drawn has no radius yet and shows an empty box.
                RadiusText = circleInfo.IsRadiusValid() ? circleInfo.Radius.ToString() : "";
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
