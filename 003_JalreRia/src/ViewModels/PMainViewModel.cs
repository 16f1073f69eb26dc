/*
 * Drives the main map window: it holds the bindable state of the ribbon, the detail panel and the
 * map info bar, builds the helper view models and the GraphicModel in InitializeAsync, and
 * attaches the map's mouse, key and navigation handlers. Each completed map navigation runs
 * MapViewNavigationCompleted, which shifts the stored extents, redraws graphics and calls
 * UpdateMapInfo to refresh the tooltip, overview frame, scale text and scale bar. Alarm, weather,
 * circle, selection-list and message popups are separate windows. Each is created on first use
 * with its view placed in a named region, and is then fed by RequestNavigate with parameters.
 * Results from these popups come back through OnNavigatedTo, which handles only the first of its
 * known parameters that is present, in a fixed order. Up to nine message windows are tracked
 * through _createdMessageCount and their visibility, and the initial view and the saved graphics
 * are read from and written to Settings.Default.UserConfig.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using NLog;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Xml;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.Models;
using JalreRia.Properties;
using JalreRia.SubWindows;
using JalreRia.Views;
using TCAMShared.Data;

namespace JalreRia.ViewModels
{
    public class PMainViewModel : BindableBase, INavigationAware
    {
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cache keyed by icon directory, meaning the part before the last "/". For each directory
        /// it holds the file-name-to-display-name table that GraphicsUtil.GetSymbolNameDict
        /// returned. A directory is read only the first time AddEntryToTacticalSymbolPath2NameDic
        /// meets it, and later lookups reuse the stored table. A null table is stored too, so such
        /// a directory is not read again.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _tacticalSymbolPath2NameDic = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The five helper view models below are created in InitializeAsync and stay null until it
        /// has run. The internal getters expose them to the rest of the assembly.
        /// CreateUserConfigFromCurrentView reads BasemapVM and LayerVM, and the detail-panel
        /// commands and the description helpers call into GraphicModelVM.
        /// </summary>
        private BasemapViewModel _basemapViewModel;
        internal BasemapViewModel BasemapVM
        {
            get { return _basemapViewModel; }
        }
        private LayerViewModel _layerViewModel;
        internal LayerViewModel LayerVM
        {
            get { return _layerViewModel; }
        }
        private GeoSearchViewModel _geoSearchViewModel;
        internal GeoSearchViewModel GeoSearchVM
        {
            get { return _geoSearchViewModel; }
        }
        private ScaleBarViewModel _scaleBarViewModel;
        internal ScaleBarViewModel ScaleBarVM
        {
            get { return _scaleBarViewModel; }
        }
        private GraphicModel _graphicModel;
        internal GraphicModel GraphicModelVM
        {
            get { return _graphicModel; }
        }

        /// <summary>
        /// Fuegt den Eintrag Pfad / Icon Name zum Dictionary _tacticalSymbolPath2NameDic
        /// </summary>
        /// <param name="fileNameUri">Dateiname des Icons inkl. Pfad</param>
        /// <returns>Name aus dem Dictionary in dem der Pfad als Key verwendet wird</returns>
        private string AddEntryToTacticalSymbolPath2NameDic(string fileNameUri)
        {
            // The URI is split at its last slash, so "icons/fire/truck.png" gives the directory
            // "icons/fire" and the file key "truck.png". A URI without a slash returns null
            // without touching the cache, and so does one whose only slash is its first character,
            // because the directory part is then empty. The result is also null when the
            // directory's table has no entry for the file key.
            string iconName = null;
            if (fileNameUri.IndexOf("/") > -1)
            {
                #region Lesen des Namens im Icon-Verzeichnis
                int lastSlashIndex = fileNameUri.LastIndexOf("/");
                string iconPath = fileNameUri.Substring(0, lastSlashIndex);
                string iconFile = fileNameUri.Substring(lastSlashIndex + 1);
                if (!string.IsNullOrEmpty(iconPath))
                {
                    // Aus der Datei _namen.cfg
                    Dictionary<string, string> _iconName2DescriptionDic = null;
                    // ContainsKey, not the table's value, decides whether to load. A directory
                    // whose table came back null is therefore stored with a null value and never
                    // loaded again. The null check below then makes every lookup in that directory
                    // return null.
                    if (!_tacticalSymbolPath2NameDic.ContainsKey(iconPath))
                    {
                        _iconName2DescriptionDic = GraphicsUtil.GetSymbolNameDict(iconPath);
                        _tacticalSymbolPath2NameDic.Add(iconPath, _iconName2DescriptionDic);
                    }
                    else
                    {
                        _tacticalSymbolPath2NameDic.TryGetValue(iconPath, out _iconName2DescriptionDic);
                    }
                    if (_iconName2DescriptionDic != null)
                    {
                        _iconName2DescriptionDic.TryGetValue(iconFile, out iconName);
                    }
                }
                #endregion
            }
            return iconName;
        }

        #region CoordSys und MapIsReady
        /// <summary>
        /// Selects the text format that MouseMoved writes into CoordsInfo. The setter raises no
        /// change notification and nothing formats immediately. A new value therefore shows only at
        /// the next mouse move over the map.
        /// </summary>
        private CoordSysEnum _displayCoordSys = CoordSysEnum.DMS;
        /// <summary>
        /// Anzeigeformat der Koordinate
        /// </summary>
        public CoordSysEnum DisplayCoordSys
        {
            get { return _displayCoordSys; }
            set { _displayCoordSys = value; }
        }

        /// <summary>
        /// Plain flag without change notification. This class neither sets nor reads it.
        /// </summary>
        private bool _mapIsReady;
        public bool MapIsReady
        {
            get { return _mapIsReady; }
            set { _mapIsReady = value; }
        }
        #endregion

        #region UserConfig

        /// <summary>
        /// Starts with a placeholder config so that bindings have a non-null object from the
        /// beginning. SetProperty raises PropertyChanged only when the assigned value differs from
        /// the stored one.
        /// </summary>
        private UserConfig _currentUserConfig = new UserConfig() { InitialBasemapName = "---Test---" };
        public UserConfig CurrentUserConfig
        {
            get { return _currentUserConfig; }
            set
            {
                SetProperty(ref _currentUserConfig, value);                
            }
        }
        #endregion

        #region Startup Image

        /// <summary>
        /// The field keeps the default value of the Visibility enum, which is Visible, so the
        /// startup image shows until something sets it to Collapsed. SetInitialViewAsync reads it
        /// to choose between the two-step and the direct initial zoom.
        /// </summary>
        private Visibility _mapViewStartupImageVisibility;
        public Visibility MapViewStartupImageVisibility
        {
            get { return _mapViewStartupImageVisibility; }
            set
            {
                SetProperty(ref _mapViewStartupImageVisibility, value);
            }
        }

        #endregion

        #region Ribbon Group Print/Export

        private bool _mapExportPrintRibbonIsEnabled;
        public bool MapExportPrintRibbonIsEnabled
        {
            get { return _mapExportPrintRibbonIsEnabled; }
            set
            {
                SetProperty(ref _mapExportPrintRibbonIsEnabled, value);
            }
        }

        #endregion

        #region Ribbon Gruppe Break Report

        private Visibility _research_SOLIDERibbonGroupVisibility = Visibility.Collapsed;
        public Visibility Research_SOLIDERibbonGroupVisibility
        {
            get { return _research_SOLIDERibbonGroupVisibility; }
            set
            {
                SetProperty(ref _research_SOLIDERibbonGroupVisibility, value);

            }
        }

        private bool _research_SOLIDERibbonGroupIsEnabled;
        public bool Research_SOLIDERibbonGroupIsEnabled
        {
            get { return _research_SOLIDERibbonGroupIsEnabled; }
            set
            {
                SetProperty(ref _research_SOLIDERibbonGroupIsEnabled, value);

            }
        }

        #endregion

        #region Ribbon Drop Down Save Map

        private bool _saveMapGalleryDropDownIsEnabled;
        public bool SaveMapGalleryDropDownIsEnabled
        {
            get { return _saveMapGalleryDropDownIsEnabled; }
            set
            {
                SetProperty(ref _saveMapGalleryDropDownIsEnabled, value);
            }
        }
        #endregion

        #region Ribbon Backstage Save Map

        /// <summary>
        /// Path of the current map file, with IsCurrentMapFilePersonal below as its companion flag.
        /// This class only stores and announces both values.
        /// </summary>
        private string _currentMapFQFile;
        public string CurrentMapFQFile
        {
            get { return _currentMapFQFile; }
            set
            {
                SetProperty(ref _currentMapFQFile, value);
            }
        }

        private bool _isCurrentMapFilePersonal;
        public bool IsCurrentMapFilePersonal
        {
            get { return _isCurrentMapFilePersonal; }
            set
            {
                SetProperty(ref _isCurrentMapFilePersonal, value);
            }
        }

        #endregion

        #region Mainwindow TaskbarItemInfo
        /// <summary>
        /// Zustand der Fortschrittsanzeige des Taskbar-Eintrag des Programm-Fensters (Mainwindow) 
        /// </summary>
        private TaskbarItemProgressState _mainTaskbarItemInfoProgressState = TaskbarItemProgressState.Normal;
        public TaskbarItemProgressState MainTaskbarItemInfoProgressState
        {
            get { return _mainTaskbarItemInfoProgressState; }
            set
            {
                SetProperty(ref _mainTaskbarItemInfoProgressState, value);
            }
        }
        /// <summary>
        /// Fortschritt der Fortschrittsanzeige des Taskbar-Eintrag des Programm-Fensters (Mainwindow) 
        /// </summary>
        private double _mainTaskbarItemInfoProgressValue;
        /// <summary>
        /// Unlike the progress state above, this setter writes the field without raising
        /// PropertyChanged. A binding sees a new value only when something else makes it read the
        /// property again.
        /// </summary>
        public double MainTaskbarItemInfoProgressValue
        {
            get { return _mainTaskbarItemInfoProgressValue; }
            set
            {
                _mainTaskbarItemInfoProgressValue = value;
            }
        }

        /// <summary>
        /// Oeffnet das Popup zur Fortschrittsanzeige
        /// </summary>
        public DelegateCommand PMapProgressionPopupCommand { get; set; }
        #endregion

        #region Map Infos

        private Visibility _mapGeoInfoVisibility = Visibility.Hidden;
        public Visibility MapGeoInfoVisibility
        {
            get { return _mapGeoInfoVisibility; }
            set
            {
                SetProperty(ref _mapGeoInfoVisibility, value);
            }
        }

        private string _coordsInfo;
        public string CoordsInfo
        {
            get { return _coordsInfo; }
            set
            {
                SetProperty(ref _coordsInfo, value);
            }
        }

        private string _scaleInfo;
        public string ScaleInfo
        {
            get { return _scaleInfo; }
            set
            {
                SetProperty(ref _scaleInfo, value);
            }
        }

        private string _coordsToolTip;
        public string CoordsToolTip
        {
            get { return _coordsToolTip; }
            set
            {
                SetProperty(ref _coordsToolTip, value);
            }
        }

        private string _systemToolTip = " ";
        public string SystemToolTip
        {
            get { return _systemToolTip; }
            set
            {
                SetProperty(ref _systemToolTip, value);
            }
        }

        #endregion

        #region Ribbon Group Draw

        /// <summary>
        /// MapViewNavigationCompleted sets this flag after every navigation: true when the scale
        /// denominator is at most 25,000,000. For example, 1:50,000 enables the button and
        /// 1:30,000,000 disables it.
        /// </summary>
        private bool _drawPropagationClubButtonIsEnabled;
        public bool DrawPropagationClubButtonIsEnabled
        {
            get { return _drawPropagationClubButtonIsEnabled; }
            set
            {
                SetProperty(ref _drawPropagationClubButtonIsEnabled, value);
            }
        }

        #endregion

        #region Ribbon Group Drawing Tools

        /// <summary>
        /// ShowTacticalSymbolBorder shows this item only for a tactical symbol whose damage-account
        /// text graphic carries a DamageAccountId attribute. RemoveDamageAccountExecute collapses
        /// it again before the account graphic is removed.
        /// </summary>
        private Visibility _removeDamageAccountMenuItemVisibility = Visibility.Collapsed;
        public Visibility RemoveDamageAccountMenuItemVisibility
        {
            get { return _removeDamageAccountMenuItemVisibility; }
            set
            {
                SetProperty(ref _removeDamageAccountMenuItemVisibility, value);

            }
        }

        private bool _selectionButtonIsChecked;
        public bool SelectionButtonIsChecked
        {
            get { return _selectionButtonIsChecked; }
            set
            {
                SetProperty(ref _selectionButtonIsChecked, value);
            }
        }

        /// <summary>
        /// The alarm, message and clear flows set this to true as their last step, which returns
        /// the ribbon to its pan/zoom button. Setting the flag is the only step this class takes to
        /// leave the previous tool.
        /// </summary>
        private bool _panZoomButtonIsChecked;
        public bool PanZoomButtonIsChecked
        {
            get { return _panZoomButtonIsChecked; }
            set
            {
                SetProperty(ref _panZoomButtonIsChecked, value);
            }
        }

        #endregion

        #region Detail Panel

        /// <summary>
        /// Graphic last passed to ShowTacticalSymbolBorder, and its SymbolInRectangle when the
        /// graphic is a tactical symbol. The commands ShowTacticalSymbolElement,
        /// CreateOrSelectDamageAccount and RemoveDamageAccount act on these two fields. A null
        /// argument leaves both unchanged. A non-tactical graphic replaces _selectedGraphic but
        /// keeps the earlier SymbolInRectangle.
        /// </summary>
        private Graphic _selectedGraphic = null;
        private SymbolInRectangle _selectedSymbolInRectangle;
        /// <summary>
        /// The constructor binds DeleteShapeCommand to this method. InitializeAsync later replaces
        /// that command with one that calls GraphicModel.DeleteShape.
        /// </summary>
        private void DeleteShapeExecute() { GraphicModelVM.DeleteGraphic(); }

        private Visibility _tacticalSymbolBorderVisibility = Visibility.Hidden;
        public Visibility TacticalSymbolBorderVisibility
        {
            get { return _tacticalSymbolBorderVisibility; }
            set
            {
                SetProperty(ref _tacticalSymbolBorderVisibility, value);
            }
        }

        /// <summary>
        /// Zeigt das Detailfenster an und stellt die "grafischen" Eintraege des ausgewählten taktischen Symbols dar
        /// </summary>
        /// <param name="graphic">Das ausgewaehlte Graphic</param>
        public void ShowTacticalSymbolBorder(Graphic graphic)
        {
            // The border is made visible and the info grid collapsed before the null check, so a
            // null graphic still opens the panel with the previous selection.
            TacticalSymbolBorderVisibility = Visibility.Visible;
            TacSymbolInfoGridVisibility = Visibility.Collapsed;
            if (graphic != null)
            {
                //Zeige nur die Info's fuer das TacticalSymbol an
                _selectedGraphic = graphic;
                // The GeometryType attribute is compared with the enum member's name, so only
                // graphics whose attribute reads "TacticalSymbol" reach the cast below. The direct
                // cast throws when the SymbolInRectangle attribute holds another type.
                if (GraphicsUtil.GetGraphicAttributeNullSafe(_selectedGraphic, "GeometryType") == GeometryTypeEnum.TacticalSymbol.ToString())
                {
                    SymbolInRectangle siR = (SymbolInRectangle)_selectedGraphic.Attributes["SymbolInRectangle"];
                    if (siR != null)
                    {
                        _selectedSymbolInRectangle = siR;
                        // The remove item is shown only when a damage-account text graphic exists
                        // and has a non-null DamageAccountId. Otherwise it is collapsed
                        // explicitly, so a Visible state left from an earlier symbol does not
                        // carry over.
                        if (siR.DamageAccountTextGraphic != null && siR.DamageAccountTextGraphic.Attributes["DamageAccountId"] != null)
                            RemoveDamageAccountMenuItemVisibility = Visibility.Visible;
                        else
                            RemoveDamageAccountMenuItemVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Title of the alarm input grid. CreatePreAlarmButtonCheckedExecute,
        /// CreateAlarmButtonCheckedExecute and OnNavigatedTo rewrite it to match _isVorlarm, so the
        /// initial text matters only before one of them has run.
        /// </summary>
        private string _alarmGridTitel = "Katastrophenvoralarm auslösen";
        public string AlarmGridTitel
        {
            get { return _alarmGridTitel; }
            set
            {
                SetProperty(ref _alarmGridTitel, value);
            }
        }

        private string _messageText = "";
        public string MessageText
        {
            get { return _messageText; }
            set
            {
                SetProperty(ref _messageText, value);
            }
        }

        /// <summary>
        /// Both detail texts start with a placeholder and change only through their setters. This
        /// class never assigns them.
        /// </summary>
        private string _tacSymbolRemarkText = "Hinweis / Das hat nicht funktioniert";
        public string TacSymbolRemarkText
        {
            get { return _tacSymbolRemarkText; }
            set
            {
                SetProperty(ref _tacSymbolRemarkText, value);
            }
        }

        private string _tacSymbolUpdateTimeText = "Hinweis / Das hat nicht funktioniert";
        public string TacSymbolUpdateTimeText
        {
            get { return _tacSymbolUpdateTimeText; }
            set
            {
                SetProperty(ref _tacSymbolUpdateTimeText, value);
            }
        }

        private Visibility _tacSymbolInfoGridVisibility = Visibility.Collapsed;
        public Visibility TacSymbolInfoGridVisibility
        {
            get { return _tacSymbolInfoGridVisibility; }
            set
            {
                SetProperty(ref _tacSymbolInfoGridVisibility, value);
            }
        }

        private Visibility _createAlarmGridVisibility = Visibility.Collapsed;
        public Visibility CreateAlarmGridVisibility
        {
            get { return _createAlarmGridVisibility; }
            set
            {
                SetProperty(ref _createAlarmGridVisibility, value);
            }
        }
        private Visibility _createMessageGridVisibility = Visibility.Collapsed;
        public Visibility CreateMessageGridVisibility
        {
            get { return _createMessageGridVisibility; }
            set
            {
                SetProperty(ref _createMessageGridVisibility, value);
            }
        }
        /// <summary>
        /// The default alarm and message times are captured once, as short time strings of the
        /// moment this view model is constructed. They are not refreshed when a grid is reopened,
        /// and the OnNavigatedTo edit paths overwrite them with the values of the edited item.
        /// </summary>
        private string _selectedAlarmTime = DateTime.Now.ToShortTimeString();
        public string SelectedAlarmTime
        {
            get { return _selectedAlarmTime; }
            set
            {
                SetProperty(ref _selectedAlarmTime, value);
            }
        }
        private string _selectedMessageTime = DateTime.Now.ToShortTimeString();
        public string SelectedMessageTime
        {
            get { return _selectedMessageTime; }
            set
            {
                SetProperty(ref _selectedMessageTime, value);
            }
        }

        /// <summary>
        /// Two-line label built by SetRibbonModeInfo; RibbonModeInfoLabelToolTip below is its
        /// tooltip.
        /// </summary>
        private string _ribbonModeInfoLabelText = "";
        public string RibbonModeInfoLabelText
        {
            get { return _ribbonModeInfoLabelText; }
            set
            {
                SetProperty(ref _ribbonModeInfoLabelText, value);
            }
        }


        private string _createPreAlarmButtonHeader = "Katastrophenvoralarm auslösen";
        public string CreatePreAlarmButtonHeader
        {
            get { return _createPreAlarmButtonHeader; }
            set
            {
                SetProperty(ref _createPreAlarmButtonHeader, value);
            }
        }
        private string _createAlarmButtonHeader = "Katastrophenfall auslösen";
        public string CreateAlarmButtonHeader
        {
            get { return _createAlarmButtonHeader; }
            set
            {
                SetProperty(ref _createAlarmButtonHeader, value);
            }
        }
        private string _createMessageButtonHeader = "Meldung anzeigen";
        public string CreateMessageButtonHeader
        {
            get { return _createMessageButtonHeader; }
            set
            {
                SetProperty(ref _createMessageButtonHeader, value);
            }
        }
        private string _createMessageButtonToolTip = "Zeigt einen gesondert dargestellten Meldungstext an. Der Text ist frei festlegbar.";
        public string CreateMessageButtonToolTip
        {
            get { return _createMessageButtonToolTip; }
            set
            {
                SetProperty(ref _createMessageButtonToolTip, value);
            }
        }

        private string _ribbonModeInfoLabelToolTip = "";
        public string RibbonModeInfoLabelToolTip
        {
            get { return _ribbonModeInfoLabelToolTip; }
            set
            {
                SetProperty(ref _ribbonModeInfoLabelToolTip, value);
            }
        }

        /// <summary>
        /// Both dates start at today's date. They are passed to the popups through
        /// ToShortDateString, so their text follows the current culture. OnNavigatedTo parses
        /// returned dates back with DateTime.Parse.
        /// </summary>
        private DateTime _selectedAlarmDate = DateTime.Today;
        public DateTime SelectedAlarmDate
        {
            get { return _selectedAlarmDate; }
            set
            {
                SetProperty(ref _selectedAlarmDate, value);
            }
        }
        private DateTime _selectedMessageDate = DateTime.Today;
        public DateTime SelectedMessageDate
        {
            get { return _selectedMessageDate; }
            set
            {
                SetProperty(ref _selectedMessageDate, value);
            }
        }

        /// <summary>
        /// Text for the measurement display, starting as "-". This class does not update it.
        /// </summary>
        private string _measureTextBlockText = "-";
        public string MeasureTextBlockText
        {
            get { return _measureTextBlockText; }
            set
            {
                SetProperty(ref _measureTextBlockText, value);
            }
        }

        private Visibility _pointPolygonLineBorderVisibility = Visibility.Collapsed;
        public Visibility PointPolygonLineBorderVisibility
        {
            get { return _pointPolygonLineBorderVisibility; }
            set
            {
                SetProperty(ref _pointPolygonLineBorderVisibility, value);
            }
        }

        private Visibility _commonObjectBorderVisibility = Visibility.Collapsed;
        public Visibility CommonObjectBorderVisibility
        {
            get { return _commonObjectBorderVisibility; }
            set
            {
                SetProperty(ref _commonObjectBorderVisibility, value);
            }
        }

        #endregion
        #region Edit Group Panel

        /// <summary>
        /// Enable flags for the edit group buttons. This class only stores and announces them.
        /// </summary>
        private bool _groupButtonIsEnabled;
        public bool GroupButtonIsEnabled
        {
            get { return _groupButtonIsEnabled; }
            set
            {
                SetProperty(ref _groupButtonIsEnabled, value);
            }
        }
        private bool _ungroupButtonIsEnabled;
        public bool UngroupButtonIsEnabled
        {
            get { return _ungroupButtonIsEnabled; }
            set
            {
                SetProperty(ref _ungroupButtonIsEnabled, value);
            }
        }
        private bool _bringToFrontButtonIsEnabled;
        public bool BringToFrontButtonIsEnabled
        {
            get { return _bringToFrontButtonIsEnabled; }
            set
            {
                SetProperty(ref _bringToFrontButtonIsEnabled, value);
            }
        }
        private bool _sendToBackButtonIsEnabled;
        public bool SendToBackButtonIsEnabled
        {
            get { return _sendToBackButtonIsEnabled; }
            set
            {
                SetProperty(ref _sendToBackButtonIsEnabled, value);
            }
        }

        /// <summary>
        /// EnableFormatingButtons is the only method in this class that writes this flag.
        /// </summary>
        private bool _drawRibbonGridIsEnabled;
        public bool DrawRibbonGridIsEnabled
        {
            get { return _drawRibbonGridIsEnabled; }
            set
            {
                SetProperty(ref _drawRibbonGridIsEnabled, value);
            }
        }

        private bool _navigationRibbonGroupBoxIsEnabled;
        public bool NavigationRibbonGroupBoxIsEnabled
        {
            get { return _navigationRibbonGroupBoxIsEnabled; }
            set
            {
                SetProperty(ref _navigationRibbonGroupBoxIsEnabled, value);
            }
        }

        /// <summary>
        /// Map position of the last mouse move. MouseMoved stores it before any wrap-around
        /// normalisation, and it is what the GraphicModel receives for moving, measuring and
        /// tactical-symbol hover.
        /// </summary>
        MapPoint _mouseLocation;

        #endregion
        #region PGeneralFormatViewModel

        private bool _drawRibbonGroupBoxIsEnabled;
        public bool DrawRibbonGroupBoxIsEnabled
        {
            get { return _drawRibbonGroupBoxIsEnabled; }
            set
            {
                SetProperty(ref _drawRibbonGroupBoxIsEnabled, value);
            }
        }

        /// <summary>
        /// The four transparency toggles are independent booleans. Nothing in this class sets them
        /// or keeps them mutually exclusive.
        /// </summary>
        private bool _layerTransparencyButton10IsChecked;
        public bool LayerTransparencyButton10IsChecked
        {
            get { return _layerTransparencyButton10IsChecked; }
            set
            {
                SetProperty(ref _layerTransparencyButton10IsChecked, value);
            }
        }
        private bool _layerTransparencyButton25IsChecked;
        public bool LayerTransparencyButton25IsChecked
        {
            get { return _layerTransparencyButton25IsChecked; }
            set
            {
                SetProperty(ref _layerTransparencyButton25IsChecked, value);
            }
        }
        private bool _layerTransparencyButton50IsChecked;
        public bool LayerTransparencyButton50IsChecked
        {
            get { return _layerTransparencyButton50IsChecked; }
            set
            {
                SetProperty(ref _layerTransparencyButton50IsChecked, value);
            }
        }
        private bool _layerTransparencyButton75IsChecked;
        public bool LayerTransparencyButton75IsChecked
        {
            get { return _layerTransparencyButton75IsChecked; }
            set
            {
                SetProperty(ref _layerTransparencyButton75IsChecked, value);
            }
        }

        private bool _geocodeSearchButtonIsChecked;
        public bool GeocodeSearchButtonIsChecked
        {
            get { return _geocodeSearchButtonIsChecked; }
            set
            {
                SetProperty(ref _geocodeSearchButtonIsChecked, value);
            }
        }
        private bool _geocodeSearchButtonIsEnabled;
        public bool GeocodeSearchButtonIsEnabled
        {
            get { return _geocodeSearchButtonIsEnabled; }
            set
            {
                SetProperty(ref _geocodeSearchButtonIsEnabled, value);
            }
        }

        private bool _mapProgressionRecorderTakeScreenshotButtonIsEnabled;
        public bool MapProgressionRecorderTakeScreenshotButtonIsEnabled
        {
            get { return _mapProgressionRecorderTakeScreenshotButtonIsEnabled; }
            set
            {
                SetProperty(ref _mapProgressionRecorderTakeScreenshotButtonIsEnabled, value);
            }
        }
        private bool _weatherButtonIsEnabled;
        public bool WeatherButtonIsEnabled
        {
            get { return _weatherButtonIsEnabled; }
            set
            {
                SetProperty(ref _weatherButtonIsEnabled, value);
            }
        }

        private bool _mapProgressionRecorderStartButtonIsEnabled;
        public bool MapProgressionRecorderStartButtonIsEnabled
        {
            get { return _mapProgressionRecorderStartButtonIsEnabled; }
            set
            {
                SetProperty(ref _mapProgressionRecorderStartButtonIsEnabled, value);
            }
        }
        private bool _mapProgressionRecorderStopButtonIsEnabled;
        public bool MapProgressionRecorderStopButtonIsEnabled
        {
            get { return _mapProgressionRecorderStopButtonIsEnabled; }
            set
            {
                SetProperty(ref _mapProgressionRecorderStopButtonIsEnabled, value);
            }
        }

        private bool _layerTreeViewButtonIsChecked;
        public bool LayerTreeViewButtonIsChecked
        {
            get { return _layerTreeViewButtonIsChecked; }
            set
            {
                SetProperty(ref _layerTreeViewButtonIsChecked, value);
            }
        }
        private bool _layerTreeViewButtonIsEnabled;
        public bool LayerTreeViewButtonIsEnabled
        {
            get { return _layerTreeViewButtonIsEnabled; }
            set
            {
                SetProperty(ref _layerTreeViewButtonIsEnabled, value);
            }
        }

        private bool _basemapListButtonIsChecked;
        public bool BasemapListButtonIsChecked
        {
            get { return _basemapListButtonIsChecked; }
            set
            {
                SetProperty(ref _basemapListButtonIsChecked, value);
            }
        }

        /// <summary>
        /// Map point with change notification. Nothing in this class writes it.
        /// </summary>
        private MapPoint _positionAtMouseClick;
        public MapPoint PositionAtMouseClick
        {
            get { return _positionAtMouseClick; }
            set
            {
                SetProperty(ref _positionAtMouseClick, value);
            }
        }

        private bool _coordSearchButtonIsChecked;
        public bool CoordSearchButtonIsChecked
        {
            get { return _coordSearchButtonIsChecked; }
            set
            {
                SetProperty(ref _coordSearchButtonIsChecked, value);
            }
        }

        private string _coordSearchTextBoxText;
        public string CoordSearchTextBoxText
        {
            get { return _coordSearchTextBoxText; }
            set
            {
                SetProperty(ref _coordSearchTextBoxText, value);
            }
        }

        private bool _coordAtMouseClickButtonIsChecked;
        public bool CoordAtMouseClickButtonIsChecked
        {
            get { return _coordAtMouseClickButtonIsChecked; }
            set
            {
                SetProperty(ref _coordAtMouseClickButtonIsChecked, value);
            }
        }

        private string _coordAtMouseHeaderContent = "";
        public string CoordAtMouseHeaderContent
        {
            get { return _coordAtMouseHeaderContent; }
            set
            {
                SetProperty(ref _coordAtMouseHeaderContent, value);
            }
        }

        private string _coordAtMouseTextBoxText;
        public string CoordAtMouseTextBoxText
        {
            get { return _coordAtMouseTextBoxText; }
            set
            {
                SetProperty(ref _coordAtMouseTextBoxText, value);
            }
        }

        #endregion

        /// <summary>
        /// Controls handed in by InitializeAsync. BasemapViewModel and LayerViewModel receive them
        /// when they are constructed.
        /// </summary>
        private EO.Wpf.ListBox _basemapListBox;
        private EO.Wpf.TreeView _layerTreeView;

        /// <summary>
        /// The region manager and the container serve every Show...Window method. On first use the
        /// container resolves a view and registers it for navigation, and the region manager adds
        /// the view to the window's named region. Later calls navigate to that view with
        /// parameters.
        /// </summary>
        private IRegionManager _regionManager;
        private IContainerExtension _container;

        private PThematicMapViewModel _pThematicMapViewModel;
        private POverviewMapViewModel _pOverviewMapViewModel;
        private PLegendViewModel _pLegendViewModel;

        /// <summary>
        /// Popup windows, created on first use and kept afterwards. Message windows are hidden
        /// rather than closed when a message is removed. ShowMessageWindow treats a Hidden window
        /// as a free slot for the next new message.
        /// </summary>
        private PCatastrophePreAlarmWindow _pCatastrophePreAlarmWindow;
        private PGraphicListWindow _pGraphicListWindow;
        private PWeatherWindow _pWeatherWindow;
        private PCircleInputWindow _pCircleInputWindow;
        private PMessageWindow1 _pMessageWindow1;
        private PMessageWindow2 _pMessageWindow2;
        private PMessageWindow3 _pMessageWindow3;
        private PMessageWindow4 _pMessageWindow4;
        private PMessageWindow5 _pMessageWindow5;
        private PMessageWindow6 _pMessageWindow6;
        private PMessageWindow7 _pMessageWindow7;
        private PMessageWindow8 _pMessageWindow8;
        private PMessageWindow9 _pMessageWindow9;

        /// <summary>
        /// Must complete before any map event or command reaches _graphicModel, because the
        /// handlers are attached at the end. The basemap view model is awaited first. Then the
        /// layer, search and scale bar view models are created, then the GraphicModel, which
        /// receives this instance. The handlers registered afterwards therefore never see a null
        /// _graphicModel.
        /// </summary>
        internal async Task InitializeAsync(PThematicMapViewModel pThematicMapViewModel, POverviewMapViewModel pOverviewMapViewModel, PLegendViewModel pLegendViewModel, EO.Wpf.ListBox basemapListBox, EO.Wpf.TreeView layerTreeView, IRegionManager regionManager, IContainerExtension container)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
            _pOverviewMapViewModel = pOverviewMapViewModel;
            _pLegendViewModel = pLegendViewModel;
            _basemapListBox = basemapListBox;
            _layerTreeView = layerTreeView;
            _regionManager = regionManager;
            _container = container;

            _basemapViewModel = new BasemapViewModel(_pThematicMapViewModel, _pOverviewMapViewModel, _basemapListBox);
            await _basemapViewModel.InitializeAsync();

            _layerViewModel = new LayerViewModel(_pThematicMapViewModel, _layerTreeView);

            // Initialisierung des GeoSearchViewModels
            _geoSearchViewModel = new GeoSearchViewModel(_pThematicMapViewModel);
            await _geoSearchViewModel.InitializeAsync();

            // Initialisierung des ScaleBarViewModels
            _scaleBarViewModel = new ScaleBarViewModel(_pThematicMapViewModel);
            await _scaleBarViewModel.InitializeAsync();

            //GraphicModelVM
            _graphicModel = new GraphicModel(this, _pThematicMapViewModel);

            // Replaces the command the constructor bound to DeleteShapeExecute. DeleteShapeCommand
            // is an auto-property that raises no change notification when it is reassigned.
            DeleteShapeCommand = new DelegateCommand(_graphicModel.DeleteShape);

            _pThematicMapViewModel.AddMouseMoveHandler(MouseMoved);
            _pThematicMapViewModel.AddKeyDownHandler(KeyDown);
            _pThematicMapViewModel.AddKeyUpHandler(KeyUp);
            _pThematicMapViewModel.AddNavigationCompletedHandler(MapViewNavigationCompleted);

            // The coordinate and scale info area becomes visible only here; until initialisation
            // ends it keeps its Hidden default.
            MapGeoInfoVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Writes the two-line ribbon mode label. With the default addModeHint, ("Meldung
        /// anzeigen", "", tip) yields "Modus: Meldung anzeigen", a newline and an empty second
        /// line. With addModeHint false the "Modus: " prefix is left out. The tooltip is set in
        /// both cases.
        /// </summary>
        internal void SetRibbonModeInfo(string line1, string line2, string toolTip, bool addModeHint=true)
        {
            if (addModeHint)
            {
                RibbonModeInfoLabelText = String.Format("Modus: {0}\n{1}", line1, line2);
            }
            else
            {
                RibbonModeInfoLabelText = String.Format("{0}\n{1}", line1, line2);
            }
            RibbonModeInfoLabelToolTip = toolTip;
        }

        #region Alarm Grid

        /// <summary>
        /// All of these commands are created in the constructor. The checked and unchecked pairs
        /// belong to toggle buttons. The unchecked commands of both the pre-alarm and the alarm
        /// button run CreateAlarmButtonUncheckedExecute, which only collapses the grid.
        /// </summary>
        public DelegateCommand CreateAlarmGridOKCommand { get; private set; }
        public DelegateCommand CreateAlarmGridCancelCommand { get; private set; }

        public DelegateCommand CreatePreAlarmButtonCheckedCommand { get; private set; }
        public DelegateCommand CreatePreAlarmButtonUncheckedCommand { get; private set; }
        public DelegateCommand CreateAlarmButtonCheckedCommand { get; private set; }
        public DelegateCommand CreateAlarmButtonUncheckedCommand { get; private set; }

        public DelegateCommand ClearAlarmButtonCheckedCommand { get; private set; }
        public DelegateCommand ClearAlarmButtonUncheckedCommand { get; private set; }

        public DelegateCommand CreateMessageButtonCommand { get; private set; }
        public DelegateCommand ClearAllMessagesButtonCommand { get; private set; }
        public DelegateCommand MessageColorRedCheckedCommand { get; private set; }
        public DelegateCommand MessageColorBlueCheckedCommand { get; private set; }
        public DelegateCommand MessageColorGreenCheckedCommand { get; private set; }
        public DelegateCommand MessageColorYellowCheckedCommand { get; private set; }
        public DelegateCommand CreateMessageGridOKCommand { get; private set; }
        public DelegateCommand CreateMessageGridCancelCommand { get; private set; }

        /// <summary>
        /// Check states of the alarm toggles. The Execute methods set them back to false once an
        /// action is confirmed or cancelled, so the buttons pop back up.
        /// </summary>
        private bool _isPreAlarmButtonChecked;
        public bool IsPreAlarmButtonChecked
        {
            get { return _isPreAlarmButtonChecked; }
            set
            {
                SetProperty(ref _isPreAlarmButtonChecked, value);
            }
        }
        private bool _isAlarmButtonChecked;
        public bool IsAlarmButtonChecked
        {
            get { return _isAlarmButtonChecked; }
            set
            {
                SetProperty(ref _isAlarmButtonChecked, value);
            }
        }
        private bool _isClearAlarmButtonChecked;
        public bool IsClearAlarmButtonChecked
        {
            get { return _isClearAlarmButtonChecked; }
            set
            {
                SetProperty(ref _isClearAlarmButtonChecked, value);
            }
        }
        /// <summary>
        /// Red starts checked to match the default "Red" of _selectedMessageBackgroundColor.
        /// </summary>
        private bool _isMessageColorRedButtonChecked = true;
        public bool IsMessageColorRedButtonChecked
        {
            get { return _isMessageColorRedButtonChecked; }
            set
            {
                SetProperty(ref _isMessageColorRedButtonChecked, value);
            }
        }
        private bool _isMessageColorBlueButtonChecked;
        public bool IsMessageColorBlueButtonChecked
        {
            get { return _isMessageColorBlueButtonChecked; }
            set
            {
                SetProperty(ref _isMessageColorBlueButtonChecked, value);
            }
        }
        private bool _isMessageColorGreenButtonChecked;
        public bool IsMessageColorGreenButtonChecked
        {
            get { return _isMessageColorGreenButtonChecked; }
            set
            {
                SetProperty(ref _isMessageColorGreenButtonChecked, value);
            }
        }
        private bool _isMessageColorYellowButtonChecked;
        public bool IsMessageColorYellowButtonChecked
        {
            get { return _isMessageColorYellowButtonChecked; }
            set
            {
                SetProperty(ref _isMessageColorYellowButtonChecked, value);
            }
        }
        private bool _isPreAlarmButtonEnabled;
        public bool IsPreAlarmButtonEnabled
        {
            get { return _isPreAlarmButtonEnabled; }
            set
            {
                SetProperty(ref _isPreAlarmButtonEnabled, value);
            }
        }
        private bool _isAlarmButtonEnabled;
        public bool IsAlarmButtonEnabled
        {
            get { return _isAlarmButtonEnabled; }
            set
            {
                SetProperty(ref _isAlarmButtonEnabled, value);
            }
        }
        private bool _isClearAlarmButtonEnabled;
        public bool IsClearAlarmButtonEnabled
        {
            get { return _isClearAlarmButtonEnabled; }
            set
            {
                SetProperty(ref _isClearAlarmButtonEnabled, value);
            }
        }
        /// <summary>
        /// This setter also calls RaiseCanExecuteChanged, because CreateMessageButtonCommand,
        /// unlike ClearAllMessagesButtonCommand, does not observe this property. Without the call
        /// the button would keep its old enabled state.
        /// </summary>
        private bool _isCreateMessageButtonEnalbed;
        public bool IsCreateMessageButtonEnalbed
        {
            get { return _isCreateMessageButtonEnalbed; }
            set
            {
                SetProperty(ref _isCreateMessageButtonEnalbed, value);
                CreateMessageButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Chooses what the alarm grid's OK raises: pre-alarm when true, full alarm when false. The
        /// two checked commands and OnNavigatedTo set it.
        /// </summary>
        private bool _isVorlarm = true;
        /// <summary>
        /// True while the message grid edits a new message. False when an existing message was
        /// opened through OnNavigatedTo, in which case _curSelectedMessageIndex names the window to
        /// update.
        /// </summary>
        private bool _isNewMessage;
        private int _curSelectedMessageIndex;
        /// <summary>
        /// Circle parameters shared by ShowCircleInputWindow and OnNavigatedTo. The dialog's result
        /// arrives through navigation and replaces this field, and ShowCircleInputWindow reads the
        /// field after ShowDialog returns.
        /// </summary>
        private CircleInfo _curSelectedCircleInfo;

        /// <summary>
        /// Number of messages currently counted as created. CreateMessageGridOkExecute raises it
        /// for each new message, DeleteMessage lowers it by one, and ClearAllMessagesExecute resets
        /// it to 0. Reaching 9 disables the create button.
        /// </summary>
        private int _createdMessageCount = 0;
        private void CreateMessageExecute()
        {
            SetRibbonModeInfo(CreateMessageButtonHeader, "", CreateMessageButtonToolTip, true);
            // With nine or more counted messages the click only updates the mode label and does
            // not open the grid. Otherwise the grid is reset for a new message: empty text and a
            // red background, set through the same method the red button's command uses.
            if (_createdMessageCount < 9)
            {
                _isNewMessage = true;
                MessageText = "";
                MessageColorRedCheckedExecute();
                CreateMessageGridVisibility = Visibility.Visible;
                PanZoomButtonIsChecked = true;
            }
        }

        /// <summary>
        /// The create button's CanExecute mirrors its enable flag. The OK command's CanExecute
        /// returns true in every case, so the check for empty text happens inside
        /// CreateMessageGridOkExecute.
        /// </summary>
        private bool CreateMessageCanExecute() { return _isCreateMessageButtonEnalbed; }

        private bool CreateMessageGridOkCanExecute() { return true; }

        private bool ClearAllMessagesCanExecute() { return _isClearAllMessagesButtonEnalbed; }

        /// <summary>
        /// Asks for confirmation first, and any answer other than Yes changes nothing. On Yes each
        /// visible message window is hidden, not closed, so it stays available as a free slot. The
        /// counter, both buttons and the grid are then reset.
        /// </summary>
        private void ClearAllMessagesExecute()
        {
            string question = "Sollen alle Meldungen wirklich zurückgesetzt werden?";
            var stringLocalizerResult = InfoMessage.Instance.Question(question, "Bestätigung");
            if (stringLocalizerResult.Equals(MessageBoxResult.Yes))
            {
                if ((_pMessageWindow1 != null) && (_pMessageWindow1.Visibility == Visibility.Visible))
                {
                    _pMessageWindow1.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow2 != null) && (_pMessageWindow2.Visibility == Visibility.Visible))
                {
                    _pMessageWindow2.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow3 != null) && (_pMessageWindow3.Visibility == Visibility.Visible))
                {
                    _pMessageWindow3.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow4 != null) && (_pMessageWindow4.Visibility == Visibility.Visible))
                {
                    _pMessageWindow4.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow5 != null) && (_pMessageWindow5.Visibility == Visibility.Visible))
                {
                    _pMessageWindow5.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow6 != null) && (_pMessageWindow6.Visibility == Visibility.Visible))
                {
                    _pMessageWindow6.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow7 != null) && (_pMessageWindow7.Visibility == Visibility.Visible))
                {
                    _pMessageWindow7.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow8 != null) && (_pMessageWindow8.Visibility == Visibility.Visible))
                {
                    _pMessageWindow8.Visibility = Visibility.Hidden;
                }
                if ((_pMessageWindow9 != null) && (_pMessageWindow9.Visibility == Visibility.Visible))
                {
                    _pMessageWindow9.Visibility = Visibility.Hidden;
                }
                IsClearAllMessagesButtonEnalbed = false;
                CreateMessageGridVisibility = Visibility.Collapsed;
                IsCreateMessageButtonEnalbed = true;
                _createdMessageCount = 0;
                PanZoomButtonIsChecked = true;
            }
        }

        private bool _isClearAllMessagesButtonEnalbed;
        public bool IsClearAllMessagesButtonEnalbed
        {
            get { return _isClearAllMessagesButtonEnalbed; }
            set
            {
                SetProperty(ref _isClearAllMessagesButtonEnalbed, value);
            }
        }

        /// <summary>
        /// Confirms the alarm grid. For a pre-alarm only the pre-alarm toggle pops up. For a full
        /// alarm the title changes and the alarm button is also disabled. In both cases the
        /// pre-alarm button is disabled and clearing is enabled. After a full alarm, no new alarm
        /// can be raised until ClearAlarmButtonCheckedExecute or a CloseAlarm navigation re-enables
        /// both buttons.
        /// </summary>
        private void CreateAlarmGridOkExecute()
        {
            string titelStr = "Katastrophenvoralarm";
            if (_isVorlarm)
            {
                IsPreAlarmButtonChecked = false;
            }
            else
            {
                titelStr = "Katastrophenfall";
                IsAlarmButtonChecked = false;
                IsAlarmButtonEnabled = false;
            }
            IsPreAlarmButtonEnabled = false;
            IsClearAlarmButtonEnabled = true;
            CreateAlarmGridVisibility = Visibility.Collapsed;
            ShowAlarmWindow(titelStr, SelectedAlarmDate.ToShortDateString(), SelectedAlarmTime, _isVorlarm);
            PanZoomButtonIsChecked = true;
        }

        /// <summary>
        /// Text that is blank or only whitespace does nothing and leaves the grid open. For a new
        /// message the counter rises before the window is shown, for example from 2 to 3. The new
        /// counter value is passed as createMessageIndex, and at 9 the create button is disabled.
        /// Edits leave the counter unchanged.
        /// </summary>
        private void CreateMessageGridOkExecute()
        {
            if (!string.IsNullOrWhiteSpace(MessageText))
            {
                if (_isNewMessage)
                {
                    _createdMessageCount = _createdMessageCount + 1;
                    if (_createdMessageCount == 9)
                    {
                        IsCreateMessageButtonEnalbed = false;
                    }
                }
                // The background colour is whatever the last colour command stored, so an edit
                // keeps its colour only if OnNavigatedTo recognised the colour name.
                ShowMessageWindow(MessageText, SelectedMessageDate.ToShortDateString(), SelectedMessageTime,
                    _selectedMessageBackgroundColor, _isNewMessage, _createdMessageCount);
                IsClearAllMessagesButtonEnalbed = true;
                CreateMessageGridVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the single alarm window. On the first call it creates the window and places the
        /// resolved view in "PCatastrophePreAlarmContentRegion". A minimised window is restored to
        /// normal. The AlarmInfo travels as the "ShowAlarm" navigation parameter, so the view
        /// receives title, date, time and pre-alarm flag through its own navigation handling.
        /// </summary>
        private void ShowAlarmWindow(string text, string dateStr, string timeStr, bool isShowVoralarm)
        {
            NavigationParameters navigationParameters;
            AlarmInfo alarmInfo;

            if (_pCatastrophePreAlarmWindow == null)
            {
                _pCatastrophePreAlarmWindow = new PCatastrophePreAlarmWindow(_regionManager);
                PCatastrophePreAlarmView view = _container.Resolve<PCatastrophePreAlarmView>();
                _container.RegisterForNavigation<PCatastrophePreAlarmView>();
                _regionManager.Regions["PCatastrophePreAlarmContentRegion"].Add(view);
            }

            _pCatastrophePreAlarmWindow.Title = text;
            if (_pCatastrophePreAlarmWindow.WindowState == WindowState.Minimized)
            {
                _pCatastrophePreAlarmWindow.WindowState = WindowState.Normal;
            }
            _pCatastrophePreAlarmWindow.Visibility = Visibility.Visible;

            navigationParameters = new NavigationParameters();
            alarmInfo = new AlarmInfo(text, dateStr, timeStr, isShowVoralarm);
            navigationParameters.Add("ShowAlarm", alarmInfo);
            _regionManager.RequestNavigate("PCatastrophePreAlarmContentRegion", "PCatastrophePreAlarmView", navigationParameters);
        }

        /// <summary>
        /// Shows the weather window
        /// </summary>
        internal void ShowWeatherWindow()
        {
            // Same create-on-first-use pattern as the alarm window, but without navigation
            // parameters. Activate brings a window that is already open to the front.
            if (_pWeatherWindow == null)
            {
                _pWeatherWindow = new PWeatherWindow(_regionManager);

                PWeatherView pWeatherView = _container.Resolve<PWeatherView>();
                _container.RegisterForNavigation<PWeatherView>();
                _regionManager.Regions["PWeatherContentRegion"].Add(pWeatherView);
            }
            if (_pWeatherWindow.WindowState == WindowState.Minimized)
            {
                _pWeatherWindow.WindowState = WindowState.Normal;
            }
            _pWeatherWindow.Visibility = Visibility.Visible;

            _pWeatherWindow.Activate();
        }

        internal void CloseGraphicListWindow()
        {
            if ((_pGraphicListWindow != null) && (_pGraphicListWindow.Visibility == Visibility.Visible))
            {
                _pGraphicListWindow.Close();
            }
        }

        /// <summary>
        /// Maps the GraphicId of each entry in the selection window to its Graphic. It is rebuilt
        /// on every ShowGraphicListWindow call, and OnNavigatedTo reads it when the user picks an
        /// entry.
        /// </summary>
        private Dictionary<string, Graphic> _selectedGraphicDic = new Dictionary<string, Graphic>();

        /// <summary>
        /// Zeige Methode des Dialogs der Liste selektierter Grafiken
        /// </summary>
        /// <param name="graphisList">Liste der Graphic-Objekte die Unter dem Mauscursor liegen</param>
        /// <param name="hitScreenPoint">aktuelle Mausposition im Kontext der gemeldeten Objekte</param>
        internal void ShowGraphicListWindow(List<Graphic> graphisList, Point hitScreenPoint)
        {
            // A null or empty list does nothing. The previous hit point and dictionary stay as
            // they were.
            if ((graphisList != null) && (graphisList.Count > 0))
            {
                // Kept for OnNavigatedTo, which passes it on when the picked graphic is shown in
                // move mode.
                _currentHitScreenPoint = hitScreenPoint;
                if (_pGraphicListWindow == null)
                {
                    _pGraphicListWindow = new PGraphicListWindow(_regionManager);
                    PGraphicListView pGraphicListView = _container.Resolve<PGraphicListView>();
                    _container.RegisterForNavigation<PGraphicListView>();
                    _regionManager.Regions["PGraphicListContentRegion"].Add(pGraphicListView);
                }

                ObservableCollection<GraphicItem> graphicInfoList = new ObservableCollection<GraphicItem>();
                _selectedGraphicDic.Clear();

                int numberIdx = 0;
                foreach (Graphic graphicItem in graphisList)
                {
                    string graphicItemTypeStr = GetGraphicItemType(graphicItem, true);
                    GraphicItem item;

                    // Each label is the German type name from GetGraphicItemType plus details from
                    // AddSymbolInfo, for example "Linie ( rot )". Grouped graphics show just
                    // "Gruppierung". numberIdx numbers the entries from 1 in list order.
                    graphicItemTypeStr = AddSymbolInfo(graphicItem, graphicItemTypeStr);

                    numberIdx += 1;
                    item = new GraphicItem(graphicItemTypeStr, numberIdx.ToString());
                    // An entry whose GraphicId is already in the dictionary is skipped. Each id
                    // therefore maps to the first graphic that produced it, and the list shows no
                    // duplicates.
                    if (!_selectedGraphicDic.ContainsKey(item.GraphicId))
                    {
                        _selectedGraphicDic.Add(item.GraphicId, graphicItem);
                        graphicInfoList.Add(item);
                    }
                }
                // The window is shown and navigated to only when at least one entry was added.
                if (graphicInfoList.Count > 0)
                {
                    _pGraphicListWindow.Visibility = Visibility.Visible;
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add("ShowSelectedGraphics", graphicInfoList);
                    _regionManager.RequestNavigate("PGraphicListContentRegion", "PGraphicListView", navigationParameters);
                }
            }
        }

        /// <summary>
        /// Compares only red, green and blue and ignores alpha, so a half-transparent red still
        /// counts as red.
        /// </summary>
        private bool IsColorRGBEqual(System.Windows.Media.Color aColor, System.Windows.Media.Color bColor)
        {
            bool res = false;
            if (aColor.R.Equals(bColor.R))
            {
                if (aColor.G.Equals(bColor.G))
                {
                    if (aColor.B.Equals(bColor.B))
                    {
                        res = true;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Maps the nine ribbon colours to German names by RGB. Any other colour gives "".
        /// </summary>
        private string ToColorString(System.Windows.Media.Color color)
        {
            string res = "";
            if (IsColorRGBEqual(color, Colors.Red))
            {
                res = "rot";
            }
            else if (IsColorRGBEqual(color, Colors.Orange))
            {
                res = "orange";
            }
            else if (IsColorRGBEqual(color, Colors.Yellow))
            {
                res = "gelb";
            }
            else if (IsColorRGBEqual(color, Colors.Green))
            {
                res = "grün";
            }
            else if (IsColorRGBEqual(color, Colors.Aqua))
            {
                res = "aquamarin";
            }
            else if (IsColorRGBEqual(color, Colors.Blue))
            {
                res = "blau";
            }
            else if (IsColorRGBEqual(color, Colors.Purple))
            {
                res = "violett";
            }
            else if (IsColorRGBEqual(color, Colors.Black))
            {
                res = "schwarz";
            }
            else if (IsColorRGBEqual(color, Colors.White))
            {
                res = "weiß";
            }

            return res;
        }

        /// <summary>
        /// Returns a German description for six fill styles and "" for every other style. The
        /// checks are separate ifs, but at most one of them can match.
        /// </summary>
        private string GetFillPattern(SimpleFillStyle simpleFillStyle)
        {
            string res = "";
            if (simpleFillStyle == SimpleFillStyle.Solid)
            {
                res = "einfarbig";
            }

            if (simpleFillStyle == SimpleFillStyle.Null)
            {
                res = "ohne Muster";
            }

            if (simpleFillStyle == SimpleFillStyle.Horizontal)
            {
                res = "mit waagerechten Streifen";
            }

            if (simpleFillStyle == SimpleFillStyle.Vertical)
            {
                res = "mit senkrechten Streifen";
            }

            if (simpleFillStyle == SimpleFillStyle.BackwardDiagonal)
            {
                res = "mit diagonalen Streifen";
            }

            if (simpleFillStyle == SimpleFillStyle.Cross)
            {
                res = "Kreuz";
            }

            return res;
        }

        /// <summary>
        /// Lists each group member as "type: details", joined by "; ", for example "Linie: rot;
        /// Kreis: blau, einfarbig". The type comes from GetGraphicItemType with includeGroup false,
        /// so members are named by their own geometry rather than as a group. Null members are left
        /// out.
        /// </summary>
        private string GetExtraInfo4GraphicsInGroup(string groupKey)
        {
            string res = "";
            List<Graphic> graphics = GraphicModelVM.GetGroupMemberForGraphicInfo(groupKey);
            if (graphics.Count > 0)
            {
                string geometryInfo;
                string extraInfo = "";

                for (int i = 0; i < graphics.Count; i++)
                {
                    extraInfo = "";
                    Graphic graphic = graphics.ElementAt(i);
                    if (graphic != null)
                    {
                        geometryInfo = GetGraphicItemType(graphic, false);
                        extraInfo = GetExtraInfo(graphic);
                        if (!string.IsNullOrWhiteSpace(extraInfo))
                        {
                            geometryInfo = geometryInfo + ": " + extraInfo;
                        }

                        if (i > 0)
                        {
                            res = res + "; ";
                        }
                        res = res + geometryInfo;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the detail text from the GeometryType attribute, which must be present because
        /// ToString is called on it directly. Line types report their stroke colour, and hazard
        /// plates, texts, propagation clubs and tactical symbols each have their own branch. Every
        /// other type is treated as a filled shape with a SimpleFillSymbol and reports colour and
        /// pattern.
        /// </summary>
        private string GetExtraInfo(Graphic graphic)
        {
            string res = "";
            string geometryType = graphic.Attributes["GeometryType"].ToString();
            string colorInfo = "";
            // Polyline, HandDrawLine and Line are read as SimpleLineSymbol, and only their colour
            // name is reported, for example "rot". A colour without a name gives "".
            if (geometryType == GeometryTypeEnum.Polyline.ToString() || geometryType == GeometryTypeEnum.HandDrawLine.ToString() || geometryType == GeometryTypeEnum.Line.ToString())
            {
                var lineSymbol = graphic.Symbol as SimpleLineSymbol;
                res = ToColorString(lineSymbol.Color);
            }
            else if (geometryType != GeometryTypeEnum.TextSymbol.ToString() && geometryType != GeometryTypeEnum.PropagationClub.ToString() &&
              geometryType != GeometryTypeEnum.TacticalSymbol.ToString() && geometryType != GeometryTypeEnum.HazardPlate.ToString())
            {
                var fillSymbol = graphic.Symbol as SimpleFillSymbol;
                colorInfo = ToColorString(fillSymbol.Color);
                var symbolStyle = fillSymbol.Style;
                string symbolFillInfo = GetFillPattern(symbolStyle);
                string fillInfo = "";
                // With a colour that has no name, the text is just the pattern, for example
                // "einfarbig"; otherwise it reads "rot, einfarbig".
                if (string.IsNullOrEmpty(colorInfo))
                {
                    fillInfo = symbolFillInfo;
                }
                else
                {
                    fillInfo = colorInfo + ", " + symbolFillInfo;
                }
                res = fillInfo;
            }
            else if (geometryType == GeometryTypeEnum.HazardPlate.ToString())
            {
                // Gives "Gefahrnummer: <upper>, UN-Nummer: <lower>". Each part appears only when
                // its number text is not blank, and the comma appears only when both are present.
                if (graphic.Attributes["HazardPlate"] != null)
                {
                    HazardPlate hp = (HazardPlate)graphic.Attributes["HazardPlate"];
                    if (hp != null)
                    {
                        if (!string.IsNullOrWhiteSpace(hp.UpperElement.NumberText))
                        {
                            res = "Gefahrnummer: " + hp.UpperElement.NumberText;
                        }
                        if (!string.IsNullOrWhiteSpace(hp.LowerElement.NumberText))
                        {
                            if (!string.IsNullOrWhiteSpace(res))
                            {
                                res = res + ", ";
                            }
                            res = res + "UN-Nummer: " + hp.LowerElement.NumberText;
                        }
                    }
                }
            }
            else if (geometryType == GeometryTypeEnum.TextSymbol.ToString())
            {
                if (graphic.Attributes["TextInRectangle"] != null)
                {
                    TextInRectangle ti = (TextInRectangle)graphic.Attributes["TextInRectangle"];
                    if (ti != null)
                    {
                        // Blank text yields "". The text is trimmed and cut to its first 50
                        // characters, and only then are line breaks turned into spaces. "\r\n" is
                        // replaced first, so a Windows line break becomes one space rather than
                        // two.
                        if (!string.IsNullOrWhiteSpace(ti.SymbolText))
                        {
                            res = ti.SymbolText.Trim();
                            if (res.Length > 50)
                            {
                                res = res.Substring(0, 50);
                            }
                            res = res.Replace("\r\n", " ");
                            res = res.Replace("\r", " ");
                            res = res.Replace("\n", " ");
                            res = "Text: " + res;
                        }
                    }
                }
            }
            else if (geometryType == GeometryTypeEnum.PropagationClub.ToString())
            {
                if (graphic.Attributes["PropagationClub"] != null)
                {
                    PropagationClub cp = (PropagationClub)graphic.Attributes["PropagationClub"];
                    if (cp != null)
                    {
                        // A complete circle is described as such. Otherwise direction and the
                        // aperture of the first part are shown in degrees, which requires Parts to
                        // hold at least one element.
                        if (cp.CompleteCircle)
                        {
                            res = "vollständiger Kreis";
                        }
                        else
                        {
                            res = "Richtung: " + cp.AngleDirection.ToString() + "°, Öffnungswinkel: " + cp.Parts[0].AngleAperture.ToString() + "°";
                        }
                    }
                }
            }
            else if (geometryType == GeometryTypeEnum.TacticalSymbol.ToString())
            {
                if (graphic.Attributes["SymbolInRectangle"] != null)
                {
                    SymbolInRectangle siR = (SymbolInRectangle)graphic.Attributes["SymbolInRectangle"];
                    if (siR != null)
                    {
                        // A tactical symbol is described by the display name of its icon. The name
                        // is looked up through the IconFileName attribute of the picture graphic,
                        // and no name found leaves "".
                        if (siR.PictureGraphic != null && siR.PictureGraphic.Attributes["IconFileName"] != null)
                        {
                            string iconFileName = (string)siR.PictureGraphic.Attributes["IconFileName"];
                            if (!string.IsNullOrEmpty(iconFileName))
                            {
                                res = AddEntryToTacticalSymbolPath2NameDic(iconFileName);
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// A graphic with a non-blank GroupKey keeps the plain type text, because
        /// GetGraphicItemType has already reported "Gruppierung" for it. Other graphics get their
        /// details appended in parentheses, for example "Kreis ( blau, einfarbig )". Empty details
        /// leave the type unchanged. The GroupKey attribute is cast directly, so it must be a
        /// string or null.
        /// </summary>
        private string AddSymbolInfo(Graphic graphicItem, string graphicType)
        {
            if (!string.IsNullOrWhiteSpace((string)graphicItem.Attributes["GroupKey"]) && graphicItem.Attributes["GroupKey"].ToString() != null)
            {
                return graphicType;
            }
            else
            {
                string symbolInfoStr = GetExtraInfo(graphicItem);
                if (!string.IsNullOrEmpty(symbolInfoStr))
                {
                    graphicType = graphicType + " ( " + symbolInfoStr + " )";
                }
                return graphicType;
            }

        }

        /// <summary>
        /// With includeGroup true, a grouped graphic is reported as "Gruppierung" before its
        /// geometry type is looked at. GetExtraInfo4GraphicsInGroup passes false so that members
        /// are named by geometry. Geometry types without a branch give "".
        /// </summary>
        private string GetGraphicItemType(Graphic graphic, bool includeGroup)
        {
            string res = "";
            if (includeGroup && !string.IsNullOrWhiteSpace((string)graphic.Attributes["GroupKey"]) && graphic.Attributes["GroupKey"].ToString() != null)
            {
                res = "Gruppierung";
                return res;
            }

            string geometryType = graphic.Attributes["GeometryType"].ToString();
            if (geometryType == GeometryTypeEnum.Triangle.ToString())
            {
                res = "Dreieck";
            }
            else if (geometryType == GeometryTypeEnum.Ellipse.ToString())
            {
                res = "Ellipse";
            }
            else if (geometryType == GeometryTypeEnum.HandDrawLine.ToString())
            {
                res = "Freihand-Linie";
            }
            else if (geometryType == GeometryTypeEnum.HazardPlate.ToString())
            {
                res = "Gefahrentafel";
            }
            else if (geometryType == GeometryTypeEnum.Circle.ToString())
            {
                res = "Kreis";
            }
            else if (geometryType == GeometryTypeEnum.Line.ToString())
            {
                res = "Linie";
            }
            else if (geometryType == GeometryTypeEnum.Arrow.ToString())
            {
                res = "Pfeil";
            }
            else if (geometryType == GeometryTypeEnum.Polygon.ToString())
            {
                res = "Polygon";
            }
            else if (geometryType == GeometryTypeEnum.Polyline.ToString())
            {
                res = "Polylinie";
            }
            else if (geometryType == GeometryTypeEnum.PropagationClub.ToString())
            {
                res = "Ausbreitungskeule";
            }
            else if (geometryType == GeometryTypeEnum.Rectangle.ToString())
            {
                res = "Rechteck";
            }
            else if (geometryType == GeometryTypeEnum.TacticalSymbol.ToString())
            {
                res = "Taktisches Zeichen";
            }
            else if (geometryType == GeometryTypeEnum.TextSymbol.ToString())
            {
                res = "Textsymbol";
            }
            return res;
        }

        /// <summary>
        /// Opens the circle input for circleInfo and returns the circle info that is current when
        /// the window is left. With isDraw true the window is modal. OnNavigatedTo receives the OK
        /// or cancel result, stores it in _curSelectedCircleInfo and closes the window, so
        /// ShowDialog returns and that value is returned. With isDraw false the window is shown
        /// modeless and the call returns at once with circleInfo itself.
        /// </summary>
        internal CircleInfo ShowCircleInputWindow(CircleInfo circleInfo, bool isDraw)
        {
            CircleInfo circleInput = circleInfo;
            _curSelectedCircleInfo = circleInput;

            if (_pCircleInputWindow == null)
            {
                _pCircleInputWindow = new PCircleInputWindow(_regionManager);
                PCircleInputView pCircleInputView = _container.Resolve<PCircleInputView>();
                _container.RegisterForNavigation<PCircleInputView>();
                _regionManager.Regions["PCircleInputContentRegion"].Add(pCircleInputView);
            }

            // Navigation happens before the window is shown, so the view already holds the circle
            // data when the modal dialog appears. ShowDialog blocks this method until the dialog
            // closes.
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("GetCircleRadius", circleInfo);

            _regionManager.RequestNavigate("PCircleInputContentRegion", "PCircleInputView", navigationParameters);
            if (isDraw)
            {
                _pCircleInputWindow.ShowDialog();
            }
            else
            {
                _pCircleInputWindow.Visibility = Visibility.Visible;
            }

            circleInput = _curSelectedCircleInfo;

            return circleInput;
        }

        /// <summary>
        /// Colour name sent with each message. Only the four colour commands change it; it starts
        /// as "Red".
        /// </summary>
        private string _selectedMessageBackgroundColor = "Red";
        /// <summary>
        /// For a new message the window used is the first of the nine that is null or Hidden, not
        /// window number createMessageIndex. The CatastropheMessage's index is overwritten with
        /// that window number, and the view can send it back in EditMessage or DeleteMessage.
        /// Example: windows 1 and 2 exist and DeleteMessage hid window 1; the next new message
        /// reuses window 1 with index 1. For an edit, usableIndex is _curSelectedMessageIndex and
        /// only that window is updated. When all nine are visible a new message is not shown.
        /// </summary>
        private void ShowMessageWindow(string text, string dateStr, string timeStr, string bgColor, bool isNew, int createMessageIndex)
        {
            int usableIndex = createMessageIndex;
            if (isNew == false)
            {
                usableIndex = _curSelectedMessageIndex;
            }

            // TrimStart with an empty array removes leading whitespace. The title is then cut to
            // 50 characters, so a 120-character text gets a 50-character window title while the
            // message itself keeps the full text.
            string titelStr = text.TrimStart(trimChars: new Char[] { });
            //Titel der Messagewindows sollte zwar am Ende nochmal gekuerzt werden bevor emit dem Title gesetzt wird denoch sicherheitshalber nochmal kuerzen
            if (titelStr.Length > 50)
            {
                titelStr = titelStr.Substring(0, 50);
            }

            NavigationParameters navigationParameters = new NavigationParameters();
            CatastropheMessage cMsg = new CatastropheMessage(text, dateStr, timeStr, bgColor, usableIndex);
            navigationParameters.Add("ShowMessage", cMsg);
            if (isNew)
            {
                // Each of the nine branches repeats one pattern. On first use the window is
                // created and a resolved PMessageView is put in its own region,
                // "PMessageContentRegion" plus its number. Then the title is set, the window made
                // visible, the slot number written into the message, and the view navigated. The
                // early returns stop at the first free slot.
                int assignedIndex = createMessageIndex;

                // Schaue ob noch ein MessageFenster frei ist
                if ((_pMessageWindow1 == null) || (_pMessageWindow1 != null && _pMessageWindow1.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 1;
                    if (_pMessageWindow1 == null)
                    {
                        _pMessageWindow1 = new PMessageWindow1(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion1"].Add(pMessageView);
                    }
                    _pMessageWindow1.Title = titelStr;
                    _pMessageWindow1.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion1", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow2 == null) || (_pMessageWindow2 != null && _pMessageWindow2.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 2;
                    if (_pMessageWindow2 == null)
                    {
                        _pMessageWindow2 = new PMessageWindow2(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion2"].Add(pMessageView);
                    }
                    _pMessageWindow2.Title = titelStr;
                    _pMessageWindow2.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion2", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow3 == null) || (_pMessageWindow3 != null && _pMessageWindow3.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 3;
                    if (_pMessageWindow3 == null)
                    {
                        _pMessageWindow3 = new PMessageWindow3(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion3"].Add(pMessageView);
                    }
                    _pMessageWindow3.Title = titelStr;
                    _pMessageWindow3.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion3", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow4 == null) || (_pMessageWindow4 != null && _pMessageWindow4.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 4;
                    if (_pMessageWindow4 == null)
                    {
                        _pMessageWindow4 = new PMessageWindow4(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion4"].Add(pMessageView);
                    }
                    _pMessageWindow4.Title = titelStr;
                    _pMessageWindow4.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion4", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow5 == null) || (_pMessageWindow5 != null && _pMessageWindow5.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 5;
                    if (_pMessageWindow5 == null)
                    {
                        _pMessageWindow5 = new PMessageWindow5(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion5"].Add(pMessageView);
                    }
                    _pMessageWindow5.Title = titelStr;
                    _pMessageWindow5.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion5", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow6 == null) || (_pMessageWindow6 != null && _pMessageWindow6.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 6;
                    if (_pMessageWindow6 == null)
                    {
                        _pMessageWindow6 = new PMessageWindow6(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion6"].Add(pMessageView);
                    }
                    _pMessageWindow6.Title = titelStr;
                    _pMessageWindow6.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion6", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow7 == null) || (_pMessageWindow7 != null && _pMessageWindow7.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 7;
                    if (_pMessageWindow7 == null)
                    {
                        _pMessageWindow7 = new PMessageWindow7(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion7"].Add(pMessageView);
                    }
                    _pMessageWindow7.Title = titelStr;
                    _pMessageWindow7.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion7", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow8 == null) || (_pMessageWindow8 != null && _pMessageWindow8.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 8;
                    if (_pMessageWindow8 == null)
                    {
                        _pMessageWindow8 = new PMessageWindow8(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion8"].Add(pMessageView);
                    }
                    _pMessageWindow8.Title = titelStr;
                    _pMessageWindow8.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion8", "PMessageView", navigationParameters);

                    return;
                }
                if ((_pMessageWindow9 == null) || (_pMessageWindow9 != null && _pMessageWindow9.Visibility == Visibility.Hidden))
                {
                    assignedIndex = 9;
                    if (_pMessageWindow9 == null)
                    {
                        _pMessageWindow9 = new PMessageWindow9(_regionManager);
                        PMessageView pMessageView = _container.Resolve<PMessageView>();
                        _container.RegisterForNavigation<PMessageView>();
                        _regionManager.Regions["PMessageContentRegion9"].Add(pMessageView);
                    }
                    _pMessageWindow9.Title = titelStr;
                    _pMessageWindow9.Visibility = Visibility.Visible;
                    cMsg.MessageIndex = assignedIndex;
                    _regionManager.RequestNavigate("PMessageContentRegion9", "PMessageView", navigationParameters);
                }
            }
            else
            {
                // Editing needs the window to exist. An index outside 1 to 9, or a window never
                // created, updates nothing. A window that is hidden gets the new title and content
                // but stays hidden.
                switch (usableIndex)
                {
                    case 1:
                        if ((_pMessageWindow1 != null))
                        {
                            _pMessageWindow1.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion1", "PMessageView", navigationParameters);
                        }
                        break;

                    case 2:
                        if ((_pMessageWindow2 != null))
                        {
                            _pMessageWindow2.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion2", "PMessageView", navigationParameters);
                        }
                        break;

                    case 3:
                        if ((_pMessageWindow3 != null))
                        {
                            _pMessageWindow3.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion3", "PMessageView", navigationParameters);
                        }
                        break;

                    case 4:
                        if ((_pMessageWindow4 != null))
                        {
                            _pMessageWindow4.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion4", "PMessageView", navigationParameters);
                        }
                        break;

                    case 5:
                        if ((_pMessageWindow5 != null))
                        {
                            _pMessageWindow5.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion5", "PMessageView", navigationParameters);
                        }
                        break;

                    case 6:
                        if ((_pMessageWindow6 != null))
                        {
                            _pMessageWindow6.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion6", "PMessageView", navigationParameters);
                        }
                        break;

                    case 7:
                        if ((_pMessageWindow7 != null))
                        {
                            _pMessageWindow7.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion7", "PMessageView", navigationParameters);
                        }
                        break;

                    case 8:
                        if ((_pMessageWindow8 != null))
                        {
                            _pMessageWindow8.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion8", "PMessageView", navigationParameters);
                        }
                        break;

                    case 9:
                        if ((_pMessageWindow9 != null))
                        {
                            _pMessageWindow9.Title = titelStr;
                            _regionManager.RequestNavigate("PMessageContentRegion9", "PMessageView", navigationParameters);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Cancel closes the grid and pops both alarm toggles back up. It leaves the enabled states
        /// unchanged.
        /// </summary>
        private void CreateAlarmGridCancelExecute()
        {
            CreateAlarmGridVisibility = Visibility.Collapsed;
            IsPreAlarmButtonChecked = false;
            IsAlarmButtonChecked = false;
            PanZoomButtonIsChecked = true;
        }
        private void CreateMessageGridCancelExecute()
        {
            CreateMessageGridVisibility = Visibility.Collapsed;
            PanZoomButtonIsChecked = true;
        }

        /// <summary>
        /// Pre-alarm and full alarm share one grid; the flag, the grid title and the mode label
        /// decide which alarm OK will raise. Date and time keep their earlier values.
        /// </summary>
        private void CreatePreAlarmButtonCheckedExecute()
        {
            _isVorlarm = true;
            AlarmGridTitel = "Katastrophenvoralarm auslösen";
            SetRibbonModeInfo(CreatePreAlarmButtonHeader, "", CreatePreAlarmButtonHeader);
            CreateAlarmGridVisibility = Visibility.Visible;
            PanZoomButtonIsChecked = true;
        }
        private void CreateAlarmButtonUncheckedExecute()
        {
            CreateAlarmGridVisibility = Visibility.Collapsed;
        }
        private void CreateAlarmButtonCheckedExecute()
        {
            _isVorlarm = false;
            AlarmGridTitel = "Katastrophenfall auslösen";
            SetRibbonModeInfo(CreateAlarmButtonHeader, "", CreateAlarmButtonHeader);
            CreateAlarmGridVisibility = Visibility.Visible;
            PanZoomButtonIsChecked = true;
        }
        /// <summary>
        /// The question inserts the current alarm window title, which is empty when no alarm window
        /// exists yet. Only when the user confirms and the window is visible is it closed and the
        /// buttons reset to allow a new alarm. The toggle itself is unchecked whatever the answer.
        /// </summary>
        private void ClearAlarmButtonCheckedExecute()
        {
            string question = string.Format("Soll der {0} wirklich zurückgesetzt werden?", _pCatastrophePreAlarmWindow?.Title);
            var stringLocalizerResult = InfoMessage.Instance.Question(question, "Bestätigung");
            if (stringLocalizerResult.Equals(MessageBoxResult.Yes))
            {
                if ((_pCatastrophePreAlarmWindow != null) && (_pCatastrophePreAlarmWindow.Visibility == Visibility.Visible))
                {
                    _pCatastrophePreAlarmWindow.Close();
                    IsClearAlarmButtonEnabled = false;
                    IsPreAlarmButtonEnabled = true;
                    IsAlarmButtonEnabled = true;
                }
            }
            IsClearAlarmButtonChecked = false;
            PanZoomButtonIsChecked = true;
        }
        private void ClearAlarmButtonUncheckedExecute()
        {
            CreateAlarmGridVisibility = Visibility.Collapsed;
        }

        #endregion

        #region PPrepareReportView

        public DelegateCommand ShowTacticalSymbolElementCommand { get; private set; }
        public DelegateCommand CreateOrSelectDamageAccountCommand { get; private set; }
        public DelegateCommand RemoveDamageAccountCommand { get; private set; }
        public DelegateCommand DeleteShapeCommand { get; private set; }
        #endregion

        /// <summary>
        /// Creates every command; the DeleteShapeCommand created here is replaced later in
        /// InitializeAsync. The create-message and grid-OK commands carry CanExecute delegates. The
        /// clear-all command re-evaluates its CanExecute itself through ObservesProperty.
        /// </summary>
        public PMainViewModel()
        {
            CreateAlarmGridOKCommand = new DelegateCommand(CreateAlarmGridOkExecute);
            CreateAlarmGridCancelCommand = new DelegateCommand(CreateAlarmGridCancelExecute);

            CreatePreAlarmButtonCheckedCommand = new DelegateCommand(CreatePreAlarmButtonCheckedExecute);
            CreatePreAlarmButtonUncheckedCommand = new DelegateCommand(CreateAlarmButtonUncheckedExecute);
            CreateAlarmButtonCheckedCommand = new DelegateCommand(CreateAlarmButtonCheckedExecute);
            CreateAlarmButtonUncheckedCommand = new DelegateCommand(CreateAlarmButtonUncheckedExecute);

            ClearAlarmButtonCheckedCommand = new DelegateCommand(ClearAlarmButtonCheckedExecute);
            ClearAlarmButtonUncheckedCommand = new DelegateCommand(ClearAlarmButtonUncheckedExecute);

            CreateMessageButtonCommand = new DelegateCommand(CreateMessageExecute, CreateMessageCanExecute);
                // Wird (wurde) gesondert aktiviert/deaktiviert
            ClearAllMessagesButtonCommand = new DelegateCommand(ClearAllMessagesExecute, ClearAllMessagesCanExecute).ObservesProperty(()
                => IsClearAllMessagesButtonEnalbed);
            // Wird (wurde) gesondert aktiviert/deaktiviert
            MessageColorRedCheckedCommand = new DelegateCommand(MessageColorRedCheckedExecute);
            MessageColorBlueCheckedCommand = new DelegateCommand(MessageColorBlueCheckedExecute);
            MessageColorGreenCheckedCommand = new DelegateCommand(MessageColorGreenCheckedExecute);
            MessageColorYellowCheckedCommand = new DelegateCommand(MessageColorYellowCheckedExecute);
            CreateMessageGridOKCommand = new DelegateCommand(CreateMessageGridOkExecute, CreateMessageGridOkCanExecute);
            CreateMessageGridCancelCommand = new DelegateCommand(CreateMessageGridCancelExecute);

            ShowTacticalSymbolElementCommand = new DelegateCommand(ShowTacticalSymbolElementExecute);
            CreateOrSelectDamageAccountCommand = new DelegateCommand(CreateOrSelectDamageAccountExecute);
            RemoveDamageAccountCommand = new DelegateCommand(RemoveDamageAccountExecute);
            DeleteShapeCommand = new DelegateCommand(DeleteShapeExecute);
        }

        /// <summary>
        /// Opens the properties dialog of the selected graphic. It passes the damage-account text
        /// when the stored SymbolInRectangle has a damage-account text graphic whose symbol is a
        /// TextSymbol, and "" otherwise. Without a selected graphic nothing happens.
        /// </summary>
        private void ShowTacticalSymbolElementExecute()
        {
            string damageAccountText = "";
            if (_selectedGraphic != null)
            {
                if (_selectedSymbolInRectangle != null && _selectedSymbolInRectangle.DamageAccountTextGraphic != null)
                {
                    TextSymbol ts = _selectedSymbolInRectangle.DamageAccountTextGraphic.Symbol as TextSymbol;
                    if (ts != null)
                    {
                        damageAccountText = ts.Text;
                    }
                }
                GraphicModelVM.ShowEigenschaftenDialog(_selectedGraphic, damageAccountText);
            }
        }
        private void CreateOrSelectDamageAccountExecute()
        {
            if (_selectedGraphic != null)
            {
                GraphicModelVM.ShowOrCreateDamageAccount(_selectedGraphic);
            }
        }
        /// <summary>
        /// The menu item is hidden first, and then the GraphicModel removes the damage-account
        /// graphic of the selected symbol.
        /// </summary>
        private void RemoveDamageAccountExecute()
        {
            if (_selectedGraphic != null)
            {
                this.RemoveDamageAccountMenuItemVisibility = Visibility.Collapsed;
                GraphicModelVM.RemoveDamageAccountGraphic(_selectedGraphic);
            }
        }
        /// <summary>
        /// Each colour command checks its own toggle and stores the colour name that
        /// CreateMessageGridOkExecute later passes to ShowMessageWindow. OnNavigatedTo calls these
        /// methods directly when a message is edited.
        /// </summary>
        private void MessageColorRedCheckedExecute()
        {
            IsMessageColorRedButtonChecked = true;
            _selectedMessageBackgroundColor = "Red";
        }
        private void MessageColorBlueCheckedExecute()
        {
            IsMessageColorBlueButtonChecked = true;
            _selectedMessageBackgroundColor = "Blue";
        }
        private void MessageColorGreenCheckedExecute()
        {
            IsMessageColorGreenButtonChecked = true;
            _selectedMessageBackgroundColor = "Green";
        }

        private void MessageColorYellowCheckedExecute()
        {
            IsMessageColorYellowButtonChecked = true;
            _selectedMessageBackgroundColor = "Yellow";
        }

        /// <summary>
        /// Extent before the latest navigation. It stays null until at least two navigations have
        /// completed.
        /// </summary>
        public Envelope LastExtent
        {
            get { return _lastExtent; }
        }
        public async Task UpdateMapInfo()
        {
            //Map Infos aktualisieren
            string coordString = "Aktueller Kartenausschnitt";
            var cExtent = _pThematicMapViewModel.GetExtent();
            if (cExtent != null)
            {
                if (cExtent.SpatialReference != null)
                {
                    coordString = coordString + string.Format("\n  WKID: {0}", cExtent.SpatialReference.Wkid);
                }

                // The tooltip reads "Aktueller Kartenausschnitt", then the WKID when the extent
                // has a spatial reference, then the four bounds with two decimals. It ends with
                // the map control's actual width and height rounded to whole pixels. A null extent
                // leaves only the heading.
                coordString = coordString + string.Format("\n  Xmin: {0:F2}\n  Ymin: {1:F2}\n  Xmax: {2:F2}\n  Ymax: {3:F2}",
                  cExtent.XMin, cExtent.YMin, cExtent.XMax, cExtent.YMax);
                coordString = coordString + string.Format("\n\nAuflösung: {0:F0}x{1:F0}",
                  _pThematicMapViewModel.GetActualWidth(), _pThematicMapViewModel.GetActualHeight());
            }
            CoordsToolTip = coordString;

            // Kartenausschnitt positionieren
            var overviewScale = Settings.Default.UserConfig.OverviewMapExtentScale;
            // The overview part runs only for a positive OverviewMapExtentScale. The first graphic
            // of the overview overlay serves as the frame, and one is created when the overlay is
            // empty. The frame's geometry becomes the current viewpoint's extent.
            if (overviewScale > 0)
            {
                var overlay = _pOverviewMapViewModel.GetOverviewGraphicsOverlay();
                Graphic overviewExtentGraphic = overlay.Graphics.FirstOrDefault();
                if (overviewExtentGraphic == null)
                {
                    overviewExtentGraphic = new Graphic();
                    overlay.Graphics.Add(overviewExtentGraphic);
                }

                Viewpoint viewpoint = _pThematicMapViewModel.GetCurrentViewpoint();

                if (viewpoint != null && viewpoint.TargetGeometry != null)
                {
                    Envelope targetEnvelope = viewpoint.TargetGeometry.Extent;
                    overviewExtentGraphic.Geometry = targetEnvelope;

                    // The overview zooms to the frame's centre at the main scale times the factor;
                    // for example, main scale 1:50,000 with factor 10 gives 1:500,000.
                    await _pOverviewMapViewModel.ZoomMapViewToScaleAsync(targetEnvelope.GetCenter(),
                        _pThematicMapViewModel.GetScale() * overviewScale);
                }
            }

            // "0,0" inserts the current culture's group separators, so 25000 shows as "1 :
            // 25,000", or as "1 : 25.000" under a German culture.
            ScaleInfo = string.Format("1 : {0:0,0}", _pThematicMapViewModel.GetScale());

            // The scale bar is repainted only after every layer has finished loading.
            await _pThematicMapViewModel.WaitForLayersLoadedAsync();

            // ScaleBar updaten
            await _scaleBarViewModel.PaintAsync();

            _pThematicMapViewModel.UpdateCopyrightText();
        }

        private bool OkToDelete(object parameter)
        {
            Graphic selectedGraphic = _graphicModel.EditGraphic;
            Graphic selectedPointGraphic = _graphicModel.EditPointGraphic;
            return (selectedGraphic != null || selectedPointGraphic != null);
        }

        /// <summary>
        /// Runs on every mouse move over the map, and does nothing before the map has a viewpoint.
        /// The screen position is converted to a map point and forwarded to the GraphicModel
        /// according to its working mode: move, measure while drawing, or tactical-symbol hover in
        /// select mode. The point is then formatted into CoordsInfo according to DisplayCoordSys.
        /// Any exception is swallowed, so a failing conversion leaves the previous CoordsInfo.
        /// </summary>
        private void MouseMoved(object sender, MouseEventArgs e)
        {
            try
            {
                if (_pThematicMapViewModel.GetCurrentViewpoint() == null)
                {
                    return;
                }
                else
                {
                    System.Windows.Point p = _pThematicMapViewModel.GetScreenPoint(e);
                    MapPoint mapLocation = _pThematicMapViewModel.ConvScreenToLocation(p);
                    _mouseLocation = mapLocation;

                    switch (_graphicModel.GeoWorkingMode)
                    {
                        case GraphicModel.GeometryWorkingMode.Move:
                            _graphicModel.MovingSelected(_mouseLocation);
                            break;
                        case GraphicModel.GeometryWorkingMode.Draw:
                            _graphicModel.DoMeasure(_mouseLocation);
                            break;
                        case GraphicModel.GeometryWorkingMode.Select:
                            _graphicModel.MoveInTacSymbol(_mouseLocation);
                            break;
                    }

                    // Wrap-around normalisation affects only the displayed coordinate. The
                    // GraphicModel has already received the unnormalised point.
                    bool wrapAround = _pThematicMapViewModel.GetWrapAround();
                    if (wrapAround)
                    {
                        mapLocation = GeometryEngine.NormalizeCentralMeridian(mapLocation) as MapPoint;
                    }

                    switch (_displayCoordSys)
                    {
                        case CoordSysEnum.MAPCOORDS:
                            CoordsInfo = string.Format("Map Coords:\n X = {0:F2}, Y = {1:F2}",
                              Math.Round(mapLocation.X, 4), Math.Round(mapLocation.Y, 4));
                            break;
                        case CoordSysEnum.DecDeg:
                            // Degree signs are added only when the converter's output has exactly
                            // the expected length; any other length is shown unchanged. Each later
                            // index counts the characters already inserted. For example, after the
                            // insert at 15 the 34-character text has 35 characters, so the insert
                            // at 34 lands before its last character.
                            StringBuilder str = new StringBuilder(ConvertCoordinate.ToDecimalDegrees(mapLocation, 12));
                            if (str.Length == 34)
                            {
                                str.Insert(15, '\u00B0');
                                str.Insert(34, '\u00B0');
                            }
                            CoordsInfo = str.ToString();
                            break;
                        case CoordSysEnum.DMM:
                            // The two minute-based formats follow the same rule. Indexer writes
                            // replace a character in place, each Insert adds one, and indices
                            // after an Insert count the added character.
                            StringBuilder strB = new StringBuilder(ConvertCoordinate.ToDegreesDecimalMinutes(mapLocation, 3));
                            if (strB.Length == 22)
                            {
                                strB[2] = '\u00B0';
                                strB.Insert(9, '\'');
                                strB[15] = '\u00B0';
                                strB.Insert(22, '\'');
                            }
                            CoordsInfo = strB.ToString();
                            break;
                        case CoordSysEnum.DMS:
                            StringBuilder strC = new StringBuilder(ConvertCoordinate.ToDegreesMinutesSeconds(mapLocation, 2));
                            if (strC.Length == 26)
                            {
                                strC[2] = '\u00B0';
                                strC[5] = '\'';
                                strC.Insert(11, '\"');
                                strC[17] = '\u00B0';
                                strC[20] = '\'';
                                strC.Insert(26, '\"');
                            }
                            CoordsInfo = strC.ToString();
                            break;
                        // The remaining formats take the converter output as it is. An enum value
                        // without a case leaves CoordsInfo unchanged.
                        case CoordSysEnum.GARS:
                            CoordsInfo = ConvertCoordinate.ToGars(mapLocation);
                            break;
                        case CoordSysEnum.Georef:
                            CoordsInfo = ConvertCoordinate.ToGeoref(mapLocation, 2, true);
                            break;
                        case CoordSysEnum.UTM_MGRS:
                            CoordsInfo = ConvertCoordinate.ToUtm(mapLocation, UtmConversionMode.NorthSouthIndicators, true);
                            break;
                        case CoordSysEnum.MGRS:
                            CoordsInfo = ConvertCoordinate.ToMgrs(mapLocation, MgrsConversionMode.New180InZone01, 5, false, true);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// zoom to a rectangle drawn by the user
        /// </summary>
        public async void ZoomToEnvelope()
        {
            // Switches the GraphicModel to select mode before asking the user for a rectangle, and
            // the map then zooms to the drawn geometry. A cancelled request ends in
            // TaskCanceledException and leaves the view as it was. Other exceptions are not caught
            // here, and because the method is async void they are raised on the calling
            // synchronisation context.
            GraphicModelVM.GeoWorkingMode = GraphicModel.GeometryWorkingMode.Select;
            try
            {
                Esri.ArcGISRuntime.Geometry.Geometry geometry = await _pThematicMapViewModel.EditorRequestShapeAsyncAsRectangleGeometry();
                // Zoom the view to the updated extent
                await _pThematicMapViewModel.SetMapViewAsync(geometry);
            }
            catch (TaskCanceledException)
            {
                // Ok
            }
        }

        /// <summary>
        /// Die vorausgehende Extent bzw. null bei zB dem ersten InitialExtent
        /// </summary>
        private Envelope _lastExtent;
        /// <summary>
        /// Current and previous extent, shifted by MapViewNavigationCompleted on each completed
        /// navigation.
        /// </summary>
        private Envelope _currentExtent;

        /// <summary>
        /// Handler for completed map navigation. The extents shift first, so _lastExtent holds the
        /// extent from before this navigation. Graphics are redrawn on every navigation except the
        /// first, when the GraphicModel's LastExtent was still null. Errors in the try block are
        /// logged, and the legend scale, map info and change flag are updated either way.
        /// </summary>
        private async void MapViewNavigationCompleted(object sender, EventArgs e)
        {
            _lastExtent = _currentExtent;
            _currentExtent = _pThematicMapViewModel.GetExtent();

            try
            {
                // Any exception from here to the end of the block is only logged. The steps after
                // the catch still run.
                DrawPropagationClubButtonIsEnabled = _pThematicMapViewModel.GetScale() <= 25000000;

                Envelope extent = _currentExtent;
                if (_graphicModel.LastExtent == null)
                {
                    _graphicModel.LastExtent = extent;
                }
                else
                {
                    _graphicModel.LastExtent = extent;
                    await _pThematicMapViewModel.UpdateGraphics(null);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error with OnMapViewNavigationCompleted: " + ex.Message);
            }

            // The legend receives the new scale before UpdateMapInfo is awaited. The viewer change
            // flag is set only after the map info has been refreshed.
            _pLegendViewModel.PLegendScale = _pThematicMapViewModel.GetScale();
            await UpdateMapInfo();
            _graphicModel.IsChangeForViewerAvailable = true;
        }
        /// <summary>
        /// Compares all four bounds through GraphicsUtil.IsApproximatelyEqual with a tolerance of
        /// 0.00001. A null extent on either side gives false. Both extents are written to the debug
        /// log first. Spatial references are not compared.
        /// </summary>
        public bool AreExtentsEqual(Envelope extent1, Envelope extent2)
        {
            bool res = false;
            if (extent1 != null && extent2 != null)
            {
                _logger.Debug("PMainViewModel.AreExtentsEqual Extent(1) Xmax: XMin: YMax: YMin: " +
                  extent1.XMax.ToString() + ": " + extent1.XMin.ToString() + ": " +
                  extent1.YMax.ToString() + ": " + extent1.YMin.ToString());
                _logger.Debug("PMainViewModel.AreExtentsEqual Extent(2) Xmax: XMin: YMax: YMin: " +
                  extent2.XMax.ToString() + ": " + extent2.XMin.ToString() + ": " +
                  extent2.YMax.ToString() + ": " + extent2.YMin.ToString());

                if (GraphicsUtil.IsApproximatelyEqual(extent1.XMax, extent2.XMax, 0.00001) &&
                  GraphicsUtil.IsApproximatelyEqual(extent1.XMin, extent2.XMin, 0.00001) &&
                  GraphicsUtil.IsApproximatelyEqual(extent1.YMax, extent2.YMax, 0.00001) &&
                  GraphicsUtil.IsApproximatelyEqual(extent1.YMin, extent2.YMin, 0.00001))
                {
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Delete removes the GraphicModel's current graphic and ends the handling. For any other
        /// key the Ctrl flag is set when the left Ctrl key is down at that moment; the right Ctrl
        /// key is not checked. KeyUp clears the flag on the release of any key, so releasing
        /// another key while Ctrl stays down also clears it.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                _graphicModel.DeleteGraphic();
                return;
            }

            // prüfe, ob die ControlTaste dauerhaft GEDRÜCKT wurde
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                _graphicModel.IsCtrlDown = true;
            }
        }

        private void KeyUp(object sender, KeyEventArgs e)
        {
            _graphicModel.IsCtrlDown = false;
        }

        /// <summary>
        /// The only method in this class that changes DrawRibbonGridIsEnabled.
        /// </summary>
        internal void EnableFormatingButtons(bool enabled)
        {
            DrawRibbonGridIsEnabled = enabled;
        }

        #region DrawRibbon-Properties

        /// <summary>
        /// Check states of the colour, fill-pattern, thickness and opacity toggles of the draw
        /// ribbon. The Select methods below set one of them to true from a symbol's properties.
        /// UncheckColorButtons is the only method here that clears any of them.
        /// </summary>
        private bool _drawRibbonColorRedIsChecked;
        public bool DrawRibbonColorRedIsChecked
        {
            get { return _drawRibbonColorRedIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorRedIsChecked, value);
            }
        }
        private bool _drawRibbonColorAquaIsChecked;
        public bool DrawRibbonColorAquaIsChecked
        {
            get { return _drawRibbonColorAquaIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorAquaIsChecked, value);
            }
        }
        private bool _drawRibbonColorBlackIsChecked;
        public bool DrawRibbonColorBlackIsChecked
        {
            get { return _drawRibbonColorBlackIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorBlackIsChecked, value);
            }
        }
        private bool _drawRibbonColorBlueIsChecked;
        public bool DrawRibbonColorBlueIsChecked
        {
            get { return _drawRibbonColorBlueIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorBlueIsChecked, value);
            }
        }
        private bool _drawRibbonColorGreenIsChecked;
        public bool DrawRibbonColorGreenIsChecked
        {
            get { return _drawRibbonColorGreenIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorGreenIsChecked, value);
            }
        }
        private bool _drawRibbonColorOrangeIsChecked;
        public bool DrawRibbonColorOrangeIsChecked
        {
            get { return _drawRibbonColorOrangeIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorOrangeIsChecked, value);
            }
        }
        private bool _drawRibbonColorPurpleIsChecked;
        public bool DrawRibbonColorPurpleIsChecked
        {
            get { return _drawRibbonColorPurpleIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorPurpleIsChecked, value);
            }
        }
        private bool _drawRibbonColorWhiteIsChecked;
        public bool DrawRibbonColorWhiteIsChecked
        {
            get { return _drawRibbonColorWhiteIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorWhiteIsChecked, value);
            }
        }
        private bool _drawRibbonColorYellowIsChecked;
        public bool DrawRibbonColorYellowIsChecked
        {
            get { return _drawRibbonColorYellowIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonColorYellowIsChecked, value);
            }
        }

        private bool _drawRibbonFillPatternDiagonalIsChecked;
        public bool DrawRibbonFillPatternDiagonalIsChecked
        {
            get { return _drawRibbonFillPatternDiagonalIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonFillPatternDiagonalIsChecked, value);
            }
        }
        private bool _drawRibbonFillPatternFullIsChecked;
        public bool DrawRibbonFillPatternFullIsChecked
        {
            get { return _drawRibbonFillPatternFullIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonFillPatternFullIsChecked, value);
            }
        }
        private bool _drawRibbonFillPatternEmptyIsChecked;
        public bool DrawRibbonFillPatternEmptyIsChecked
        {
            get { return _drawRibbonFillPatternEmptyIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonFillPatternEmptyIsChecked, value);
            }
        }
        private bool _drawRibbonFillPatternHorizontalIsChecked;
        public bool DrawRibbonFillPatternHorizontalIsChecked
        {
            get { return _drawRibbonFillPatternHorizontalIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonFillPatternHorizontalIsChecked, value);
            }
        }
        private bool _drawRibbonFillPatternVerticalIsChecked;
        public bool DrawRibbonFillPatternVerticalIsChecked
        {
            get { return _drawRibbonFillPatternVerticalIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonFillPatternVerticalIsChecked, value);
            }
        }
        private bool _drawRibbonFillPatternCrossIsChecked;
        public bool DrawRibbonFillPatternCrossIsChecked
        {
            get { return _drawRibbonFillPatternCrossIsChecked; }
            set
            {
                SetProperty(ref _drawRibbonFillPatternCrossIsChecked, value);
            }
        }

        private bool _drawRibbonThickness1IsChecked;
        public bool DrawRibbonThickness1IsChecked
        {
            get { return _drawRibbonThickness1IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonThickness1IsChecked, value);
            }
        }
        private bool _drawRibbonThickness2IsChecked;
        public bool DrawRibbonThickness2IsChecked
        {
            get { return _drawRibbonThickness2IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonThickness2IsChecked, value);
            }
        }
        private bool _drawRibbonThickness3IsChecked;
        public bool DrawRibbonThickness3IsChecked
        {
            get { return _drawRibbonThickness3IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonThickness3IsChecked, value);
            }
        }
        private bool _drawRibbonThickness4IsChecked;
        public bool DrawRibbonThickness4IsChecked
        {
            get { return _drawRibbonThickness4IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonThickness4IsChecked, value);
            }
        }

        private bool _drawRibbonOpacity25IsChecked;
        public bool DrawRibbonOpacity25IsChecked
        {
            get { return _drawRibbonOpacity25IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonOpacity25IsChecked, value);
            }
        }
        private bool _drawRibbonOpacity50IsChecked;
        public bool DrawRibbonOpacity50IsChecked
        {
            get { return _drawRibbonOpacity50IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonOpacity50IsChecked, value);
            }
        }
        private bool _drawRibbonOpacity75IsChecked;
        public bool DrawRibbonOpacity75IsChecked
        {
            get { return _drawRibbonOpacity75IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonOpacity75IsChecked, value);
            }
        }
        private bool _drawRibbonOpacity90IsChecked;
        public bool DrawRibbonOpacity90IsChecked
        {
            get { return _drawRibbonOpacity90IsChecked; }
            set
            {
                SetProperty(ref _drawRibbonOpacity90IsChecked, value);
            }
        }

        /// <summary>
        /// Clears all nine colour toggles. DrawRibbonColorSelect calls it when a colour has no
        /// toggle of its own.
        /// </summary>
        public void UncheckColorButtons()
        {
            DrawRibbonColorAquaIsChecked = false;
            DrawRibbonColorBlackIsChecked = false;
            DrawRibbonColorBlueIsChecked = false;
            DrawRibbonColorGreenIsChecked = false;
            DrawRibbonColorOrangeIsChecked = false;
            DrawRibbonColorPurpleIsChecked = false;
            DrawRibbonColorRedIsChecked = false;
            DrawRibbonColorWhiteIsChecked = false;
            DrawRibbonColorYellowIsChecked = false;
        }
        public void DrawRibbonColorSelect(System.Windows.Media.Color color)
        {
            //Der Transparent Anteil muss aussortiert werden um den Vergleich zu beguenstigen
            System.Windows.Media.Color aColor = color;
            // Color is a struct, so only the local copy loses its alpha. The equality then
            // compares all channels, so a toggle is checked only on an exact RGB match, for
            // example Colors.Orange. The else branch still hands the unchanged argument to
            // FillColor.
            aColor.A = 255;

            if (aColor == System.Windows.Media.Colors.Red)
            {
                DrawRibbonColorRedIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.Orange)
            {
                DrawRibbonColorOrangeIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.Yellow)
            {
                DrawRibbonColorYellowIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.Green)
            {
                DrawRibbonColorGreenIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.Aqua)
            {
                DrawRibbonColorAquaIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.Blue)
            {
                DrawRibbonColorBlueIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.Purple)
            {
                DrawRibbonColorPurpleIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.Black)
            {
                DrawRibbonColorBlackIsChecked = true;
            }
            else if (aColor == System.Windows.Media.Colors.White)
            {
                DrawRibbonColorWhiteIsChecked = true;
            }
            else
            {
                // Colours without a branch here uncheck every colour button. FillColor then
                // receives the original colour, alpha included.
                UncheckColorButtons();
                _graphicModel.GraphicSymbolVM.FillColor = color;
            }
        }
        /// <summary>
        /// Checks the toggle for the matching fill style. Styles other than these six check none.
        /// </summary>
        public void DrawRibbonFillPatternSelect(SimpleFillStyle simpleFillStyle)
        {
            if (simpleFillStyle == SimpleFillStyle.Solid)
            {
                DrawRibbonFillPatternFullIsChecked = true;
            }

            if (simpleFillStyle == SimpleFillStyle.Null)
            {
                DrawRibbonFillPatternEmptyIsChecked = true;
            }

            if (simpleFillStyle == SimpleFillStyle.Horizontal)
            {
                DrawRibbonFillPatternHorizontalIsChecked = true;
            }

            if (simpleFillStyle == SimpleFillStyle.Vertical)
            {
                DrawRibbonFillPatternVerticalIsChecked = true;
            }

            if (simpleFillStyle == SimpleFillStyle.BackwardDiagonal)
            {
                DrawRibbonFillPatternDiagonalIsChecked = true;
            }

            if (simpleFillStyle == SimpleFillStyle.Cross)
            {
                DrawRibbonFillPatternCrossIsChecked = true;
            }
        }
        /// <summary>
        /// Maps line widths 1, 3, 5 and 7 to the toggles numbered 1 to 4. The comparison is exact,
        /// so a width of 2 or 3.5 checks none.
        /// </summary>
        public void DrawRibbonThicknessSelect(double thickness)
        {
            if (thickness == 1)
            {
                DrawRibbonThickness1IsChecked = true;
            }
            if (thickness == 3)
            {
                DrawRibbonThickness2IsChecked = true;
            }
            if (thickness == 5)
            {
                DrawRibbonThickness3IsChecked = true;
            }
            if (thickness == 7)
            {
                DrawRibbonThickness4IsChecked = true;
            }
        }
        /// <summary>
        /// Maps alpha values 31, 63, 127 and 255 to the opacity toggles 25, 50, 75 and 90. Any
        /// other alpha checks none.
        /// </summary>
        public void DrawRibbonOpacitySelect(System.Windows.Media.Color color)
        {
            if (color.A == 31)
            {
                DrawRibbonOpacity25IsChecked = true;
            }
            if (color.A == 63)
            {
                DrawRibbonOpacity50IsChecked = true;
            }
            if (color.A == 127)
            {
                DrawRibbonOpacity75IsChecked = true;
            }
            if (color.A == 255)
            {
                DrawRibbonOpacity90IsChecked = true;
            }
        }

        #endregion DrawRibbon-Properties

        #region MapEditing

        /// <summary>
        /// Returns the map's units per pixel, so the maximum segment length is one screen pixel in
        /// map units at the current scale.
        /// </summary>
        public double GetMaxSegmentLength()
        {
            return _pThematicMapViewModel.GetUnitsPerPixel();
        }

        /// <summary>
        /// Restores saved graphics from the XML string in the user config, and a null or empty
        /// string does nothing. Layers are awaited first. The XML is parsed before
        /// ClearAllGraphics, so malformed XML throws before anything is cleared and the current
        /// graphics remain. Errors are logged, and the method returns true in every case.
        /// </summary>
        internal async Task<bool> RestoreGraphicObjects()
        {
            try
            {
                string graphicsAsXml = Settings.Default.UserConfig.GraphicObjectsAsXml;
                if (graphicsAsXml != null && graphicsAsXml.Length > 0)
                {
                    await _pThematicMapViewModel.WaitForLayersLoadedAsync();

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(graphicsAsXml);

                    _graphicModel.ClearAllGraphics();
                    await _graphicModel.RestoreGraphicObjectsFromXmlDocument(xmlDoc);
                }
            }
            catch (Exception e)
            {
                _logger.Error("RestoreGraphicObjects: load map graphics from settings error: " + e.ToString());
            }
            return true;
        }
        #endregion

        #region Initial Extent

        /// <summary>
        /// try to determine the initial extent from user config settings
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> SetInitialViewAsync()
        {
            // Tries to apply the initial basemap and extent from the user config and reports
            // whether it succeeded. Pan mode is switched on first. The checks run in order, and
            // the first failure shows an error and returns false: an extent that can be built and
            // has non-zero geodesic area, a WKID that matches the map view's, and a basemap name
            // that is set and configured. Without a configured initial extent the basemap checks
            // still run, but no basemap is set and the result is false.
            _logger.Debug("SetInitialViewAsync start");

            _graphicModel.ChangeToPanMode();
            Envelope extent = null;

            bool couldNotSetExtent = false;
            if (Settings.Default.UserConfig.HasInitialExtent())
            {
                try
                {
                    extent = new Envelope(Settings.Default.UserConfig.InitialExtentXmin, Settings.Default.UserConfig.InitialExtentYmin,
                      Settings.Default.UserConfig.InitialExtentXmax, Settings.Default.UserConfig.InitialExtentYmax,
                      SpatialReference.Create(Settings.Default.UserConfig.SpatialReferenceWkId));
                    // A zero area, for example Xmin equal to Xmax, is rejected. Exceptions thrown
                    // while building the envelope or measuring its area are handled by the catch
                    // below.
                    if (Math.Abs(GeometryEngine.GeodesicArea(extent)) < Double.Epsilon)
                    {
                        ErrorMessage.Instance.Show("Der initiale Kartenausschnitt ist ungültig (Fläche=0m²) und kann daher nicht gesetzt werden",
                            "ApplyUserConfigAsync");
                        extent = null;
                        couldNotSetExtent = true;
                    }
                }
                catch (Exception e)
                {
                    ErrorMessage.Instance.Show("Der initiale Kartenausschnitt ist ungültig und kann daher nicht gesetzt werden",
                      "ApplyUserConfigAsync", e);
                    extent = null;
                    couldNotSetExtent = true;
                }
            }

            _logger.Debug("SetInitialViewAsync set extent");

            // The WKID check is skipped when the extent has no positive WKID or the map view has
            // no spatial reference yet. GetSpatialReferenceWkId fills the ref flag, but it is not
            // read here.
            bool mapViewSRIsMercatorOrWmAuxSphere = false;
            if (extent != null &&
              extent.SpatialReference != null && extent.SpatialReference.Wkid > 0 &&
              _pThematicMapViewModel.GetSpatialReference() != null &&
              _pThematicMapViewModel.GetSpatialReferenceWkId(ref mapViewSRIsMercatorOrWmAuxSphere) !=
                extent.SpatialReference.Wkid)
            {
                ErrorMessage.Instance.Show("Der initiale Kartenausschnitt kann nicht gesetzt werden, " +
                  "da sich das angegebene Referenzsystem (WKID) und das bereits gesetzte Referenzsystem der aktuellen Karte unterscheiden.",
                  "ApplyUserConfigAsync");
                extent = null;
                couldNotSetExtent = true;
            }

            if (couldNotSetExtent)
            {
                return false;
            }

            string initialBasemapName = Settings.Default.UserConfig.InitialBasemapName;
            if (string.IsNullOrEmpty(initialBasemapName))
            {
                ErrorMessage.Instance.Show("Der initiale Kartenausschnitt kann nicht gesetzt werden, " +
                  "da keine initiale Grundkarte festgelegt wurde.",
                  "ApplyUserConfigAsync");
                return false;
            }

            if (!Settings.Default.UserConfig.Basemaps.ContainsBasemapWithName(initialBasemapName))
            {
                ErrorMessage.Instance.Show("Der initiale Kartenausschnitt kann nicht gesetzt werden, " +
                  "da die festgelegte initiale Grundkarte nicht konfiguriert ist.",
                  "ApplyUserConfigAsync");
                return false;
            }

            // The result is whether SetBasemap found the named basemap, and the viewpoint is set
            // only then. The startup image's visibility chooses the path. While the image is not
            // collapsed, the two-step path below runs; otherwise a single SetMapViewAsync.
            bool initialBasemapFound = false;
            try
            {
                if (extent != null)
                {
                    _logger.Debug("SetInitialViewAsync set initial basemap");
                    initialBasemapFound = await _basemapViewModel.SetBasemap(initialBasemapName);
                    if (initialBasemapFound)
                    {
                        if (MapViewStartupImageVisibility != Visibility.Collapsed)
                        {
                            _logger.Debug("SetInitialViewAsync set initial viewpoint");

                            // _mapView wird erst dann tatsächlich gezeichnet, wenn im WPF-Hauptthread Laufzeit zur Renderung zur
                            // Verfügung steht.
                            // Um den Start-Vorgang der Karte nicht bis zur Fertigstellung anhalten zu müssen, kann der
                            // initiale Viewpoint im _mapView gesetzt werden, dadurch restliche Initialisierungen
                            // im _mapView bereits ausgeführt werden (beschleunigterer Aufbau).
                            // Direkt nacher wird _mapView aber nochmals mittels SetViewpointGeometryAsync konfiguriert,
                            // damit der Viewpoint auch tatsächlich den initialen Kartenausschnitt aufweist.
                            // Dadurch kann zwar Rechenzeit eingespart werden, aber es wird beim ersten Aufbau immer noch gewartet, bis
                            // _mapView fertig gezeichnet ist, da SetViewpointGeometryAsync auf die abgeschlossene Renderung wartet.
                            _pThematicMapViewModel.SetInitialViewpoint(extent);
                            // Thread.Sleep blocks the calling thread for 1000 ms; it is not an
                            // awaited delay.
                            System.Threading.Thread.Sleep(1000);
                            await _pThematicMapViewModel.SetMapViewAsync(extent);
                        }
                        else
                        {
                            _logger.Debug("SetInitialViewAsync zoom");
                            // Bei darauffolgender Änderung des Ausschnitts wird der initiale Viewpoint aber auch nicht gesetzt.
                            await _pThematicMapViewModel.SetMapViewAsync(extent);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage.Instance.Show("Der initiale Kartenausschnitt kann nicht gesetzt werden.",
                  "ApplyUserConfigAsync", e);
                return false;
            }

            _logger.Debug("SetInitialViewAsync end");
            return initialBasemapFound;
        }

        /// <summary>
        /// Builds a config for saving the current view from a clone of the stored user config. It
        /// sets the extent bounds, the WKID (0 when the extent has none), the current basemap name
        /// when one is set (otherwise the cloned name stays), the transparency, the names of the
        /// activated layers, and all graphics as XML under a root "Map" element. Returns null when
        /// there is no viewpoint with target geometry or the clone is null.
        /// </summary>
        public UserConfig CreateUserConfigFromCurrentView()
        {
            UserConfig uc = null;
            Viewpoint viewpoint = _pThematicMapViewModel.GetCurrentViewpoint();
            if (viewpoint != null && viewpoint.TargetGeometry != null)
            {
                uc = Settings.Default.UserConfig.Clone();

                if (uc == null)
                {
                    return null;
                }

                Envelope env = viewpoint.TargetGeometry.Extent;
                uc.InitialExtentXmin = env.XMin;
                uc.InitialExtentYmin = env.YMin;
                uc.InitialExtentXmax = env.XMax;
                uc.InitialExtentYmax = env.YMax;
                if (env.SpatialReference != null)
                {
                    uc.SpatialReferenceWkId = env.SpatialReference.Wkid;
                }
                else
                {
                    uc.SpatialReferenceWkId = 0;
                }
                if (!string.IsNullOrEmpty(BasemapVM.CurrentBasemapName))
                {
                    uc.InitialBasemapName = BasemapVM.CurrentBasemapName;
                }

                uc.Transparency = LayerVM.CurrentTransparencyPercent;

                List<string> layerNames = new List<string>();
                foreach (LayerItem curLayerItem in LayerVM.ActivatedLayers)
                {
                    layerNames.Add(curLayerItem.Name);
                }

                uc.InitialLayerNames = layerNames;

                // Speichere Markierungen bzw. Grafiken im Ausschnitt
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode rootMapNode = xmlDoc.CreateElement("Map");
                xmlDoc.AppendChild(rootMapNode);
                GraphicModelVM.AddGraphicObjectsToXmlDocument(xmlDoc);
                // InnerXml gives the whole document as one string, which RestoreGraphicObjects
                // later loads with LoadXml.
                string graphicObjectsAsXml = xmlDoc.InnerXml;
                uc.GraphicObjectsAsXml = graphicObjectsAsXml;
            }
            return uc;
        }

        #endregion Initial Extent

        #region INavigationAware

        /// <summary>
        /// Receives results from the popup views. Each parameter is read by key and cast with as,
        /// so a missing key or a value of another type gives null. Only the first non-null value in
        /// the order below is handled; a context carrying both CreateAlarm and EditMessage only
        /// opens the alarm grid.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Zeige Sichtbarkeit des AlarmFenster PCatastrophePreAlarmWindow mit Inhalt
            // PCatastrophePreAlarmView
            AlarmInfo ai = navigationContext.Parameters["CreateAlarm"] as AlarmInfo;
            AlarmInfo aiClose = navigationContext.Parameters["CloseAlarm"] as AlarmInfo;

            CatastropheMessage msgEdit = navigationContext.Parameters["EditMessage"] as CatastropheMessage;
            CatastropheMessage msgDel = navigationContext.Parameters["DeleteMessage"] as CatastropheMessage;
            // Zeige benutzerdef. Kreisdurchmesser an bzw. aendere benutzerdef. Kreisdurchmesser
            CircleInfo ciOK = navigationContext.Parameters["SetOKCircleRadius"] as CircleInfo;
            CircleInfo ciCancel = navigationContext.Parameters["SetCancelCircleRadius"] as CircleInfo;
            GraphicItem graphicItem = navigationContext.Parameters["ShowSelectedGraphicInMap"] as GraphicItem;

            Wind newWind = navigationContext.Parameters["ChangeWindDirection"] as Wind;


            if (ai != null)
            {
                // The grid title follows ai.IsVorlarm, which also decides (through _isVorlarm) what OK raises.
                AlarmGridTitel = ai.IsVorlarm ? "Katastrophenvoralarm auslösen" : "Katastrophenfall auslösen";
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot parse. ShowAlarmWindow and ShowMessageWindow send their dates as
                // ToShortDateString text in that culture.
                SelectedAlarmDate = DateTime.Parse(ai.AlarmDate);
                SelectedAlarmTime = ai.AlarmTime;
                CreateAlarmGridVisibility = Visibility.Visible;
                _isVorlarm = ai.IsVorlarm;
            }
            else if (aiClose != null)
            {
                // CloseAlarm only re-enables the buttons. Unlike ClearAlarmButtonCheckedExecute,
                // it does not close the alarm window.
                IsClearAlarmButtonEnabled = false;
                IsPreAlarmButtonEnabled = true;
                IsAlarmButtonEnabled = true;
            }
            else if (msgEdit != null)
            {
                MessageText = msgEdit.MessageText;
                SelectedMessageDate = DateTime.Parse(msgEdit.MessageDate);
                SelectedMessageTime = msgEdit.MessageTime;
                string bgColStr = msgEdit.MessageBackground;
                // The colour commands set the button and _selectedMessageBackgroundColor. A colour
                // string other than the four names leaves both as they are.
                if (bgColStr == "Red")
                {
                    MessageColorRedCheckedExecute();
                }
                else if (bgColStr == "Blue")
                {
                    MessageColorBlueCheckedExecute();
                }
                else if (bgColStr == "Green")
                {
                    MessageColorGreenCheckedExecute();
                }
                else if (bgColStr == "Yellow")
                {
                    MessageColorYellowCheckedExecute();
                }

                // Opens the grid in edit mode: the next OK updates window number MessageIndex
                // instead of creating a message, and the counter stays unchanged.
                CreateMessageGridVisibility = Visibility.Visible;
                _isNewMessage = false;
                _curSelectedMessageIndex = msgEdit.MessageIndex;
            }
            else if (msgDel != null)
            {
                // DeleteMessage hides that message window and lowers the counter by one.
                int msgIndex = msgDel.MessageIndex;
                DeleteMessage(msgIndex);
            }
            else if (ciOK != null)
            {
                // Kreisdurchmesser kann/konnte in nachfolgender Laufzeit nochGEAENDERT werden
                _curSelectedCircleInfo = ciOK;
                // Schliesse Dialog
                if ((_pCircleInputWindow != null) && (_pCircleInputWindow.Visibility == Visibility.Visible))
                {
                    _pCircleInputWindow.Close();
                }

                // The circle is applied to the edited graphic only in edit mode; the bool tells
                // EditCircleInfo whether the dialog was confirmed. In draw mode, the stored circle
                // info is what ShowCircleInputWindow returns once its modal dialog has closed.
                if (GraphicModelVM.GeoWorkingMode == GraphicModel.GeometryWorkingMode.Edit)
                {
                    GraphicModelVM.EditCircleInfo(GraphicModelVM.EditGraphic, _curSelectedCircleInfo, true);
                }
            }
            else if (ciCancel != null)
            {
                // Kreisdurchmesser MUSSTE nochGEAENDERT werden
                _curSelectedCircleInfo = ciCancel;
                // Schliesse Dialog
                if ((_pCircleInputWindow != null) && (_pCircleInputWindow.Visibility == Visibility.Visible))
                {
                    _pCircleInputWindow.Close();
                }

                if (GraphicModelVM.GeoWorkingMode == GraphicModel.GeometryWorkingMode.Edit)
                {
                    GraphicModelVM.EditCircleInfo(GraphicModelVM.EditGraphic, _curSelectedCircleInfo, false);
                }
            }
            else if (graphicItem != null)
            {
                // A pick from the selection list is acted on only while that window is visible.
                // The window is closed, the graphic is looked up by GraphicId in
                // _selectedGraphicDic and shown. In edit mode editing then starts; in move mode
                // the stored hit point is passed on.
                if (_pGraphicListWindow != null && _pGraphicListWindow.Visibility == Visibility.Visible)
                {
                    _pGraphicListWindow.Close();
                    if (_selectedGraphicDic.Count > 0)
                    {
                        Graphic selectedGraphic = null;
                        if (_selectedGraphicDic.TryGetValue(graphicItem.GraphicId, out selectedGraphic))
                        {
                            GraphicModelVM.ShowSelectedGraphic(selectedGraphic);
                            if (GraphicModelVM.GeoWorkingMode ==
                              GraphicModel.GeometryWorkingMode.Edit)
                            {
                                GraphicModelVM.DoEditingGraphic();
                            }
                            else if (GraphicModelVM.GeoWorkingMode ==
                              GraphicModel.GeometryWorkingMode.Move)
                            {
                                GraphicModelVM.ShowSelectedForMoveModeFromGraphicList(selectedGraphic, _currentHitScreenPoint);
                            }
                        }
                    }
                }
            }
            else if (newWind != null)
            {
                // Wind changes go straight to the GraphicModel.
                GraphicModelVM.ChangeWindDirection(newWind);
            }
        }

        /// <summary>
        /// Stays (-1, -1) until ShowGraphicListWindow stores a real hit point.
        /// </summary>
        private Point _currentHitScreenPoint = new Point(-1, -1);

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation request to its view
        /// instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion INavigationAware

        /// <summary>
        /// Hides the window with the given number if it is visible, leaving it as a free slot for
        /// ShowMessageWindow. Whatever the index, the create button is re-enabled and the counter
        /// drops by one. At zero the clear-all button is disabled.
        /// </summary>
        private void DeleteMessage(int index)
        {
            switch (index)
            {
                case 1:
                    if ((_pMessageWindow1 != null) && (_pMessageWindow1.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow1.Visibility = Visibility.Hidden;
                    }
                    break;

                case 2:
                    if ((_pMessageWindow2 != null) && (_pMessageWindow2.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow2.Visibility = Visibility.Hidden;
                    }
                    break;

                case 3:
                    if ((_pMessageWindow3 != null) && (_pMessageWindow3.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow3.Visibility = Visibility.Hidden;
                    }
                    break;

                case 4:
                    if ((_pMessageWindow4 != null) && (_pMessageWindow4.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow4.Visibility = Visibility.Hidden;
                    }
                    break;

                case 5:
                    if ((_pMessageWindow5 != null) && (_pMessageWindow5.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow5.Visibility = Visibility.Hidden;
                    }
                    break;

                case 6:
                    if ((_pMessageWindow6 != null) && (_pMessageWindow6.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow6.Visibility = Visibility.Hidden;
                    }
                    break;

                case 7:
                    if ((_pMessageWindow7 != null) && (_pMessageWindow7.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow7.Visibility = Visibility.Hidden;
                    }
                    break;

                case 8:
                    if ((_pMessageWindow8 != null) && (_pMessageWindow8.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow8.Visibility = Visibility.Hidden;
                    }
                    break;

                case 9:
                    if ((_pMessageWindow9 != null) && (_pMessageWindow9.Visibility == Visibility.Visible))
                    {
                        _pMessageWindow9.Visibility = Visibility.Hidden;
                    }
                    break;

                default:
                    break;
            }
            IsCreateMessageButtonEnalbed = true;
            _createdMessageCount -= 1;
            if (_createdMessageCount == 0)
            {
                IsClearAllMessagesButtonEnalbed = false;
            }
        }
    }
}
