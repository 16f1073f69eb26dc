/*
 * Pairs a wind direction given as text with a numeric value. Both are set by the constructor and
 * can be changed later, but each is stored independently.
 */
using System.Windows;
using System.Runtime.CompilerServices;
using Wpf = System.Windows.Controls;

namespace JalreRia.Data
{
    public class WeatherInfo
    {
        private string _windDirectionStr;
        public string WindDirectionStr
        {
            get
            {
                return _windDirectionStr;
            }
            set
            {
                _windDirectionStr = value;
            }
        }

        private double _windDirectionValue = 0.0;
        public double WindDirectionValue
        {
            get
            {
                return _windDirectionValue;
            }
            set
            {
                _windDirectionValue = value;
            }
        }

        /// <summary>
        /// No check is made that the text and the number agree or that the number falls in any
        /// range.
        /// </summary>
        public WeatherInfo(string windDirectionStr, double windDirectionValue)
        {
            this._windDirectionStr = windDirectionStr;
            this._windDirectionValue = windDirectionValue;
            
        }

    }
}
