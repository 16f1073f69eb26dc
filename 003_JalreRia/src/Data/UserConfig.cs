/*
 * Holds the user settings and describes how a property grid shows them. Attributes set each
 * setting's category, label, order, editor and choice list, and CategoryOrder ranks the
 * categories. The constructor fills in defaults through ResetUserConfig, SetUserConfig copies
 * another instance's values into this one, and Clone makes an independent copy through an XML
 * round trip. TryGetInitialExtent and HasInitialExtent apply the same test to the stored extent
 * fields. Basemap is a cloneable, notifying record of a name, URI and URL type, with its own grid
 * labels.
 */
using Esri.ArcGISRuntime.Geometry;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using JalreRia.EditorTemplateSelector;
using JalreRia.Helpers;
using JalreRia.UserControls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace JalreRia.Data
{
    /// <summary>
    /// CategoryOrder fixes the sequence of grid sections, from Anwendungsstart at 0 to Sonstiges at
    /// 9. Each property's Category string names the section it appears in.
    /// </summary>
    [Serializable()]
    [DisplayName("Konfiguration")]
    [CategoryOrder("Anwendungsstart", 0), CategoryOrder("Esri ArcGIS Runtime Named User Lizenz", 1), CategoryOrder("Grundkarte", 2),
        CategoryOrder("Kartenpaket", 3), CategoryOrder("Layer", 4), CategoryOrder("Ortssuche", 5),
         CategoryOrder("Standardpfad", 6),
         CategoryOrder("Lageverlauf", 7),
         CategoryOrder("Logdatei", 8), CategoryOrder("Sonstiges", 9)]
    public class UserConfig
    {

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        // Anwendungsstart

        [Category("Anwendungsstart")]
        [DisplayName("Persönliche Karte nach dem Start der Lagekartenanwendung anzeigen [*]")]
        [PropertyOrder(0)]
        public bool ShowPersonalMapOnStart { get; set; }

        // ArcGIS Lizenz

        [Category("Esri ArcGIS Runtime Named User Lizenz")]
        [DisplayName("Name [*]")]
        [Editor(typeof(NamedUserNameEditor), typeof(NamedUserNameEditor))]
        [PropertyOrder(1)]
        public string EsriLicenseUser { get; set; }

        /// <summary>
        /// GetEsriLicensePassword runs this stored value through Cipher.Decrypt, so the property
        /// holds the encrypted form, not the plain text.
        /// </summary>
        [Category("Esri ArcGIS Runtime Named User Lizenz")]
        [DisplayName("Kennwort [*]")]
        [PropertyOrder(2)]
        [Editor(typeof(CipherPasswordEditor), typeof(CipherPasswordEditor))]
        public string EsriLicensePassword { get; set; }

        [Category("Esri ArcGIS Runtime Named User Lizenz")]
        [DisplayName("Lizenzschlüssel (wird automatisch erzeugt) [*]")]
        [Description("Ein neuer Lizenzschlüssel wird erst nach dem Neustart der Lagekartenanwendung aktiv.")]
        [PropertyOrder(3)]
        [Editor(typeof(ReadOnlyTextEditor), typeof(ReadOnlyTextEditor))]
        public string EsriLicenseString { get; set; }

        [Category("Esri ArcGIS Runtime Named User Lizenz")]
        [DisplayName("Lizenzschlüssel gültig bis zum [*]")]
        [Description("Ein neuer Lizenzschlüssel wird erst nach dem Neustart der Lagekartenanwendung aktiv.")]
        [PropertyOrder(4)]
        [Editor(typeof(LicenseValidEditor), typeof(LicenseValidEditor))]
        public string EsriLicenseValidUtilInfo { get; set; }

        [Category("Esri ArcGIS Runtime Named User Lizenz")]
        [DisplayName("Lizenzlevel [*]")]
        [Description("Ein neuer Lizenzlevel wird erst nach dem Neustart der Lagekartenanwendung aktiv.")]
        [PropertyOrder(5)]
        [Editor(typeof(LicenseLevelEditor), typeof(LicenseLevelEditor))]
        public string EsriLicenseLevelInfo { get; set; }

        /// <summary>
        /// ResetUserConfig turns this on.
        /// </summary>
        [Category("Esri ArcGIS Runtime Named User Lizenz")]
        [DisplayName("Lizenzschlüssel automatisch erzeugen/erneuern [*]")]
        [Description("Falls beim Start der Lagekartenanwendung der ArcGIS Lizenzserver erreichbar ist, " +
            "wird versucht ein Lizenzschlüssel zu erzeugen bzw. den aktuellen zu erneuern.")]
        [PropertyOrder(6)]
        public bool EsriLicenseAutoRenew { get; set; }

        // Grundkarte

        [Category("Grundkarte")]
        [DisplayName("Liste der Grundkarten (Map Server, .tpk-Dateien)")]
        [PropertyOrder(1)]
        public UserConfigBasemaps Basemaps { get; set; }

        [Category("Grundkarte")]
        [DisplayName("Name der initialen Grundkarte")]
        [PropertyOrder(2)]
        public string InitialBasemapName { get; set; }

        [Category("Grundkarte")]
        [DisplayName("Initialer Kartenausschnitt, Xmin")]
        [PropertyOrder(3)]
        public double InitialExtentXmin { get; set; }

        [Category("Grundkarte")]
        [DisplayName("Initialer Kartenausschnitt, Ymin")]
        [PropertyOrder(4)]
        public double InitialExtentYmin { get; set; }

        [Category("Grundkarte")]
        [DisplayName("Initialer Kartenausschnitt, Xmax")]
        [PropertyOrder(5)]
        public double InitialExtentXmax { get; set; }

        [Category("Grundkarte")]
        [DisplayName("Initialer Kartenausschnitt, Ymax")]
        [PropertyOrder(6)]
        public double InitialExtentYmax { get; set; }

        /// <summary>
        /// The initial extent counts only when this is positive and not int.MaxValue, so the reset
        /// default of 0 disables it.
        /// </summary>
        [Category("Grundkarte")]
        [DisplayName("Initialer Kartenausschnitt, Referenzsystem WKID [*]")]
        [PropertyOrder(7)]
        public int SpatialReferenceWkId { get; set; }

        /// <summary>
        /// Choices come from OverviewMapExtentScaleItemsSource; reset sets 0.
        /// </summary>
        [Category("Grundkarte")]
        [DisplayName("Übersichtskarte")]
        [PropertyOrder(8), ItemsSource(typeof(OverviewMapExtentScaleItemsSource))]
        public double OverviewMapExtentScale { get; set; }

        // Kartenpaket 

        [Category("Kartenpaket")]
        [DisplayName("Pfad zur .mpk-Datei oder URL zum Dynamic Map Sericve [*]")]
        [Description("Das .mpk-Kartenpaket muss eine .msd-Datei enthalten")]
        [PropertyOrder(1)]
        [Editor(typeof(PropertyGridFilePicker), typeof(PropertyGridFilePicker))]
        public string MapPackagePath { get; set; }

        // Layer

        [Category("Layer")]
        [DisplayName("Liste der Layer (Feature Server, .shp-Dateien)")]
        [PropertyOrder(1)]
        public UserConfigLayers Layers { get; set; }

        /// <summary>
        /// ResetUserConfig sets an empty list, but SetUserConfig takes over the source's reference,
        /// which may be null.
        /// </summary>
        [Category("Layer")]
        [DisplayName("Namen der initialen Layer")]
        [PropertyOrder(2)]
        public List<string> InitialLayerNames { get; set; }

        /// <summary>
        /// Choices come from LayerTransparencyItemsSource; reset sets 90.
        /// </summary>
        [Category("Layer")]
        [DisplayName("Transparenz")]
        [PropertyOrder(3)]
        [ItemsSource(typeof(LayerTransparencyItemsSource))]
        public int Transparency { get; set; }

        /// <summary>
        /// Browsable(false) hides this from the grid, but SetUserConfig still copies it.
        /// </summary>
        [Category("Layer")]
        [DisplayName("Zeichnungsobjekte im XML Format")]
        [PropertyOrder(4)]
        [Editor(typeof(ReadOnlyTextEditor), typeof(ReadOnlyTextEditor))]
        [Browsable(false)]
        public string GraphicObjectsAsXml { get; set; }

        // Ortssuche

        [Category("Ortssuche")]
        [DisplayName("URL (Geocode Server)")]
        [PropertyOrder(1)]
        public string GeocodeSourceURI { get; set; }

        [Category("Ortssuche")]
        [DisplayName("Sicherheitstoken (optional)")]
        [PropertyOrder(2)]
        public string GeocodeSecurityToken { get; set; }

        // Pfade

        [Category("Standardpfad")]
        [DisplayName("Kartendateien, allgemeines Verzeichnis, z.B. Netzlaufwerk")]
        [PropertyOrder(1)]
        [Editor(typeof(PropertyGridFolderPicker), typeof(PropertyGridFolderPicker))]
        public string MapCommonFileLocation { get; set; }

        // Lageverlauf

        [Category("Lageverlauf")]
        [DisplayName("Verzeichnis")]
        [PropertyOrder(1)]
        [Editor(typeof(PropertyGridFolderPicker), typeof(PropertyGridFolderPicker))]
        public string MapProgressionFileLocation { get; set; }

        /// <summary>
        /// Measured in minutes according to its label; reset sets 1.
        /// </summary>
        [Category("Lageverlauf")]
        [DisplayName("Intervall für die automatische Aufzeichnung [Minuten]")]
        [PropertyOrder(2)]
        public int MapProgressionIntervall { get; set; }

        [Category("Lageverlauf")]
        [DisplayName("Exportpfad für den Lagekartenviewer")]
        [PropertyOrder(3)]
        [Editor(typeof(PropertyGridFilePicker), typeof(PropertyGridFilePicker))]
        public string ExportToViewerPath { get; set; }

        [Category("Lageverlauf")]
        [DisplayName("Immer das letzte Lagebild für den Viewer exportieren")]
        [Description("Durch Aktivierung dieser Oprion wirde immer das zuletzt erzeugte Lagebild für den Lagekartenviewer exportiert")]
        [PropertyOrder(4)]
        public bool AlwaysExportLastMapProgessionImageToViewerPath { get; set; }

        // Logdatei
        [Category("Logdatei")]
        [DisplayName("Pfad")]
        [PropertyOrder(1)]
        [Editor(typeof(PropertyGridFilePicker), typeof(PropertyGridFilePicker))]
        public string LogFilePath { get; set; }

        [Category("Logdatei")]
        [DisplayName("Granularität")]
        [PropertyOrder(2)]
        [ItemsSource(typeof(LogLevelsItemsSource))]
        public string LogFileLevel { get; set; }

        // Sonstiges
        [Category("Sonstiges")]
        [DisplayName("Eigene Bemerkung")]
        [PropertyOrder(1)]
        public string Remark { get; set; }

        /// <summary>
        /// Every new instance starts from the defaults in ResetUserConfig, so AppLocations.Instance
        /// must be usable whenever one is constructed.
        /// </summary>
        public UserConfig()
        {
            ResetUserConfig();
        }

        /// <summary>
        /// Restores defaults: zero extent and WKID, so HasInitialExtent is false; new empty base
        /// map, layer and initial-name collections; automatic license renewal on; transparency 90;
        /// log level "fein"; default map, log and export paths from AppLocations.Instance.
        /// </summary>
        public void ResetUserConfig()
        {
            InitialExtentXmin = 0.0D;
            InitialExtentYmin = 0.0D;
            InitialExtentXmax = 0.0D;
            InitialExtentYmax = 0.0D;
            SpatialReferenceWkId = 0;
            MapPackagePath = null;
            InitialBasemapName = null;

            Basemaps = new UserConfigBasemaps();
            OverviewMapExtentScale = 0.0D;

            Layers = new UserConfigLayers();
            InitialLayerNames = new List<string>();

            GeocodeSourceURI = null;

            EsriLicenseUser = null;
            EsriLicensePassword = null;
            EsriLicenseString = null;
            EsriLicenseValidUtilInfo = null;
            EsriLicenseLevelInfo = null;
            EsriLicenseAutoRenew = true;

            ShowPersonalMapOnStart = false;

            Transparency = 90;

            GraphicObjectsAsXml = null;

            MapCommonFileLocation = AppLocations.Instance.DefaultMapCommonPath;

            Remark = null;
            LogFileLevel = "fein";
            LogFilePath = AppLocations.Instance.DefaultLogFilePath;

            ExportToViewerPath = AppLocations.Instance.DefaultExportToViewerPath;

            // lageverlauf
            MapProgressionFileLocation = null;
            MapProgressionIntervall = 1;
        }

        /// <summary>
        /// Copies each value from uc one by one. Basemaps, Layers and InitialLayerNames are
        /// assigned as references, so both configs then share those collections; pass a Clone to
        /// avoid that sharing. A null uc throws NullReferenceException at the first line.
        /// </summary>
        public void SetUserConfig(UserConfig uc)
        {
            InitialExtentXmin = uc.InitialExtentXmin;
            InitialExtentYmin = uc.InitialExtentYmin;
            InitialExtentXmax = uc.InitialExtentXmax;
            InitialExtentYmax = uc.InitialExtentYmax;
            SpatialReferenceWkId = uc.SpatialReferenceWkId;
            MapPackagePath = uc.MapPackagePath;
            InitialBasemapName = uc.InitialBasemapName;

            Basemaps = uc.Basemaps;
            OverviewMapExtentScale = uc.OverviewMapExtentScale;

            Layers = uc.Layers;
            InitialLayerNames = uc.InitialLayerNames;

            GeocodeSourceURI = uc.GeocodeSourceURI;

            EsriLicenseUser = uc.EsriLicenseUser;
            EsriLicensePassword = uc.EsriLicensePassword;
            EsriLicenseString = uc.EsriLicenseString;
            EsriLicenseValidUtilInfo = uc.EsriLicenseValidUtilInfo;
            EsriLicenseLevelInfo = uc.EsriLicenseLevelInfo;
            EsriLicenseAutoRenew = uc.EsriLicenseAutoRenew;

            Transparency = uc.Transparency;
            GraphicObjectsAsXml = uc.GraphicObjectsAsXml;

            MapCommonFileLocation = uc.MapCommonFileLocation;

            Remark = uc.Remark;
            LogFileLevel = uc.LogFileLevel;
            LogFilePath = uc.LogFilePath;

            ExportToViewerPath = uc.ExportToViewerPath;
            AlwaysExportLastMapProgessionImageToViewerPath = uc.AlwaysExportLastMapProgessionImageToViewerPath;
            ShowPersonalMapOnStart = uc.ShowPersonalMapOnStart;
            GeocodeSecurityToken = uc.GeocodeSecurityToken;

            // lageverlauf
            MapProgressionFileLocation = uc.MapProgressionFileLocation;
            MapProgressionIntervall = uc.MapProgressionIntervall;
        }

        /// <summary>
        /// Serializes this object to an XML string and reads it back, so nested collections become
        /// new objects. Any failure is logged and returns null, so callers must check the result.
        /// </summary>
        public UserConfig Clone() // deep copy
        {
            UserConfig myClone = null;
            try
            {
                DeSerializer deSerializer = new DeSerializer();
                string serializedObject = deSerializer.SerializeObjectToXmlString<UserConfig>(this);
                myClone = deSerializer.DeSerializeObjectFromXmlString<UserConfig>(serializedObject);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "cannot clone user config");
                myClone = null;
            }

            return myClone;
        }

        /// <summary>
        /// Returns an envelope only when no coordinate is NaN and the WKID is positive and not
        /// int.MaxValue; otherwise it returns null. With the reset defaults (all zeros, WKID 0) the
        /// result is null. If building the envelope or the spatial reference throws, the error is
        /// logged and null is returned as well.
        /// </summary>
        public Envelope TryGetInitialExtent() // Possibly null :(
        {
            Envelope e = null;

            if (!double.IsNaN(InitialExtentXmin)
   && !double.IsNaN(InitialExtentYmin)
   && !double.IsNaN(InitialExtentXmax)
   && !double.IsNaN(InitialExtentYmax)
   && SpatialReferenceWkId != int.MaxValue
   && SpatialReferenceWkId > 0)
            {
                try
                {
                    e = new Envelope(InitialExtentXmin, InitialExtentYmin, InitialExtentXmax, InitialExtentYmax,
                    SpatialReference.Create(SpatialReferenceWkId));
                }
                catch (Exception ex)
                {
                    e = null;
                    _logger.Error("Envelope error: " + ex.ToString());
                }
            }
            return e;
        }

        /// <summary>
        /// Applies the same test as TryGetInitialExtent without building anything, so true does not
        /// guarantee a non-null envelope from it.
        /// </summary>
        public bool HasInitialExtent()
        {
            return (!double.IsNaN(InitialExtentXmin)
   && !double.IsNaN(InitialExtentYmin)
   && !double.IsNaN(InitialExtentXmax)
   && !double.IsNaN(InitialExtentYmax)
   && SpatialReferenceWkId != int.MaxValue
   && SpatialReferenceWkId > 0);
        }

        /// <summary>
        /// Returns Cipher.Decrypt applied to the stored EsriLicensePassword.
        /// </summary>
        public string GetEsriLicensePassword()
        {
            Cipher c = new Cipher();
            return c.Decrypt(EsriLicensePassword);
        }
    }

    /// <summary>
    /// One base map entry edited in the grid. Unlike LayerItem.Name, each setter raises
    /// PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    [Serializable()]
    [DisplayName("Grundkarte")]
    public class Basemap : ICloneable, INotifyPropertyChanged
    {
        [DisplayName("Name")]
        [PropertyOrder(1)]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        [DisplayName("Service-URL oder .tpk-Pfad")]
        [PropertyOrder(2)]
        public string URI
        {
            get => _uRI;
            set
            {
                _uRI = value;
                OnPropertyChanged("URI");
            }
        }

        /// <summary>
        /// Its label says it applies only to service URLs; the choices come from
        /// BasemapURLTypeItemsSource.
        /// </summary>
        [DisplayName("Typ (nur bei Service-URL)")]
        [PropertyOrder(3)]
        [ItemsSource(typeof(BasemapURLTypeItemsSource))]
        public int URLType
        {
            get => _uRLType;
            set
            {
                _uRLType = value;
                OnPropertyChanged("URLType");
            }
        }

        /// <summary>
        /// Assigns through the setters, but no handler can be subscribed yet, so no event reaches
        /// anyone.
        /// </summary>
        public Basemap()
        {
            Name = null;
            URI = null;
            URLType = 0;
        }

        private string _name;
        private string _uRI;
        private int _uRLType;

        /// <summary>
        /// Shows "Neu" for an entry without a name, such as one just made by the default
        /// constructor.
        /// </summary>
        public override string ToString()
        {
            if (Name == null)
                return "Neu";
            else
                return Name;
        }

        /// <summary>
        /// Copies the three values into a new Basemap. Strings are immutable, so the copy is
        /// independent, and PropertyChanged subscribers are not carried over.
        /// </summary>
        public object Clone()
        {
            return new Basemap()
            {
                Name = this.Name,
                URI = this.URI,
                URLType = this.URLType
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so the null check and the call use the same
        /// handler list even if a handler unsubscribes in between.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
