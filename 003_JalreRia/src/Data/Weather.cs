/*
 * Pairs a weather description with an image file name and turns that name into a WPF image from
 * the application's Resources/Images folder; only Description changes are announced.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JalreRia.Data
{
    class Weather : INotifyPropertyChanged
    {
        private string _description;
        private string _imageUri;

        public event PropertyChangedEventHandler PropertyChanged;

        public Weather(string description, string imageUri)
        {
            _description = description;
            _imageUri = imageUri;
        }

        public string Description
        {
            get { return _description; }
            set {  
                if (_description != value) 
                { 
                    _description = value;
                    OnPropertyChanged("Description");
                } 
            }
        }

        public string ImageUri
        {
            get { return _imageUri; }
        }

        public ImageSource Image
        {
            get {  return new BitmapImage(new Uri("pack://application:,,,/Resources/Images/" + _imageUri)) ; }
        }

        private void OnPropertyChanged(string name)
        {
            // Copying the delegate first means that a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

        }

    }
                    
}
