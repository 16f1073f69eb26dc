/*
 * Models one entry in a layer tree. An entry is either a group node holding sub-layer items or a
 * leaf that points at an online feature service, a shapefile or a map package layer. Both
 * constructors register a unique name in a list shared by every instance, then derive the layer
 * type from the URI and the map package. GetLayerInfo builds a German text from the type and
 * source, and from the extent and scale range of a FeatureLayer once one is attached. Equality
 * compares names alone, and only Name changes raise PropertyChanged.
 */
using Esri.ArcGISRuntime.Layers;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Media;
using TCAMShared.Data;

namespace JalreRia.Data
{
    public class LayerItem : ILayerItem, INotifyPropertyChanged, IEquatable<LayerItem>
    {
        /// <summary>
        /// Holds the names CheckName has handed out across all instances. A name leaves the list
        /// only through RemoveLayerName; renaming through the Name setter does not update it.
        /// </summary>
        private static volatile List<string> _layerNames = new List<string>();  // this is common to all class instances!

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public event PropertyChangedEventHandler PropertyChanged;

        public LayerTypeEnum LayerType { get { return _layerType; } }
        /// <summary>
        /// Explicit implementation, so code holding the item as ILayerItem can overwrite the type
        /// while the public property stays read-only. Setting it here leaves _isOnline unchanged.
        /// </summary>
        LayerTypeEnum ILayerItem.LayerType // interface implementation
        {
            get { return _layerType; }
            set { _layerType = value; }
        }

        /// <summary>
        /// Builds a group item. _uri stays null, so SetLayerType yields Group even when a map
        /// package is given. The sub-layers' Parent is not set here.
        /// </summary>
        public LayerItem(int id, string name, LayerItem[] subLayers,
            string mapPackage = null, bool ensureUniqueName = true)
        {
            _id = id;
            _isActivated = false;

            if (ensureUniqueName)
                _name = CheckName(name);
            else
                _name = name;

            _uri = null;
            _isUriValid = false;
            _isOnline = false;
            _color = Colors.Transparent;

            _subLayers = subLayers;
            _parent = null;

            _baseFeatureLayer = null;
            _mapPackage = mapPackage;

            SetLayerType(mapPackage != null);
        }

        public LayerItem(int id, string name, string uri, Color color,
            string mapPackage = null, bool ensureUniqueName = true)
        {
            _id = id;
            _isActivated = false;

            if (ensureUniqueName)
                _name = CheckName(name);
            else
                _name = name;

            _uri = uri;
            _isUriValid = CheckUri(uri);
            _isOnline = false;
            _color = color;

            _subLayers = null;
            _parent = null;

            _baseFeatureLayer = null;
            _mapPackage = mapPackage;

            // Must run after _uri is assigned, because the type comes from it. It may switch
            // _isOnline back to true after the default above.
            SetLayerType(mapPackage != null);
        }

        /// <summary>
        /// Appends apostrophes until the name is free, then records it. Example: with "Roads" and
        /// "Roads'" already registered, "Roads" becomes "Roads''".
        /// </summary>
        private string CheckName(string name)
        {
            string tempName = name;
            while (_layerNames.Contains(tempName))
                tempName += "'";

            _layerNames.Add(tempName);
            return tempName;
        }

        /// <summary>
        /// Frees a name so CheckName can hand it out again; a name that is not listed is ignored.
        /// Although this is an instance method, it acts on the list shared by all items.
        /// </summary>
        public void RemoveLayerName(string name)
        {
            if (_layerNames.Contains(name))
                _layerNames.Remove(name);
        }

        private bool CheckUri(string uri)
        {
            if (uri == null) return false;
            if (uri.Trim().Length == 0) return false;

            uri = uri.ToLower();

            if (uri.StartsWith("http://") || uri.StartsWith("https://"))
                return true;

            if (uri.EndsWith(".shp"))
                return true;

            return false;
        }

        /// <summary>
        /// Decides in this order: no URI gives Group, then a map package wins, then a URI
        /// containing "http" is an online feature layer, then a .shp ending is a shapefile, and
        /// anything else is Unknown. A .shp path that also contains "http" is therefore classed as
        /// online.
        /// </summary>
        private void SetLayerType(bool isMapPackage)
        {
            if (_uri == null)
            {
                _layerType = LayerTypeEnum.Group;
            }
            else
            {
                if (isMapPackage)
                {
                    _layerType = LayerTypeEnum.MapPackage;
                }
                else
                {
                    if (_uri.Trim().ToLower().Contains("http"))
                    {
                        _layerType = LayerTypeEnum.OnlineFeatureLayer;
                        _isOnline = true;
                    }
                    else
                    {
                        if (_uri.Trim().ToLower().EndsWith(".shp"))
                            _layerType = LayerTypeEnum.Shapefile;
                        else
                            _layerType = LayerTypeEnum.Unknown;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a type-specific header, then the attached layer's WKID, bounds and scale range when
        /// it has a full extent, then the sub-layer count. Unknown adds no header, so its text
        /// holds only those later parts and may be empty.
        /// </summary>
        public string GetLayerInfo()
        {
            string layerInfo = "";

            string source = null;

            if (_mapPackage != null)
                source = "Kartenpaket '" + _mapPackage + "'";

            switch (_layerType)
            {
                case LayerTypeEnum.Group:

                    layerInfo = "Gruppenlayer, ID: " + _id.ToString() +
                    "\n  Name: " + _name + "\n";
                    if (_mapPackage != null)
                    {
                        layerInfo += "  Quelle: " + source + "\n";
                    };
                    break;

                case LayerTypeEnum.OnlineFeatureLayer:

                    // Stays "-" when the URI cannot be parsed; the failure is logged as a warning
                    // and the text is still built.
                    string host = "-";
                    try
                    {
                        var uri = new Uri(_uri);
                        host = uri.Host;
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("uri error: " + ex.ToString());
                    }

                    layerInfo = "Featurelayer, ID: " + _id.ToString() +
                        "\n  Name: " + _name +
                        "\n  Quelle: Featureserver '" + host + "'" +
                        "\n  URI: " + _uri + "\n";

                    break;

                case LayerTypeEnum.MapPackage:

                    layerInfo = "Featurelayer, ID: " + _id.ToString() +
                        "\n  Name: " + _name + "\n";
                    if (_mapPackage != null)
                    {
                        layerInfo += "  Quelle: " + source + "\n";
                    };
                    layerInfo += "  URI: " + _uri + "\n";
                    break;

                case LayerTypeEnum.Shapefile:

                    // The Uri parse serves only as a check: if it throws, the filename stays "-"
                    // although the raw URI is still printed.
                    string filename = "-";
                    try
                    {
                        var uri = new Uri(_uri);
                        filename = Path.GetFileName(_uri);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("uri error: " + ex.ToString());
                    }

                    layerInfo = "Featurelayer, ID: " + _id.ToString() +
                        "\n  Name: " + _name +
                        "\n  Quelle: Shapefile '" + filename + "'" +
                        "\n  URI: " + _uri + "\n";
                    break;

                case LayerTypeEnum.Unknown:
                    break;
            }

            if (_baseFeatureLayer != null)
            {
                Esri.ArcGISRuntime.Geometry.Envelope extent = _baseFeatureLayer.FullExtent;
                if (extent != null)
                {
                    Esri.ArcGISRuntime.Geometry.SpatialReference spatialReference = extent.SpatialReference;
                    int wkid = 0;

                    if (spatialReference != null)
                    {
                        wkid = spatialReference.Wkid;

                    }

                    layerInfo += String.Format("Raumbezug\n  WKID: {0}, Xmin: {1:F2}, Ymin: {2:F2}, Xmax: {3:F2}, Ymax: {4:F2}",
                        wkid, extent.XMin, extent.YMin, extent.XMax, extent.YMax);

                    layerInfo += "\nMaßstab min/max: ";
                    // A NaN scale prints as "-", giving "-/-" when neither bound is set. Set
                    // values use two decimals in the current culture.
                    if (!double.IsNaN(_baseFeatureLayer.MinScale))
                        layerInfo += String.Format("{0:F2}/", _baseFeatureLayer.MinScale);
                    else
                        layerInfo += "-/";

                    if (!double.IsNaN(_baseFeatureLayer.MaxScale))
                        layerInfo += String.Format("{0:F2}", _baseFeatureLayer.MaxScale);
                    else
                        layerInfo += "-";

                    layerInfo += "\n";
                }
            }

            // Counts only direct children, so an empty array prints "Unterlayer: 0".
            if (_subLayers != null)
                layerInfo += "Unterlayer: " + _subLayers.Count().ToString();

            return layerInfo;
        }

        private int _id;
        public int ID { get => _id; }

        private bool _isActivated;
        public bool IsActivated
        {
            get
            {
                return _isActivated;
            }
            set
            {
                _isActivated = value;
            }
        }

        /// <summary>
        /// Only group items hide the check box; every other type, Unknown included, shows one.
        /// </summary>
        public bool ShowCheckBox { get => (_layerType != LayerTypeEnum.Group); }

        private string _name;
        /// <summary>
        /// This is the only property that raises PropertyChanged, and only when the new value
        /// differs.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string _uri;
        public string Uri { get => _uri; }

        private bool _isUriValid;
        public bool IsUriValid { get => _isUriValid; }

        private bool _isOnline;
        public bool IsOnline
        {
            get { return _isOnline; }
            set { _isOnline = value; }
        }

        private Color _color;
        public Color Color { get => _color; }

        private LayerItem[] _subLayers;
        public LayerItem[] SubLayers { get => _subLayers; }

        private LayerItem _parent;
        public LayerItem Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        private string _mapPackage;
        public string MapPackage
        {
            get { return _mapPackage; }
            set { _mapPackage = value; }
        }

        private FeatureLayer _baseFeatureLayer;
        public FeatureLayer BaseFeatureLayer
        {
            get { return _baseFeatureLayer; }
            set { _baseFeatureLayer = value; }
        }

        /// <summary>
        /// Set by SetLayerType during construction and changeable later only through the ILayerItem
        /// setter.
        /// </summary>
        private LayerTypeEnum _layerType; // kann später gesetzt werden!
        public string ToolTip => "Durch einen Klick auf das Symbol können Sie\ndirekt auf den Layer zoomen, falls im Kartenpaket, etc.\nein entsprechender Extent festgelegt wurde.";

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Two items are equal when their names match case-sensitively; ID, URI and every other
        /// field are ignored. Items created with ensureUniqueName false can therefore be equal
        /// while differing otherwise.
        /// </summary>
        public bool Equals(LayerItem other)
        {
            if (other == null)
                return false;
            else
                return _name.Equals(other.Name);
        }
    }
}
