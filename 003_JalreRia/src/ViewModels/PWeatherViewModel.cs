/*
 * Offers fixed lists of wind directions and weather kinds to choose from. Choosing a wind replaces
 * WeatherInfo with one built from that wind, then asks the region manager to navigate
 * PMainViewContentRegion to PMainView, carrying the Wind under its change-direction key. Choosing
 * a weather only stores it. Each compass wind's value is its source bearing plus 180, modulo 360:
 * for Südwest, 225 + 180 = 405 gives 45.
 */
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using JalreRia.Data;

namespace JalreRia.ViewModels
{
    /// <summary>
    /// Weather and wind of the weather window. A new wind direction is handed to the main view,
    /// which turns the wind-linked propagation clubs.
    /// </summary>
    internal class PWeatherViewModel : BindableBase
    {
        private IRegionManager _regionManager;

        /// <summary>
        /// Each name says where the wind comes from; the value is where it blows to, the heading a
        /// wind-linked propagation club points to.
        /// </summary>
        public List<Wind> Winds { get; } = new List<Wind>
        {
            new Wind("Windstill", Wind.WINDSTILL, "Windstill.png"),
            new Wind("Nord", 180, "Wind_N.png"),
            new Wind("Nordost", 225, "Wind_NO.png"),
            new Wind("Ost", 270, "Wind_O.png"),
            new Wind("Südost", 315, "Wind_SO.png"),
            new Wind("Süd", 0, "Wind_S.png"),
            new Wind("Südwest", 45, "Wind_SW.png"),
            new Wind("West", 90, "Wind_W.png"),
            new Wind("Nordwest", 135, "Wind_NW.png")
        };

        public List<Weather> Weathers { get; } = new List<Weather>
        {
            new Weather("Sonnig", "Wetter_Sonnig.png"),
            new Weather("Bewölkt", "Wetter_Bewoelkt.png"),
            new Weather("Regen", "Wetter_Regen.png"),
            new Weather("Schnee", "Wetter_Schnee.png"),
            new Weather("Nebel", "Wetter_Nebel.png")
        };

        /// <summary>
        /// Only stored and announced; unlike SelectedWind, it neither changes WeatherInfo nor
        /// reaches the main view.
        /// </summary>
        private Weather _selectedWeather;
        public Weather SelectedWeather
        {
            get { return _selectedWeather; }
            set { SetProperty(ref _selectedWeather, value); }
        }

        private WeatherInfo _weatherInfo;
        public WeatherInfo WeatherInfo
        {
            get { return _weatherInfo; }
            set { SetProperty(ref _weatherInfo, value); }
        }

        private Wind _selectedWind;
        public Wind SelectedWind
        {
            get { return _selectedWind; }
            set
            {
                // SetProperty's result is not checked, so setting the same wind again still builds
                // a new WeatherInfo and navigates again; null clears the choice but keeps the last
                // WeatherInfo and sends nothing.
                SetProperty(ref _selectedWind, value);
                if (value != null)
                {
                    WeatherInfo = new WeatherInfo(value.Direction, value.DirectionValue);
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add(Wind.CHANGE_WIND_DIRECTION_NAVIGATION_PARAMETER, value);
                    // The same region and view that PCircleInputViewModel navigates to when it
                    // hands its circle back.
                    _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", navigationParameters);
                }
            }
        }

        public PWeatherViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }
    }
}
