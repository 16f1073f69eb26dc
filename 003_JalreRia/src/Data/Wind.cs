/*
 * Holds one wind direction for data binding: a label, a numeric direction value and an image file
 * name. Direction and DirectionValue raise PropertyChanged only when the new value differs, while
 * ImageUri is fixed at construction and Image builds a bitmap from it on each read.
 */
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;

namespace JalreRia.Data
{
    public class Wind : INotifyPropertyChanged
    {
        public const string CHANGE_WIND_DIRECTION_NAVIGATION_PARAMETER = "ChangeWindDirection";
        public const double WINDSTILL = -333d;
        #region Member Variables
        private string _direction;
        private string _imageUri;
        private double _directionValue;
        #endregion // Member Variables
        public event PropertyChangedEventHandler PropertyChanged;
        #region Constructor
        public Wind(string direction, double directionVal, string imageUri)
        {
            _direction = direction;
            _directionValue = directionVal;
            _imageUri = imageUri;
        }
        #endregion // Constructor
        #region Public Properties
        public string Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    OnPropertyChanged("Direction");
                }
            }
        }

        public double DirectionValue
        {
            get
            {
                return _directionValue;
            }
            set
            {
                // Uses exact double comparison, so assigning the same value raises nothing.
                if (_directionValue != value)
                {
                    _directionValue = value;
                    OnPropertyChanged("DirectionValue");
                }
            }
        }

        public string ImageUri
        {
            get { return _imageUri; }
        }

        public ImageSource Image
        {
            get { return new BitmapImage(new Uri("pack://application:,,,/Resources/Images/" + _imageUri)); }
        }

        #endregion // Public Properties

        private void OnPropertyChanged(string name)
        {
            // Copies the handler to a local first, so an unsubscribe between the null check and
            // the call can't leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
