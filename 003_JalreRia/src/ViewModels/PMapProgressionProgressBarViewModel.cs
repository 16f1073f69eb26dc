/*
 * Feeds a map progress indicator from navigation. Each navigation carries a MapProgress parameter,
 * whose state becomes a German status text and whose minimum, maximum and value are copied onto
 * the bar. Both visibility properties start at Visibility.Visible, the enum's default value.
 */
using Prism.Mvvm;
using Prism.Regions;
using System.Windows;
using JalreRia.Data;

namespace JalreRia.ViewModels
{
    public class PMapProgressionProgressBarViewModel : BindableBase, INavigationAware
    {
        private Visibility _pProgressBarVisibility;
        public Visibility PProgressBarVisibility
        {
            get { return _pProgressBarVisibility; }
            set { SetProperty(ref _pProgressBarVisibility, value); }
        }

        private Visibility _pTextBlockVisibility;
        public Visibility PTextBlockVisibility
        {
            get { return _pTextBlockVisibility; }
            set { SetProperty(ref _pTextBlockVisibility, value); }
        }

        private string _pTextBlockText = "gestoppt";
        public string PTextBlockText
        {
            get { return _pTextBlockText; }
            set { SetProperty(ref _pTextBlockText, value); }
        }
        
        private double _pMinimum;
        public double PMinimum
        {
            get { return _pMinimum; }
            set { SetProperty(ref _pMinimum, value); }
        }

        private double _pMaximum;
        public double PMaximum
        {
            get { return _pMaximum; }
            set { SetProperty(ref _pMaximum, value); }
        }

        private double _pValue;
        public double PValue
        {
            get { return _pValue; }
            set { SetProperty(ref _pValue, value); }
        }

        public PMapProgressionProgressBarViewModel()
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing parameter, or one of another type, leaves every displayed value unchanged.
            var mapProgress = navigationContext.Parameters["MapProgress"] as MapProgress;
            if (mapProgress == null)
                return;

            // A state other than the three listed keeps the previous text.
            switch (mapProgress.MapProgressState)
            {
                case MapProgress.MapProgressStateEnum.stopped:
                    PTextBlockText = "gestoppt";
                    break;

                case MapProgress.MapProgressStateEnum.pausing:
                    PTextBlockText = "pausiert";
                    break;

                case MapProgress.MapProgressStateEnum.running:
                    PTextBlockText = "läuft";
                    break;
            }

            // Only positive values are copied, so a zero never overwrites an earlier one. For
            // example, after Value 50, a navigation with Value 0 still shows 50.
            if (mapProgress.Minimum > 0)
                PMinimum = mapProgress.Minimum;

            if (mapProgress.Maximum > 0)
                PMaximum = mapProgress.Maximum;

            if (mapProgress.Value > 0)
                PValue = mapProgress.Value;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for every navigation, so values
            // persist from one navigation to the next.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
