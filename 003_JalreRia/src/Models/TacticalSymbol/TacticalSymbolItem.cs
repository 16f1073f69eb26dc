/*
 * Holds one tactical symbol entry for binding: a path, a name whose changes raise PropertyChanged,
 * and an image URI that is turned into a small bitmap each time Image is read.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace JalreRia.Models.TacticalSymbol {
    class TacticalSymbolItem : INotifyPropertyChanged {
        // 속성 변경 이벤트 핸들러
        public event PropertyChangedEventHandler PropertyChanged;

        // 항목 경로
        public string Path {
            get;
            set;
        }

        private string _tsName;

        // 항목 이름
        public string Name {
            get => _tsName;
            set {
                // Assigning an equal string raises no event.
                if (_tsName != value) {
                    _tsName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        private string _tsImageUri;

        // 항목 기호
        public string ImageUri {
            get => _tsImageUri;
            set {
                // Unlike Name, this setter raises no PropertyChanged, for either ImageUri or
                // Image.
                _tsImageUri = value;
            }
        }

        public BitmapSource Image {
            get {
                if(_tsImageUri != null) {
                    // This constructor needs an absolute URI; a relative path throws
                    // UriFormatException.
                    Uri uri = new Uri(_tsImageUri);
                    // Every read of Image builds and decodes a new bitmap.
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = uri;
                    // Setting both height and width decodes to exactly 30 by 30, ignoring the
                    // source's aspect ratio.
                    image.DecodePixelHeight = 30;
                    image.DecodePixelWidth = 30;
                    image.EndInit();

                    return image;

                } else {
                    return null;
                }
            }
        }

        private void OnPropertyChanged(string name) {
            // 속성이 변경되면 속성변경 이벤트 핸들러에 속성변경 이벤트를 일으킴
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }
}
