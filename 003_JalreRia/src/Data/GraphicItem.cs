/*
 * Describes one graphic for display in a bindable list: it is created from a type and an id, gets
 * a fresh GUID string of its own, and derives its display text from type and id once at
 * construction.
 */
using System;
using System.ComponentModel;


namespace JalreRia.Data
{
    public class GraphicItem : INotifyPropertyChanged
    {
        public const string SHOW_SELECTED_GRAPHIC_IN_MAP_NAVIGATION_PARAMETER = "ShowSelectedGraphicInMap";

        private string _displayName;

        private string _graphicType;

        private string _graphicId;

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
                // Each setter in this class raises PropertyChanged even when the value is
                // unchanged.
                OnPropertyChanged("DisplayName");
            }
        }

        public string GraphicType
        {
            get
            {
                return _graphicType;
            }
            set
            {
                _graphicType = value;
                OnPropertyChanged("GraphicType");
            }
        }

        public string GraphicId
        {
            get
            {
                return _graphicId;
            }
            set
            {
                _graphicId = value;
                OnPropertyChanged("GraphicId");
            }
        }

        public string GuidStr
        {
            get; set;
        }

        public GraphicItem(string graphicType, string graphicId)
        {
            _graphicType = graphicType;
            // The GUID is new per instance, so two items with the same type and id remain
            // distinguishable.
            GuidStr = Guid.NewGuid().ToString();

            _graphicId = graphicId;

            // DisplayName is not recomputed when GraphicType or GraphicId change later; e.g. type
            // "Polygon" and id "12" give "Polygon, 12".
            _displayName = string.Format("{0}, {1}", _graphicType, _graphicId);
        }

        public override string ToString()
        {
            // Lists that show the object through ToString display this text.
            return DisplayName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

    }
}
