/*
 * Holds one gallery entry for a map file: a tag, a file name and a full path, each exposed as a
 * property that notifies bindings through PropertyChanged. The three values are independent;
 * nothing here derives the name from the path or validates either.
 */
using System.ComponentModel;

namespace JalreRia.Data
{
    public class MapFileGalleryListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _tag;
        /// <summary>
        /// Each setter raises PropertyChanged with its property's name only when the value differs,
        /// so assigning the same string twice notifies once.
        /// </summary>
        public string Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        private string _mapFile;
        public string MapFile
        {
            get
            {
                return _mapFile;
            }
            set
            {
                if (_mapFile != value)
                {
                    _mapFile = value;
                    OnPropertyChanged("MapFile");
                }
            }
        }

        private string _mapFileFullPath;
        public string MapFileFullPath
        {
            get
            {
                return _mapFileFullPath;
            }
            set
            {
                if (_mapFileFullPath != value)
                {
                    _mapFileFullPath = value;
                    OnPropertyChanged("MapFileFullPath");
                }
            }
        }

        public MapFileGalleryListItem()
        {

        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
