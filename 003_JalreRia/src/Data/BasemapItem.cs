/*
 * Holds one basemap choice for the UI. The constructor classifies the given URI once: one starting
 * with "http" is an online tiled or image service, and one ending in ".tpk" is a local tile
 * package. From that it fills the type, the short info code, the tooltip and the pack icon path.
 * Validity is checked separately by CheckUri, so IsUriValid and the chosen type come from two
 * different tests. Extent starts null and is filled only through its setter. Together with the
 * type and URI it feeds the text that GetBasemapInfo builds. Only a change of Name raises
 * PropertyChanged.
 */
using System;
using Esri.ArcGISRuntime.Geometry;
using System.ComponentModel;

namespace JalreRia.Data
{
    /// <summary>
    /// Kapselung für die den Status der Basemap
    /// </summary>
    public class BasemapItem : INotifyPropertyChanged
    {
        // implements INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name Buttontext
        /// </summary>
        private string _name;

        /// <summary>
        /// Basemap ist aktiv
        /// </summary>
        private bool _isActivated;

        /// <summary>
        /// Basemap-uri z.B. 
        /// lokale tpk-Datei, 
        /// TiledMapLayer / WebService, 
        /// ImageMapLayer / WebService,
        /// </summary>
        private string _uri;

        /// <summary>
        /// Die URI ist syntaktisch zulässig
        /// </summary>
        private bool _isUriValid;

        /// <summary>
        /// Der RaumBezug
        /// </summary>
        private Envelope _extent;

        /// <summary>
        /// Basemap ist ein Online-Service (Online- oder Inhaus-Service)
        /// </summary>
        private bool _isOnline;

        /// <summary>
        /// Basemap wird in Kacheln aufgerufen
        /// </summary>
        private bool _isTiled;

        private string _info;

        private string _tooltip;

        private string _icon;

        /// <summary>
        /// Set only by the constructor and read by GetBasemapInfo; when the URI is neither http nor
        /// .tpk it keeps the enum's default value.
        /// </summary>
        private BasemapTypeEnum _basemapType;

        public string Name
        {
            get{ return _name; }
            // Raises PropertyChanged only when the new text differs, so re-assigning the current
            // name raises nothing.
            set { if (_name != value) { _name = value;OnPropertyChanged("Name"); } }
        }

        public bool IsActivated
        {
            get{ return _isActivated; }
            set { _isActivated = value;}
        }

        public string Uri
        {
            get{ return _uri; }
        }

        public bool IsUriValid
        {
            get{ return _isUriValid; }
        }

        public Envelope Extent
        {
            get{ return _extent; }
            set{ _extent = value; }
        }

        public bool IsOnline
        {
            get{ return _isOnline; }
        }

        public bool IsTiled
        {
            get{ return _isTiled; }
        }

        public string Info
        {
            get { return _info; }
            set { _info = value; }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            set {_tooltip = value; }
        }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public BasemapItem(string name, string uri, bool isTiled)
        {
            _name = name;
            _isActivated=false;
            _uri = uri;

            _isUriValid = CheckUri(uri);

            _extent = null;

            _isOnline = false;

            // A null URI gives UNDEFINED and leaves IsTiled false and Info, Tooltip and Icon null.
            if (_uri == null)
            {
                _basemapType = BasemapTypeEnum.UNDEFINED;
            }
            else
            {
                if (_uri.Trim().ToLower().StartsWith("http"))
                {
                    _isTiled = isTiled;

                    // Basemap is in Kacheln aufgeteilt
                    if (isTiled)
                    {
                        _basemapType = BasemapTypeEnum.ArcGISTiledMapServiceLayer;

                        _info = "TSL";
                        _tooltip = "ArcGIS Tiled Map Service Layer (Online- oder Inhaus-Service)";
                        _icon = "pack://application:,,,/Resources/Images/ArcGISTiledMapServiceLayer.png";
                    }
                    else
                    {
                        _basemapType = BasemapTypeEnum.ArcGISImageServiceLayer;

                        _info = "ISL";
                        _tooltip = "ArcGIS Image Service Layer (Online- oder Inhaus-Service)";
                        _icon = "pack://application:,,,/Resources/Images/ArcGISImageServiceLayer.png";
                    }

                    _isOnline = true;
                }
                else
                {
                    // A local .tpk is treated as tiled whatever isTiled says; any other non-http
                    // URI matches no branch, so type, info, tooltip and icon stay unset and
                    // IsTiled stays false.
                    if (_uri.Trim().ToLower().EndsWith(".tpk"))
                    {
                        // Basemap ist eine lokale .tpk-Datei
                        _isTiled = true;

                            _basemapType = BasemapTypeEnum.ArcGISLocalTiledLayer;

                            _info = "LTL";
                            _tooltip = "ArcGIS Local Tiled Layer (lokale .tpk-Datei)";
                            _icon = "pack://application:,,,/Resources/Images/ArcGISLocalTiledLayer.png";
                    }
                }
            }
        }

        private bool CheckUri(string uri)
        {
            // Null, empty and whitespace-only URIs are invalid; the rest is matched
            // case-insensitively against the two schemes or the .tpk extension.
            if (uri == null) return false;
            if (uri.Trim().Length == 0) return false;

            uri = uri.ToLower();
            return (uri.StartsWith("http://") || uri.StartsWith("https://") || uri.EndsWith(".tpk"));
        }

        public string GetBasemapInfo()
        {
            // The result always starts with this heading; a source line is added only for the
            // three known types, so an undefined type yields just the heading plus any extent
            // block.
            string basemapInfo = "Basiskarte";

            switch (_basemapType)
            {
                case BasemapTypeEnum.ArcGISTiledMapServiceLayer:
                    basemapInfo += "\n  Quelle: ArcGISTiledMapServiceLayer '" + _uri + "'";
                    break;

                case BasemapTypeEnum.ArcGISImageServiceLayer:
                    basemapInfo += "\n  Quelle: ArcGISImageServiceLayer '" + _uri + "'";
                    break;

                case BasemapTypeEnum.ArcGISLocalTiledLayer:
                    basemapInfo += "\n  Quelle: ArcGISLocalTiledLayer '" + _uri + "'";
                    break;
            }

            if (_extent != null)
            {
                SpatialReference spatialReference = _extent.SpatialReference;
                // An extent without a spatial reference is reported with WKID 0.
                int wkid = 0;

                if(spatialReference != null)
                {
                    wkid = spatialReference.Wkid;
                }

                // Coordinates are printed with two decimals in the current culture, e.g. an XMin
                // of 3456789.123 appears as 3456789.12, using the culture's decimal separator.
                basemapInfo += "\nRaumbezug\n" + string.Format("  WKID: {0}, Xmin: {1:F2}, Ymin: {2:F2}, Xmax: {3:F2}, Ymax: {4:F2}", wkid, _extent.XMin, _extent.YMin, _extent.XMax, _extent.YMax) + "\n";
            }

            return basemapInfo;
        }

        private void OnPropertyChanged(string name)
        {
            // Skips raising the event when nobody has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
