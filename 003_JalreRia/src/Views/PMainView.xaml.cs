/*
 * Code-behind for the main ribbon view of a map application: it wires the map and tool views into
 * their regions, forwards ribbon, gallery and filter events to the view models, and moves user
 * settings between the map, the settings store and XML files. The constructor sets up the busy
 * dialog, the TCP connector and runtime licensing. MainView_Loaded resolves each region view and
 * its view model, hands them to PMainViewModel.InitializeAsync, and starts a one-shot timer whose
 * tick can rebuild the map from the saved user settings. After that, every handler reaches the map
 * through _mainViewModel and the region view models, so they assume Loaded has already run.
 * CollapseMapViewStartupImage marks the map as ready once, and snapshot fields let later panel
 * switches detect edits to basemaps and layers.
 */
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Symbology;
using Fluent;
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using JalreRia.Communication;
using JalreRia.Data;
using JalreRia.Helpers;
using static JalreRia.Models.GraphicModel;
using JalreRia.Models.TacticalSymbol;
using JalreRia.Properties;
using JalreRia.SubWindows;
using JalreRia.ViewModels;
using TCAMShared.Data;

namespace JalreRia.Views
{
  public partial class PMainView : UserControl
  {
    /// <summary>
    /// One logger for the whole class; it records debug traces, failed zoom-to-layer attempts and
    /// errors from building the map.
    /// </summary>
    private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Lock object used only by CollapseMapViewStartupImage, so that the check-and-collapse of the
    /// startup image happens once.
    /// </summary>
    private readonly object _syncRoot = new object();
    /// <summary>
    /// Kept from the constructor; MainView_Loaded uses it to resolve every region view, and the
    /// region manager to look up each named region.
    /// </summary>
    private IContainerExtension _container;
    private IRegionManager _regionManager;
    /// <summary>
    /// Each group of region, view and view model fields stays null until MainView_Loaded fills it;
    /// handlers that dereference them depend on Loaded having completed.
    /// </summary>
    private IRegion _pConnectionTestsContentRegion;
    private PConnectionTestsView _pConnectionTestsView;
    private IRegion _pThematicMapContentRegion;
    private PThematicMapView _pThematicMapView;
    private PThematicMapViewModel _pThematicMapViewModel;
    private IRegion _pPrintingMapContentRegion;
    private PPrintingMapView _pPrintingMapView;
    private PPrintingMapViewModel _pPrintingMapViewModel;
    private IRegion _pOverviewMapContentRegion;
    private POverviewMapView _pOverviewMapView;
    private POverviewMapViewModel _pOverviewMapViewModel;
    private IRegion _pLegendContentRegion;
    private PLegendView _pLegendView;
    private PLegendViewModel _pLegendViewModel;
    private IRegion _pFeatureDataMultiFormContentRegion;
    private PFeatureDataMultiFormView _pFeatureDataMultiFormView;
    private PFeatureDataMultiFormViewModel _pFeatureDataMultiFormViewModel;
    /// <summary>
    /// A single window instance, created in Loaded and reused: map taps in pan/zoom mode restore,
    /// show and activate it instead of opening a new one.
    /// </summary>
    private PFeatureDataMultiFormWindow _pFeatureDataMultiFormWindow;
    private IRegion _pMapProgressionContentRegion;
    private PMapProgressionView _pMapProgressionView;
    private PMapProgressionViewModel _pMapProgressionViewModel;
    private IRegion _pMapProgressionProgressBarContentRegion;
    private PMapProgressionProgressBarView _pMapProgressionProgressBarView;
    private PMapProgressionProgressBarViewModel _pMapProgressionProgressBarViewModel;
    /// <summary>
    /// Taken from this control's DataContext in Loaded; the as-cast yields null if the DataContext
    /// is of another type.
    /// </summary>
    private PMainViewModel _mainViewModel;
    /// <summary>
    /// Unfiltered basemap list, captured from BasemapListBox.ItemsSource by SetAllBasemapItems;
    /// ApplyFilterOnBasemaps restores it when the search text is empty, and BasemapSelectionChanged
    /// walks it to switch other basemaps off.
    /// </summary>
    private List<BasemapItem> _allBasemapItems = new List<BasemapItem>();
    /// <summary>
    /// Coordinate system that CoordSearchRunButton_Click passes with the search text; only
    /// CoordSearchComboBox_SelectionChanged changes it.
    /// </summary>
    private CoordSysEnum _coordSearchCoordSys = CoordSysEnum.GradMinSek;
    /// <summary>
    /// Unfiltered root items of the layer tree, re-captured each time the layer view model rebuilds
    /// the tree; ApplyFilterOnLayers filters from this list and restores it on empty text.
    /// </summary>
    private List<LayerItem> _allLayerItems = new List<LayerItem>();
    /// <summary>
    /// Temporary group items that hold only the matching sub layers during a layer filter;
    /// ClearLastTempLayerGroups empties it before each new filter run.
    /// </summary>
    private List<LayerItem> _tempLayerGroupList = new List<LayerItem>();
    /// <summary>
    /// Last colour picked in MultiColorGallery, kept with the alpha the picker delivered.
    /// </summary>
    private Color _lastSelectedPickerColor;
    private Brush _selectedMessageColor;

    /// <summary>
    /// Plain wrapper around _selectedMessageColor; setting it raises no change notification.
    /// </summary>
    public Brush SelectedMessageColor
    {
      get { return _selectedMessageColor; }
      set { _selectedMessageColor = value; }
    }
    /// <summary>
    /// Created in Loaded and stopped on its first tick, so it fires once, about one second after
    /// loading.
    /// </summary>
    private DispatcherTimer _mapOnStartupTimer;
    /// <summary>
    /// Full tactical symbol tree from InitializeTacticalSymbols; the symbol filter builds reduced
    /// copies from it and restores it on empty text. It stays null if loading failed.
    /// </summary>
    private List<TacticalSymbolItem> _allTacticalSymbolItems;
    /// <summary>
    /// Header of the last non-System panel; closing the backstage returns to it. SwitchPanel never
    /// stores "System" here, so the backstage cannot return to itself.
    /// </summary>
    private string _lastMainWindowPanel = "Lagekarte";
    /// <summary>
    /// Current panel mode; RibbonWindow_Activated resumes screenshot recording only in Map or
    /// AlarmAndNotice mode.
    /// </summary>
    private MainWindowPanelModeEnum _mainWindowPanelModeEnum = MainWindowPanelModeEnum.System;
    /// <summary>
    /// Snapshots of the configured basemaps and layers, taken by cloning after the map is built;
    /// CheckForModifiedBasemapsOrLayers compares them with the live settings to detect edits made
    /// elsewhere.
    /// </summary>
    private UserConfigBasemaps _preEditBasemaps = new UserConfigBasemaps();
    private UserConfigLayers _preEditLayers = new UserConfigLayers();

    public PMainView(IContainerExtension container, IRegionManager regionManager)
    {
      this._container = container;
      this._regionManager = regionManager;
      // InitializeComponent must run before BusyDialog.Initialize below, because that call
      // receives named elements that only exist after the XAML is loaded.
      InitializeComponent();
      this.Loaded += MainView_Loaded;

      // The override applies to every element in the process. WPF accepts only one metadata
      // override per property and type, so this line succeeds once per process.
      ToolTipService.ShowDurationProperty.OverrideMetadata(
          typeof(DependencyObject), new FrameworkPropertyMetadata(6000000)); //6.000.000 = 100 minuten, Default: 5 sek

      #region Start up
      // The BusyDialog singleton keeps these elements; every later BusyDialog.Open and Close in
      // this class draws on them.
      BusyDialog.Instance.Initialize(MapBusyInfoText, MapBusyGrid, this.MainGrid, this.MapViewBlurredBackgroundImage);
      // Runs synchronously inside the constructor, so the connector is published before Loaded
      // resolves any view.
      InitializeBriroNixConnector();

      // async void call that is not awaited: the constructor returns while licensing is still
      // running, and Loaded may run before licensing finishes.
      InitializeArcGISRuntimeAsync();
      #endregion
    }

    /// <summary>
    /// Each block below follows the same steps: resolve the view from the container, add it to the
    /// region with the given name (which must be declared in XAML), and take its view model from
    /// the view's DataContext.
    /// </summary>
    private async void MainView_Loaded(object sender, RoutedEventArgs e)
    {
      _pConnectionTestsView = _container.Resolve<PConnectionTestsView>();
      _pConnectionTestsContentRegion = _regionManager.Regions["PConnectionTestsContentRegion"];
      _pConnectionTestsContentRegion.Add(_pConnectionTestsView);

      _pThematicMapView = _container.Resolve<PThematicMapView>();
      _pThematicMapContentRegion = _regionManager.Regions["PThematicMapContentRegion"];
      _pThematicMapContentRegion.Add(_pThematicMapView);
      _pThematicMapViewModel = _pThematicMapView.DataContext as PThematicMapViewModel;
      // From here on, every tap on the thematic map reaches MapView_MapViewTapped.
      _pThematicMapViewModel.AddTappedHandler(MapView_MapViewTapped);

      _pPrintingMapView = _container.Resolve<PPrintingMapView>();
      _pPrintingMapContentRegion = _regionManager.Regions["PPrintingMapContentRegion"];
      _pPrintingMapContentRegion.Add(_pPrintingMapView);
      _pPrintingMapViewModel = _pPrintingMapView.DataContext as PPrintingMapViewModel;

      _pOverviewMapView = _container.Resolve<POverviewMapView>();
      _pOverviewMapContentRegion = _regionManager.Regions["POverviewMapContentRegion"];
      _pOverviewMapContentRegion.Add(_pOverviewMapView);
      _pOverviewMapViewModel = _pOverviewMapView.DataContext as POverviewMapViewModel;

      _pLegendView = _container.Resolve<PLegendView>();
      _pLegendContentRegion = _regionManager.Regions["PLegendContentRegion"];
      _pLegendContentRegion.Add(_pLegendView);
      _pLegendViewModel = _pLegendView.DataContext as PLegendViewModel;

      // The feature form window is built before its region is looked up; MapView_MapViewTapped
      // later shows and activates this same instance.
      _pFeatureDataMultiFormWindow = new PFeatureDataMultiFormWindow(this._regionManager);
      _pFeatureDataMultiFormView = _container.Resolve<PFeatureDataMultiFormView>();
      _pFeatureDataMultiFormContentRegion = _regionManager.Regions["PFeatureDataMultiFormContentRegion"];
      _pFeatureDataMultiFormContentRegion.Add(_pFeatureDataMultiFormView);
      _pFeatureDataMultiFormViewModel = _pFeatureDataMultiFormView.DataContext as PFeatureDataMultiFormViewModel;

      _pMapProgressionView = _container.Resolve<PMapProgressionView>();
      _pMapProgressionContentRegion = _regionManager.Regions["PMapProgressionContentRegion"];
      _pMapProgressionContentRegion.Add(_pMapProgressionView);
      _pMapProgressionViewModel = _pMapProgressionView.DataContext as PMapProgressionViewModel;

      _pMapProgressionProgressBarView = _container.Resolve<PMapProgressionProgressBarView>();
      // Registers the progress bar view for Prism navigation in addition to adding the resolved
      // instance to its region.
      _container.RegisterForNavigation<PMapProgressionProgressBarView>();
      _pMapProgressionProgressBarContentRegion = _regionManager.Regions["PMapProgressionProgressBarContentRegion"];
      _pMapProgressionProgressBarContentRegion.Add(_pMapProgressionProgressBarView);
      _pMapProgressionProgressBarViewModel = _pMapProgressionProgressBarView.DataContext as PMapProgressionProgressBarViewModel;

      // The main view model is initialised only after all region view models exist, because
      // InitializeAsync receives three of them plus the basemap list box and layer tree it works
      // with.
      _mainViewModel = DataContext as PMainViewModel;
      await _mainViewModel.InitializeAsync(_pThematicMapViewModel, _pOverviewMapViewModel, _pLegendViewModel, this.BasemapListBox, this.LayerTreeView, this._regionManager, this._container);
      // The progression view model gets its reference to the main view model only after
      // InitializeAsync has finished.
      _pMapProgressionViewModel.MainViewModel = _mainViewModel;

      // Must come after InitializeAsync: InitializeTacticalSymbols writes TSRoot into
      // _mainViewModel.GraphicModelVM.
      InitializeTacticalSymbols();

      // WPF elements format with en-US unless Language is set, so both date pickers are switched
      // to the current culture's format.
      AlarmDatePicker.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
      MessageDatePicker.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

      // Casting the enum to an index relies on the combo box items being in the same order as
      // CoordSysEnum. Setting the index raises SelectionChanged, whose handler sets
      // DisplayCoordSys.
      DisplayCoordSysComboBox.SelectedIndex = (int) CoordSysEnum.GradMinSek;
      // Selecting the first entry raises CoordSearchComboBox_SelectionChanged, which sets
      // _coordSearchCoordSys and the format hint for that entry.
      CoordSearchComboBox.SelectedIndex = 0;
      CoordAtMouseComboBox.SelectedIndex = (int) CoordSysEnum.GradMinSek;

      #region SetResources
      // Reads BasemapListBox.ItemsSource, which is available once InitializeAsync above has
      // completed.
      SetAllBasemapItems();

      // At most one sign is shown: an insufficient configuration shows the error sign and skips
      // the low-configuration warning.
      if (SystemInfo.Instance.IsInsufficientConfig())
      {
        MapInfoSystemErrorSign.Visibility = Visibility.Visible;
      }
      else if (SystemInfo.Instance.IsLowConfig())
      {
        MapInfoSystemWarningSign.Visibility = Visibility.Visible;
      }
      ThirdPartyLibraryInfoTextBlock.Text = AppVersions.Instance.ThirdPartyLibraryInfo();
      VersionInfoTextBlock.Text = AppVersions.Instance.TCAMVersionLong;
      // The status bar starts out pointing at the personal settings file, which is also the save
      // target until a file is loaded or saved.
      UpdateStatusBarCurrentMapFilePersonal();
      _mainViewModel.SaveMapGalleryDropDownIsEnabled = true;
      #endregion

      #region Map load
      // Map loading is deferred by about a second on the UI dispatcher instead of running inside
      // Loaded.
      _mapOnStartupTimer = new DispatcherTimer();
      _mapOnStartupTimer.Tick += _mapOnStartupTimer_Tick;
      _mapOnStartupTimer.Interval = TimeSpan.FromMilliseconds(1000);
      _mapOnStartupTimer.Start();
      #endregion
    }

    private async void _mapOnStartupTimer_Tick(object sender, EventArgs e)
    {
      // Stopping before the await matters: a DispatcherTimer keeps ticking while
      // UpdateMapFromUserConfig awaits, and without this each second would start another map
      // build.
      _mapOnStartupTimer?.Stop();
      // When the user has turned off showing the personal map at start, the map stays behind the
      // startup image until a basemap or map file is chosen.
      if (Settings.Default.UserConfig.ShowPersonalMapOnStart)
      {
        await UpdateMapFromUserConfig();
        UpdateStatusBarCurrentMapFilePersonal();
      }
    }

    internal void SetAllBasemapItems()
    {
      // Keeps a reference to the same list object, not a copy. The as-cast yields null if
      // ItemsSource is not a List<BasemapItem>.
      _allBasemapItems = this.BasemapListBox.ItemsSource as List<BasemapItem>;
    }

    private void SetInitialRibbonModeInfo()
    {
      // Without a Standard license level the info text asks for a named user. No button is passed,
      // so no tooltip is added to the mode info.
      if (ArcGISRuntimeEnvironment.License.Level != Esri.ArcGISRuntime.LicenseLevel.Standard)
      {
        SetRibbonModeInfo("Bitte unter 'Einstellungen > Anpassen' Ihren Esri Named", "User eintragen und die Anwendung neu starten", null, false);
      }
      else
      {
        SetRibbonModeInfo("Grundkarte auswählen, Einstellungen laden oder anpassen,", "persönliche Sicht aufrufen oder Lageverlauf anzeigen", BasemapListButton, false);
      }
    }

    private async void InitializeArcGISRuntimeAsync()
    {
      // The runtime install path is set only when one of the two SDK folders exists, x86 first; if
      // neither exists, InstallPath keeps its default.
      string installPath = @"C:\Program Files (x86)\ArcGIS SDKs\DotNet10.2.7\WindowsDesktop\bin";
      if (Directory.Exists(installPath))
      {
        ArcGISRuntimeEnvironment.InstallPath = installPath;
      }
      else
      {
        installPath = @"C:\Program Files\ArcGIS SDKs\DotNet10.2.7\WindowsDesktop\bin";
        if (Directory.Exists(installPath))
        {
          ArcGISRuntimeEnvironment.InstallPath = installPath;
        }
      }
      ArcGISRuntimeLicensing arcGISRuntimeLicensing = new ArcGISRuntimeLicensing();
      // Settings are persisted only when licensing initialisation reports success.
      if (await arcGISRuntimeLicensing.Initialize())
      {
        // Save after successfully reading user credentials
        Settings.Default.Save();
      }
    }

    /// <summary>
    /// Runs synchronously in the constructor, before any region view exists. The result of
    /// CheckRunningAndEsriLicence goes to Init unchanged, and the instance is published through the
    /// static BrironixConnector field.
    /// </summary>
    private void InitializeBriroNixConnector()
    {
      TecBOSTCPConnector connector = new TecBOSTCPConnector();
      _logger.Debug("PMainView.InitializeAsync before CheckRunningAndEsriLicence");
      // The check result goes to Init unchanged; the static field is assigned last, so other code
      // that reads it only ever sees a connector whose Init has been called.
      int checkBriroNixConnectorConfigOkay = connector.CheckRunningAndEsriLicence();
      _logger.Debug("PMainView.InitializeAsync after CheckRunningAndEsriLicence");
      connector.Init(checkBriroNixConnectorConfigOkay);
      TecBOSTCPConnector.BrironixConnector = connector;
    }

    private void InitializeTacticalSymbols()
    {
      try
      {
        // The symbol root path drives both the name dictionary and the item tree, and
        // GraphicModelVM.TSRoot is set to the same path.
        string rootFromSettings = AppLocations.Instance.GetPathToTacticalSymbols();
        _logger.Debug("root=" + rootFromSettings);
        TacticalSymbolItemProvider provider = new TacticalSymbolItemProvider(GraphicsUtil.GetSymbolNameDict(rootFromSettings));
        _allTacticalSymbolItems = provider.GetItems(rootFromSettings);
        TacticalSymbolTreeView.ItemsSource = _allTacticalSymbolItems;
        _mainViewModel.GraphicModelVM.TSRoot = rootFromSettings;
        DirectoryInfo info = new DirectoryInfo(rootFromSettings);
      }
      catch (Exception ex)
      {
        ErrorMessage.Instance.Show("Die taktischen Symbole konnten nicht initialisiert werden.", "InitializeTacticalSymbols", ex);
      }
    }

    /// <summary>
    /// Filters the symbol tree one level deep: each top-level directory keeps only those direct
    /// children whose names contain the search text.
    /// </summary>
    private void ApplyFilterOnTacticalSymbols()
    {
      string searchText = SearchSymbolTextBox.Text;

      if (string.IsNullOrEmpty(searchText))
      {
        // ItemsSource is cleared first because assigning the same list reference again would not
        // make the tree regenerate its items.
        TacticalSymbolTreeView.ItemsSource = null;
        TacticalSymbolTreeView.ItemsSource = _allTacticalSymbolItems;
        return;
      }

      List<TacticalSymbolItem> list = new List<TacticalSymbolItem>();
      // The foreach casts each top-level item, so every root entry must be a
      // TacticalSymbolDirectoryItem or the cast throws.
      foreach (TacticalSymbolDirectoryItem item in _allTacticalSymbolItems)
      {
        TacticalSymbolDirectoryItem matchedItem = FindMatchedItem(item, searchText);
        if (matchedItem != null)
        {
          list.Add(matchedItem);
        }
        else
        {
          // The umlaut-free spelling is tried only for directories where the literal text found
          // nothing. Example: searching "Lösch" against a symbol spelled "Loesch..." fails first,
          // then "Loesch" matches.
          string replacedSearchText = ReplaceUmlaut(searchText);
          matchedItem = FindMatchedItem(item, replacedSearchText);
          if (matchedItem != null)
          {
            list.Add(matchedItem);
          }
        }
      }

      TacticalSymbolTreeView.ItemsSource = null;
      TacticalSymbolTreeView.ItemsSource = list;
    }

    /// <summary>
    /// Transliterates German umlauts and ß. Example: "Straße Über" becomes "Strasse Ueber". On any
    /// exception the unchanged input is returned.
    /// </summary>
    private string ReplaceUmlaut(string searchText)
    {
      string replacedText = searchText;
      try
      {
        replacedText = replacedText.Replace("ä", "ae");
        replacedText = replacedText.Replace("ö", "oe");
        replacedText = replacedText.Replace("ü", "ue");
        replacedText = replacedText.Replace("Ä", "Ae");
        replacedText = replacedText.Replace("Ö", "Oe");
        replacedText = replacedText.Replace("Ü", "Ue");
        replacedText = replacedText.Replace("ß", "ss");
      }
      catch (Exception)
      {
        replacedText = searchText;
      }
      return replacedText;
    }

    /// <summary>
    /// Returns a new directory item that carries the original Name and Path but only the matching
    /// children, or null when nothing matches, so directories with no hits disappear from the
    /// filtered tree.
    /// </summary>
    private TacticalSymbolDirectoryItem FindMatchedItem(TacticalSymbolDirectoryItem dirctoryItem, string searchText)
    {
      TacticalSymbolDirectoryItem item = null;

      List<TacticalSymbolItem> matchedItems = new List<TacticalSymbolItem>();
      foreach (TacticalSymbolItem element in dirctoryItem.TacticSymbolItems)
      {
        // Case-insensitive substring test through ToUpper on both sides; only the search text is
        // trimmed. Example: search " pump" becomes "PUMP", which is found at index 0 of "Pump A".
        if (element.Name.ToUpper().IndexOf(searchText.Trim().ToUpper()) > -1)
        {
          matchedItems.Add(element);
        }
      }

      if (matchedItems.Count > 0)
      {
        item = new TacticalSymbolDirectoryItem() { Name = dirctoryItem.Name, Path = dirctoryItem.Path, TacticSymbolItems = matchedItems };
      }

      return item;
    }

    private void RectangleSelectionButton_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.ZoomToEnvelope();
    }

    private void MapView_MapViewTapped(object sender, MapViewInputEventArgs e)
    {
      // Taps are ignored while the map editor is active, so drawing or editing clicks never open
      // the feature form.
      if (_pThematicMapViewModel.EditorIsActive())
      {
        return;
      }

      try
      {
        // In pan/zoom mode a tap identifies features: the form window is restored if minimised,
        // shown, activated, and then given the tap.
        if (this._mainViewModel.PanZoomButtonIsChecked)
        {
          if (this._pFeatureDataMultiFormWindow.WindowState == WindowState.Minimized)
          {
            this._pFeatureDataMultiFormWindow.WindowState = WindowState.Normal;
          }
          this._pFeatureDataMultiFormWindow.Visibility = Visibility.Visible;
          this._pFeatureDataMultiFormWindow.Activate();
          _pFeatureDataMultiFormViewModel.MapViewTapped(_pThematicMapViewModel, sender, e);
        }

        // A tap while a list or search panel is open switches back to pan/zoom. That tap itself
        // opens no feature form, because PanZoomButtonIsChecked was still false when it was
        // checked above.
        if (this._mainViewModel.BasemapListButtonIsChecked || this._mainViewModel.LayerTreeViewButtonIsChecked ||
            this._mainViewModel.GeocodeSearchButtonIsChecked || this._mainViewModel.CoordSearchButtonIsChecked ||
            this._mainViewModel.CoordAtMouseClickButtonIsChecked)
        {
          this._mainViewModel.PanZoomButtonIsChecked = true;
        }
      }
      catch (Exception ex)
      {
        // Any exception from the tap is reported to the user instead of propagating into the map
        // control's event.
        ErrorMessage.Instance.Show("Ein Klick auf die Karte konnte nicht verarbeitet werden.", "MapView_MapViewTapped", ex);
      }
    }

    /// <summary>
    /// The alarm toggles run the view model's Checked or Unchecked command of their button.
    /// </summary>
    private void AlarmToggle_Changed(object sender, RoutedEventArgs e)
    {
      // IsChecked is a nullable bool; the comparison with true sends an indeterminate state to the
      // Unchecked command. Any sender other than the two named buttons is treated as the
      // clear-alarm button.
      bool isChecked = ((Fluent.ToggleButton)sender).IsChecked == true;
      if (sender == CreatePreAlarmButton)
      {
        (isChecked ? _mainViewModel.CreatePreAlarmButtonCheckedCommand : _mainViewModel.CreatePreAlarmButtonUncheckedCommand).Execute(null);
      }
      else if (sender == CreateAlarmButton)
      {
        (isChecked ? _mainViewModel.CreateAlarmButtonCheckedCommand : _mainViewModel.CreateAlarmButtonUncheckedCommand).Execute(null);
      }
      else
      {
        (isChecked ? _mainViewModel.ClearAlarmButtonCheckedCommand : _mainViewModel.ClearAlarmButtonUncheckedCommand).Execute(null);
      }
    }

    private void TakSymRemoveSchadenkonto_Click(object sender, RoutedEventArgs e)
    {
      // The damage-account menu item is hidden before the removal is delegated.
      RemoveDamageAccountMenuItem.Visibility = Visibility.Collapsed;
      _mainViewModel.GraphicModelVM.RemoveDamageAccount(sender, e);
    }

    private void TakSymEigenschaften_Click(object sender, RoutedEventArgs e)
    {
      this._mainViewModel.GraphicModelVM.ShowTakSymEigenschaften(sender, e);
    }

    private void EditCancel_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GraphicModelVM.CancelEditingShape();
    }

    private void CommonEigenschaften_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GraphicModelVM.ShowProperties(sender, e);
    }

    private void TacticalSymbolTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // Before the map is ready, selecting a symbol does nothing; afterwards, each selection
      // cancels whatever editor is active.
      if (!_mainViewModel.MapIsReady)
      {
        return;
      }
      _mainViewModel.GraphicModelVM.CancelEditor();
    }

    /// <summary>
    /// The geocoding button is enabled only when the map is ready and a valid geocode source URI
    /// exists; in that case the geocoding view model is initialised each time before enabling.
    /// </summary>
    private async System.Threading.Tasks.Task CheckEnableGeocodingButton()
    {
      if (_mainViewModel.MapIsReady && _mainViewModel.GeoSearchVM.HasValidGeocodeSourceURI())
      {
        await _mainViewModel.GeoSearchVM.InitializeAsync();
        _mainViewModel.GeocodeSearchButtonIsEnabled = true;
      }
      else
      {
        _mainViewModel.GeocodeSearchButtonIsEnabled = false;
      }
    }

    private void CheckShowOverviewMap()
    {
      // An OverviewMapExtentScale of 0 or below hides the overview map view; any positive value
      // shows it.
      if (Settings.Default.UserConfig.OverviewMapExtentScale > 0)
      {
        _pOverviewMapContentRegion.Activate(_pOverviewMapView);
      }
      else
      {
        _pOverviewMapContentRegion.Deactivate(_pOverviewMapView);
      }
    }

    /// <summary>
    /// Switches the UI from startup state to working state once. The first caller, through a
    /// basemap choice, an online layer or a settings load, runs the whole method; every later
    /// caller returns right after the check.
    /// </summary>
    private async System.Threading.Tasks.Task CollapseMapViewStartupImage()
    {
      /////////////////////////////////////////////////
      // Collapse only at first time
      /////////////////////////////////////////////////
      lock (_syncRoot)
      {
        if (_mainViewModel.MapViewStartupImageVisibility != Visibility.Collapsed)
        {
          _mainViewModel.MapViewStartupImageVisibility = Visibility.Collapsed;
        }
        else return;
      }

      // Default ribbon state for a freshly shown map: navigation and drawing enabled, red fill,
      // diagonal pattern, thickness 2, opacity 90 and layer transparency 10 preselected, recording
      // ready to start but not to stop.
      this._pLegendViewModel.PLegendMapLayers = _pThematicMapViewModel.GetLayerCollection();
      _mainViewModel.NavigationRibbonGroupBoxIsEnabled = true;
      _mainViewModel.DrawRibbonGroupBoxIsEnabled = true;
      _mainViewModel.DrawRibbonGridIsEnabled = false;
      _mainViewModel.DrawRibbonColorRedIsChecked = true;
      _mainViewModel.DrawRibbonFillPatternDiagonalIsChecked = true;
      _mainViewModel.DrawRibbonThickness2IsChecked = true;
      _mainViewModel.DrawRibbonOpacity90IsChecked = true;
      _mainViewModel.MapProgressionRecorderTakeScreenshotButtonIsEnabled = true;
      _mainViewModel.MapProgressionRecorderStartButtonIsEnabled = true;
      _mainViewModel.MapProgressionRecorderStopButtonIsEnabled = false;
      _mainViewModel.WeatherButtonIsEnabled = true;
      _mainViewModel.LayerTreeViewButtonIsEnabled = true;
      _mainViewModel.IsPreAlarmButtonEnabled = true;
      _mainViewModel.IsAlarmButtonEnabled = true;
      _mainViewModel.IsCreateMessageButtonEnalbed = true;
      _mainViewModel.LayerTransparencyButton10IsChecked = true;

      if (!_mainViewModel.MapIsReady)
      {
        // MapIsReady is set here and nowhere else in this class; PanZoomButton_Checked, the symbol
        // handlers and CheckForModifiedBasemapsOrLayers test it.
        _mainViewModel.MapIsReady = true;
      }

      await CheckEnableGeocodingButton();
      CheckShowOverviewMap();
      await this._pThematicMapViewModel.WaitForLayersLoadedAsync();
      await _mainViewModel.UpdateMapInfo();
      _mainViewModel.SaveMapGalleryDropDownIsEnabled = true;
      // Resets the current map file to "-". When the map was built from the personal settings at
      // startup, the timer tick calls UpdateStatusBarCurrentMapFilePersonal afterwards and
      // restores the real path; after a plain basemap choice the value stays "-".
      _mainViewModel.CurrentMapFQFile = "-";
      MapExportPrintRibbon.IsEnabled = true;
    }

    private void RaiseCheckPanZoomButton()
    {
      // Setting the view model flag checks the button through its binding; raising Click as well
      // runs the button's click handlers, which a change of the flag alone would not trigger.
      _mainViewModel.PanZoomButtonIsChecked = true;
      PanZoomButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
    }

    private async System.Threading.Tasks.Task CheckMapElements()
    {
      // Waits for pending layer loads so that the online flags and spatial references below
      // describe the finished map.
      await this._pThematicMapViewModel.WaitForLayersLoadedAsync();
      // The online sign replaces the local sign as soon as the basemap or any layer is online.
      if (_mainViewModel.BasemapVM.IsOnlineBaseMap ||
          _mainViewModel.LayerVM.HasOnlineLayers)
      {
        MapInfoOnlineSign.Visibility = Visibility.Visible;
        MapInfoLocalSign.Visibility = Visibility.Hidden;
      }
      else
      {
        MapInfoOnlineSign.Visibility = Visibility.Hidden;
        MapInfoLocalSign.Visibility = Visibility.Visible;
      }
      // GetSpatialReferenceWkId may already set the warning through the ref argument. Otherwise a
      // wkid of -1 means unknown: the first layer with a spatial reference supplies it, and any
      // later layer with a different wkid sets the warning. Example: map -1, layers A and B with
      // wkid X, layer C with wkid Y gives X from A and a warning at C.
      bool warnSpatialReference = false;
      int wkid = _pThematicMapViewModel.GetSpatialReferenceWkId(ref warnSpatialReference);
      if (!warnSpatialReference)
      {
        foreach (Esri.ArcGISRuntime.Layers.Layer temp in _pThematicMapViewModel.GetLayerCollection())
        {
          if (wkid == (-1) && temp.DefaultSpatialReference != null)
          {
            wkid = temp.DefaultSpatialReference.Wkid;
          }
          if (wkid > (-1) && temp.DefaultSpatialReference != null && temp.DefaultSpatialReference.Wkid != wkid)
          {
            warnSpatialReference = true;
            break;
          }
        }
      }
      if (warnSpatialReference)
      {
        MapInfoWarningSign.Visibility = Visibility.Visible;
      }
      else
      {
        MapInfoWarningSign.Visibility = Visibility.Hidden;
      }
    }

    private void BasemapSelectionChanged(BasemapItem selectedItem)
    {
      // Turns off every other activated basemap, matched by Name; items that share the selected
      // item's name keep their state.
      foreach (BasemapItem item in _allBasemapItems)
      {
        if ((item.Name != selectedItem.Name) &&
            item.IsActivated)
        {
          item.IsActivated = false;
        }
      }
    }

    /// <summary>
    /// Switches the basemap chosen through a radio button in the basemap list. The early returns
    /// cover clicks before Loaded has set the view models and events whose source is not a basemap
    /// radio button.
    /// </summary>
    private async void BasemapListRadioButton_Click(object sender, RoutedEventArgs e)
    {
      if (_pThematicMapViewModel == null)
      {
        return;
      }

      if (_mainViewModel == null)
      {
        return;
      }
      System.Windows.Controls.RadioButton radioButton = e.OriginalSource as System.Windows.Controls.RadioButton;
      if (radioButton == null)
      {
        return;
      }
      BasemapItem item = radioButton.DataContext as BasemapItem;
      if (item == null)
      {
        return;
      }

      // Items without a Uri skip the load, but still set IsChangeForViewerAvailable at the end.
      if (item != null && item.Uri != null)
      {
        string message = "Grundkarte wird geladen ...";
        if (item.IsOnline)
        {
          message = "Online-" + message;
        }
        BusyDialog.Instance.Open(message);
        // Pending layer loads must finish before the basemap is swapped.
        await this._pThematicMapViewModel.WaitForLayersLoadedAsync();
        if (await _mainViewModel.BasemapVM.ChangeBasemap(item))
        {
          BasemapListItemInfoTextBlock.Text = item.GetBasemapInfo();
          // Only a successful change collapses the startup image (effective the first time only),
          // rebuilds the layer tree and re-captures _allLayerItems for the layer filter.
          await CollapseMapViewStartupImage();
          await _mainViewModel.LayerVM.InitializeAsync(false, null);
          _allLayerItems = this.LayerTreeView.ItemsSource as List<LayerItem>;
          BasemapSelectionChanged(item);
        }
        // The online and spatial-reference signs are refreshed even when ChangeBasemap reported
        // failure.
        await CheckMapElements();
        BusyDialog.Instance.Close();
      }
      _mainViewModel.GraphicModelVM.IsChangeForViewerAvailable = true;
    }

    private async void LayerTreeViewZoomToLayerButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Zooms to the layer most recently checked in the tree; failures are only logged as
        // warnings.
        LayerItem layerItem = _mainViewModel.LayerVM.LastLayerChecked;
        if (layerItem != null)
        {
          await _mainViewModel.LayerVM.ZoomToLayerAsync(layerItem);
        }
      }
      catch (Exception ex)
      {
        _logger.Warn("cannot get layerID for zoom to layer: " + ex.ToString());        
      }
    }

    /// <summary>
    /// Handles both checking and unchecking a layer's checkbox; the checkbox state after the click
    /// decides which.
    /// </summary>
    private async void LayerTreeView_UnCheck(object sender, RoutedEventArgs e)
    {
      System.Windows.Controls.CheckBox checkbox = e.OriginalSource as System.Windows.Controls.CheckBox;      
      if (checkbox == null)
      {
        return;
      }
      LayerItem layerItem = checkbox.DataContext as LayerItem;
      if (layerItem == null)
      {
        return;
      }

      bool itemChecked = checkbox.IsChecked == true;

      BusyDialog.Instance.Open("Layer wird geladen ...");

      // The return value tells whether the layer is online; only then is the startup image
      // collapsed below, so checking a local layer alone does not make the map ready.
      bool isOnlineLayer = await _mainViewModel.LayerVM.DeActivateLayer(layerItem, itemChecked);
      // The info text and zoom button follow the last checked layer; unchecking any layer clears
      // them, even if another layer is still checked.
      if (itemChecked)
      {
        _mainViewModel.LayerVM.LastLayerChecked = layerItem;
        LayerTreeViewItemInfoTextBlock.Text = layerItem.GetLayerInfo();
        LayerTreeViewZoomToLayerButton.Visibility = Visibility.Visible;
      }
      else
      {
        _mainViewModel.LayerVM.LastLayerChecked = null;
        LayerTreeViewItemInfoTextBlock.Text = "";
        LayerTreeViewZoomToLayerButton.Visibility = Visibility.Hidden;
      }

      if (isOnlineLayer)
      {
        await CollapseMapViewStartupImage();
      }
      await CheckMapElements();
      BusyDialog.Instance.Close();
      _mainViewModel.GraphicModelVM.IsChangeForViewerAvailable = true;
    }

    private void RefreshLayerTreeView()
    {
      // Clearing and reassigning the same collection forces the tree to regenerate, so changed
      // item state is shown.
      IEnumerable collection = this.LayerTreeView.ItemsSource;
      this.LayerTreeView.ItemsSource = null;
      this.LayerTreeView.ItemsSource = collection;
    }

    private void BringToFrontButton_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GraphicModelVM.BringToFront(sender, e);
      _logger.Debug("BringToFrontButton_Click");
    }

    private void SendToBackButton_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GraphicModelVM.SendToBack(sender, e);
      _logger.Debug("SendToBackButton_Click");
    }

    private void GroupButton_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GraphicModelVM.GroupGraphics();
    }

    private void UngroupButton_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GraphicModelVM.UngroupGraphics();
      _logger.Debug("UngroupButton_Click");
    }

    /// <summary>
    /// Zooms to a fixed scale picked from a "1:n" entry. Example: "1:25.000" becomes "25.000" after
    /// the prefix, "25000" once the dots are removed, and the map zooms to scale 25000.
    /// </summary>
    private async void ScaleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      double scale = -1;
      System.Windows.Controls.ComboBox comboBox = e.Source as System.Windows.Controls.ComboBox;
      if (comboBox != null)
      {
        ComboBoxItem comboBoxItem = comboBox.SelectedValue as ComboBoxItem;
        if (comboBoxItem != null)
        {
          string value = comboBoxItem.Content as string;
          if (value != null && value.StartsWith("1:"))
          {
            // The dots are removed as thousands separators before parsing with the current
            // culture; text that does not parse leaves the scale at -1, and no zoom happens.
            if (!Double.TryParse(value.Substring(2).Replace(".", ""), out scale))
            {
              scale = -1;
            }
          }
        }
        // Clearing the selection lets the same entry be picked again. The clearing raises
        // SelectionChanged once more with no selected item, so that second call leaves the scale
        // at -1 and returns without zooming.
        comboBox.SelectedIndex = -1;
      }

      if (scale > 0)
      {
        await _pThematicMapViewModel.ZoomMapViewToScaleAsync(scale);
      }
    }

    private async void DisplayCoordSysComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      System.Windows.Controls.ComboBox comboBox = e.Source as System.Windows.Controls.ComboBox;
      if (comboBox != null)
      {
        ComboBoxItem comboBoxItem = comboBox.SelectedValue as ComboBoxItem;
        if (comboBoxItem != null)
        {
          string value = comboBoxItem.Content as string;
          if (value != null)
          {
            // The German item labels must match these strings exactly; an unknown label leaves
            // DisplayCoordSys unchanged.
            switch (value)
            {
              case "Dezimalgrad":
                _mainViewModel.DisplayCoordSys = CoordSysEnum.Dezimalgrad;
                break;
              case "Grad Minuten Sekunden":
                _mainViewModel.DisplayCoordSys = CoordSysEnum.GradMinSek;
                break;
              case "Grad Dezimalminuten":
                _mainViewModel.DisplayCoordSys = CoordSysEnum.GradDezMin;
                break;
              case "UTM":
                _mainViewModel.DisplayCoordSys = CoordSysEnum.UTM;
                break;
              case "UTMREF/MGRS":
                _mainViewModel.DisplayCoordSys = CoordSysEnum.UTMREF;
                break;
              case "GARS":
                _mainViewModel.DisplayCoordSys = CoordSysEnum.GARS;
                break;
              case "GEOREF":
                _mainViewModel.DisplayCoordSys = CoordSysEnum.GEOREF;
                break;
            }
          }
        }
      }
    }

    private void CoordSearchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      System.Windows.Controls.ComboBox comboBox = e.Source as System.Windows.Controls.ComboBox;
      if (comboBox != null)
      {
        ComboBoxItem comboBoxItem = comboBox.SelectedValue as ComboBoxItem;
        if (comboBoxItem != null)
        {
          string value = comboBoxItem.Content as string;
          if (value != null)
          {
            // The input is cleared and focused on every change, so text typed for the previous
            // format is never searched in the new one.
            CoordSearchTextBox.Text = "";
            CoordSearchTextBox.Focus();

            // Each case sets the coordinate system for the search and a header with the required
            // precision and an example input; an unknown label clears the text but keeps the
            // previous system.
            switch (value)
            {
              case "Dezimalgrad":
                _coordSearchCoordSys = CoordSysEnum.Dezimalgrad;
                CoordSearchHeader.Content = "Dezimalgrad" + System.Environment.NewLine + "Genauigkeit: 00.000000000000°N 000.000000000000°E" + System.Environment.NewLine + "Kurzschreibweise, z.B. 52,5n 13,42e";
                break;
              case "Grad Minuten Sekunden":
                _coordSearchCoordSys = CoordSysEnum.GradMinSek;
                CoordSearchHeader.Content = "Grad Minuten Sekunden" + System.Environment.NewLine + "Genauigkeit: 00°00'00.00\"N 000°00'00.00\"E" + System.Environment.NewLine + "Kurzschreibweise, z.B. 52 31 16,35n 13 25 26,94e";
                break;
              case "Grad Dezimalminuten":
                _coordSearchCoordSys = CoordSysEnum.GradDezMin;
                CoordSearchHeader.Content = "Grad Dezimalminuten" + System.Environment.NewLine + "Genauigkeit: 00°00.000'N 000°00.000'E" + System.Environment.NewLine + "Kurzschreibweise, z.B. 52 31,27n 13 25,449e";
                break;
              case "UTM":
                _coordSearchCoordSys = CoordSysEnum.UTM;
                CoordSearchHeader.Content = "UTM - Universal Transverse Mercator" + System.Environment.NewLine + "Beispiel: 33N 393085 5820178";
                break;
              case "UTMREF/MGRS":
                _coordSearchCoordSys = CoordSysEnum.UTMREF;
                CoordSearchHeader.Content = "UTMREF/MGRS - UTM/Military Grid Reference System" + System.Environment.NewLine + "Beipiel: 33U UJ 93085 20178";
                break;
              case "GARS":
                _coordSearchCoordSys = CoordSysEnum.GARS;
                CoordSearchHeader.Content = "GARS - Global Area Reference System" + System.Environment.NewLine + "Beipiel: 387MX49";
                break;
              case "GEOREF":
                _coordSearchCoordSys = CoordSysEnum.GEOREF;
                CoordSearchHeader.Content = "GEOREF - World Geographic Reference System" + System.Environment.NewLine + "Beipiel: NKPH2531";
                break;
            }
          }
        }
      }
    }

    private async void ZoomInButton_Click(object sender, RoutedEventArgs e)
    {
      // ZoomMapViewAsync receives the factor 1.1 here and 0.9 for zoom out.
      await _pThematicMapViewModel.ZoomMapViewAsync(1.1);
    }

    private async void ZoomOutButton_Click(object sender, RoutedEventArgs e)
    {
      await _pThematicMapViewModel.ZoomMapViewAsync(0.9);
    }

    private async void LastExtentButton_Click(object sender, RoutedEventArgs e)
    {
      // Without a recorded previous extent the button does nothing.
      if (_mainViewModel.LastExtent != null)
      {
        await _pThematicMapViewModel.SetMapViewAsync(_mainViewModel.LastExtent);
      }
    }

    private void LayerTreeViewZoomToLayerGroupButton_Click(object sender, RoutedEventArgs e)
    {
    }

    private void MultiColorGallery_SelectedColorChanged(object sender, RoutedEventArgs e)
    {
      if (_pThematicMapViewModel == null)
      {
        return;
      }

      // The fixed colour toggles are unchecked first, so the picker colour is the only active
      // choice. A null selection leaves the fill colour as it was.
      _mainViewModel.UncheckColorButtons();
      Color? temp = MultiColorGallery.SelectedColor;
      if (!temp.HasValue)
      {
        return;
      }
      // The picker's colour is used with its own alpha; no opacity toggle is applied here.
      _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = temp.Value;
      _lastSelectedPickerColor = temp.Value;
    }

    /// <summary>
    /// Sets a named fill colour, then reapplies the alpha of the checked opacity toggle, because
    /// every named colour arrives with alpha 255.
    /// </summary>
    private void DrawRibbonColor_Checked(object sender, RoutedEventArgs e)
    {
      Fluent.ToggleButton originalSource = e.Source as Fluent.ToggleButton;
      if (originalSource != null &&
          originalSource.CommandParameter != null)
      {
        switch (originalSource.CommandParameter.ToString())
        {
          case "Black":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Black;
            break;
          case "Red":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Red;
            break;
          case "Orange":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Orange;
            break;
          case "Yellow":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Yellow;
            break;
          case "Green":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Green;
            break;
          case "White":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.White;
            break;
          case "Aqua":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Aqua;
            break;
          case "Blue":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Blue;
            break;
          case "Purple":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = System.Windows.Media.Colors.Purple;
            break;
        }
      }
      // Opacity toggles map to alpha values: 25 gives 31, 50 gives 63, 75 gives 127, 90 gives 255.
      // Example: Red with the 50 toggle checked ends as ARGB (63, 255, 0, 0).
      if (_mainViewModel.DrawRibbonOpacity25IsChecked == true)
      {
        // The checks run in order 25, 50, 75, 90, so if several flags are true the last one wins.
        // An unknown colour parameter keeps the old colour but still gets the alpha reapplied.
        Color color = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
        color.A = 31;
        _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color;
      }
      if (_mainViewModel.DrawRibbonOpacity50IsChecked == true)
      {
        Color color = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
        color.A = 63;
        _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color;
      }
      if (_mainViewModel.DrawRibbonOpacity75IsChecked == true)
      {
        Color color = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
        color.A = 127;
        _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color;
      }
      if (_mainViewModel.DrawRibbonOpacity90IsChecked == true)
      {
        Color color = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
        color.A = 255;
        _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color;
      }
    }

    private void DrawRibbonFillPattern_Checked(object sender, RoutedEventArgs e)
    {
      Fluent.ToggleButton originalSource = e.Source as Fluent.ToggleButton;
      if (originalSource != null &&
          originalSource.CommandParameter != null)
      {
        // "Empty" maps to the Null fill style and "Diagonal" to BackwardDiagonal; an unknown
        // parameter keeps the current style.
        switch (originalSource.CommandParameter.ToString())
        {
          case "Full":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillStyle = SimpleFillStyle.Solid;
            break;
          case "Empty":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillStyle = SimpleFillStyle.Null;
            break;
          case "Horizontal":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillStyle = SimpleFillStyle.Horizontal;
            break;
          case "Vertical":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillStyle = SimpleFillStyle.Vertical;
            break;
          case "Diagonal":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillStyle = SimpleFillStyle.BackwardDiagonal;
            break;
          case "Cross":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillStyle = SimpleFillStyle.Cross;
            break;
        }
      }
    }

    private void DrawRibbonThickness_Checked(object sender, RoutedEventArgs e)
    {
      Fluent.ToggleButton originalSource = e.Source as Fluent.ToggleButton;
      if (originalSource != null &&
          originalSource.CommandParameter != null)
      {
        // Thickness buttons 1 to 4 map to line sizes 1, 3, 5 and 7, i.e. 2n-1 for button n.
        switch (originalSource.CommandParameter.ToString())
        {
          case "1":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.LineSize = 1;
            break;
          case "2":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.LineSize = 3;
            break;
          case "3":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.LineSize = 5;
            break;
          case "4":
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.LineSize = 7;
            break;
        }
      }
    }

    /// <summary>
    /// Changes only the alpha of the current fill colour and keeps its RGB. The alpha table must
    /// stay the same as the one in DrawRibbonColor_Checked, which reapplies these values after a
    /// colour change.
    /// </summary>
    private void DrawRibbonOpacity_Checked(object sender, RoutedEventArgs e)
    {
      Fluent.ToggleButton originalSource = e.Source as Fluent.ToggleButton;
      if (originalSource != null &&
          originalSource.CommandParameter != null)
      {
        switch (originalSource.CommandParameter.ToString())
        {
          case "25":
            Color color1 = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
            color1.A = 31;
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color1;
            break;
          case "50":
            Color color2 = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
            color2.A = 63;
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color2;
            break;
          case "75":
            Color color3 = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
            color3.A = 127;
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color3;
            break;
          case "90":
            Color color4 = _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor;
            color4.A = 255;
            _mainViewModel.GraphicModelVM.GraphicSymbolVM.FillColor = color4;
            break;
        }
      }
    }

    private async void GeocodeSearchRunButton_Click(object sender, RoutedEventArgs e)
    {
      // The search toggle is unchecked before searching, which collapses the search grid through
      // GeocodeSearchButton_Unchecked; pan/zoom is restored afterwards.
      _mainViewModel.GeocodeSearchButtonIsChecked = false;
      await _mainViewModel.GeoSearchVM.DoGeocodeSearchAsync(GeocodeTextBox.Text);
      _mainViewModel.PanZoomButtonIsChecked = true;
    }

    private void GeocodeRadioButton100m_Click(object sender, RoutedEventArgs e)
    {
      // The perimeter values 100, 1000 and 10000 belong to the 100 m, 1 km and 10 km radio
      // buttons, and the result limits below to 1, 10 and 25.
      _mainViewModel.GeoSearchVM.Perimeter = 100;
    }

    private void GeocodeRadioButton1km_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GeoSearchVM.Perimeter = 1000;
    }

    private void GeocodeRadioButton10km_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GeoSearchVM.Perimeter = 10000;
    }

    private void GeocodeRadioButton1Result_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GeoSearchVM.MaxResults = 1;
    }

    private void GeocodeRadioButton10Results_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GeoSearchVM.MaxResults = 10;
    }

    private void GeocodeRadioButton25Results_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GeoSearchVM.MaxResults = 25;
    }

    private void GeocodeRadioButtonDE_Click(object sender, RoutedEventArgs e)
    {
      // SearchDE true limits geocoding to the DE option, false searches globally.
      _mainViewModel.GeoSearchVM.SearchDE = true;
    }

    private void GeocodeRadioButtonGlobal_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GeoSearchVM.SearchDE = false;
    }

    private async void CoordSearchRunButton_Click(object sender, RoutedEventArgs e)
    {
      // The panel is closed before the search; the text and the system chosen in
      // CoordSearchComboBox go to the geosearch view model together.
      _mainViewModel.CoordSearchButtonIsChecked = false;
      string searchString = CoordSearchTextBox.Text;
      if (searchString == null)
      {
        return;
      }
      await _mainViewModel.GeoSearchVM.DoCoordSearchAsync(searchString, _coordSearchCoordSys);
      _mainViewModel.PanZoomButtonIsChecked = true;
    }

    private void CoordSearchTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        // Return runs the same handler as the search button; the KeyEventArgs is passed on as
        // RoutedEventArgs.
        CoordSearchRunButton_Click(sender, e);
      }
    }

    private void NewMapMenuItem_Click(object sender, RoutedEventArgs e)
    {
    }

    private void SetRibbonModeInfo(
      string line1,
      string line2,
      object sender,
      bool addModeHint = true)
      //Note: this->ToolTip is not available at sender/dependency object: therefore, immediately before calling this method, the related sender/ToggleButton must be castable into Fluent.ToggleButton
    {
      // A Fluent toggle sender must have a ToolTip set, since ToString is called on it; any other
      // sender, including null, yields mode info without a tooltip.
      Fluent.ToggleButton button = sender as Fluent.ToggleButton;
      if (button != null)
      {
        _mainViewModel.SetRibbonModeInfo(line1, line2, button.ToolTip.ToString(), addModeHint);
      }
      else
      {
        _mainViewModel.SetRibbonModeInfo(line1, line2, null, addModeHint);
      }
    }

    private void BasemapListButton_Checked(object sender, RoutedEventArgs e)
    {
      // Every mode toggle below follows the same order: set the mode info, stop any running edit,
      // switch GeoWorkingMode, then clear the selection. The legend is hidden while the basemap
      // list is open.
      SetRibbonModeInfo("Grundkarte auswählen", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Navigate;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
      _pLegendContentRegion.Deactivate(_pLegendView);
    }

    private void BasemapListButton_Unchecked(object sender, RoutedEventArgs e)
    {
      // Closing the basemap list restores the legend and forces pan/zoom mode.
      _pLegendContentRegion.Activate(_pLegendView);
      RaiseCheckPanZoomButton();
    }

    private void LayerTreeViewButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Layer auswählen", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Navigate;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
      this._pLegendContentRegion.Deactivate(_pLegendView);
    }

    private void LayerTreeViewButton_Unchecked(object sender, RoutedEventArgs e)
    {
    // Unlike closing the basemap list, closing the layer tree only restores the legend and leaves
    // the working mode as it is.
    this._pLegendContentRegion.Activate(_pLegendView);
  }

    private void GeocodeSearchButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Geocodesuche durchführen", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Navigate;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
      GeocodeSearchGrid.Visibility = Visibility.Visible;
    }

    private void GeocodeSearchButton_Unchecked(object sender, RoutedEventArgs e)
    {
      GeocodeSearchGrid.Visibility = Visibility.Collapsed;
    }

    private void CoordSearchButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Koordinatensuche durchführen", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Navigate;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
      CoordSearchGrid.Visibility = Visibility.Visible;
    }

    private void CoordSearchButton_Unchecked(object sender, RoutedEventArgs e)
    {
      CoordSearchGrid.Visibility = Visibility.Collapsed;
    }

    private void PanZoomButton_Checked(object sender, RoutedEventArgs e)
    {
      // Until the map is ready, the pan/zoom hint is replaced by the startup instructions from
      // SetInitialRibbonModeInfo.
      if (!_mainViewModel.MapIsReady)
      {
        SetInitialRibbonModeInfo();
      }
      else
      {
        SetRibbonModeInfo("Karte zoomen/verschieben", "", sender);
      }
      _pThematicMapViewModel.EnablePanZoom(true);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Navigate;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
    }

    private void PanZoomButton_Unchecked(object sender, RoutedEventArgs e)
    {
      _pThematicMapViewModel.EnablePanZoom(false);
      // Leaving pan/zoom clears the feature selection shown by the feature form.
      _pFeatureDataMultiFormViewModel.ClearSelection();
    }

    private void SelectionButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Elemente auswählen", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Select;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
      _mainViewModel.GraphicModelVM.SelectShapeAsync();
    }

    private void SelectionButton_Unchecked(object sender, RoutedEventArgs e)
    {

    }

    private void EditShapeButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Geometrie bearbeiten", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      // Unlike the other modes, the current selection is kept, because EditShape works on the
      // selected graphic.
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Edit;
      _mainViewModel.GraphicModelVM.EditShape();
    }

    private void EditShapeButton_Unchecked(object sender, RoutedEventArgs e)
    {

    }

    private void MoveShapeButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Elemente verschieben", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Move;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
    }

    private void MoveShapeButton_Unchecked(object sender, RoutedEventArgs e)
    {

    }

    private void DrawElement_Checked(object sender, RoutedEventArgs e)
    {
      Fluent.ToggleButton originalSource = e.Source as Fluent.ToggleButton;
      if (originalSource != null && originalSource.CommandParameter != null)
      {
        // The working mode switches to Draw before the shape type is checked, so an unknown
        // CommandParameter leaves the map in Draw mode with no shape started and the old mode
        // info.
        _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
        _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Draw;
        _mainViewModel.GraphicModelVM.UnselectAllGraphics();
        switch (originalSource.CommandParameter.ToString())
        {
          case "Line":
            SetRibbonModeInfo("Linie zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Line);
            break;
          case "Polyline":
            SetRibbonModeInfo("Polylinie zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Polyline);
            break;
          case "Polygon":
            SetRibbonModeInfo("Polygon zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Polygon);
            break;
          case "Triangle":
            SetRibbonModeInfo("Dreieck zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Triangle);
            break;
          case "Rectangle":
            SetRibbonModeInfo("Rechteck zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Rectangle);
            break;
          case "Arrow":
            SetRibbonModeInfo("Pfeil zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Arrow);
            break;
          case "Ellipse":
            SetRibbonModeInfo("Ellipse zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Ellipse);
            break;
          case "Freehand":
            SetRibbonModeInfo("Freihand-Linie zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Freehand);
            break;
          case "Text":
            SetRibbonModeInfo("Textsymbol erzeugen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Text);
            break;
          case "PropagationClub":
            SetRibbonModeInfo("Ausbreitungskeule zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.PropagationClub);
            break;
          case "Circle":
            SetRibbonModeInfo("Kreis zeichnen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.Circle);
            break;
          case "HazardPlate":
            SetRibbonModeInfo("Gefahrentafel erzeugen", "", sender);
            _mainViewModel.GraphicModelVM.AddShapeAsync(GeometryTypeEnum.HazardPlate);
            break;
        }
      }
    }

    private void DrawElement_Unchecked(object sender, RoutedEventArgs e)
    {

    }

    private void TacticalSymbolButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Taktisches Symbol platzieren", "", sender);
      // The geometry type is set to TacticalSymbol; the symbol itself is placed later through
      // TacticalSymbolGrid_MouseLeave. The legend is hidden while the symbol panel is open.
      _mainViewModel.GraphicModelVM.CurrentGeometryType = GeometryTypeEnum.TacticalSymbol;
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.Draw;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
      this._pLegendContentRegion.Deactivate(_pLegendView);
    }

    private void TacticalSymbolButton_Unchecked(object sender, RoutedEventArgs e)
    {
      this._pLegendContentRegion.Activate(_pLegendView);
    }

    private void EditUserConfigGetCurrentViewButton_Click(object sender, RoutedEventArgs e)
    {
      // Copies the current extent, spatial reference, basemap, transparency, layer names and
      // graphics into the in-memory settings without saving them; a null result from the view
      // model changes nothing.
      UserConfig userConfig = _mainViewModel.CreateUserConfigFromCurrentView();
      if (userConfig == null)
      {
        return;
      }
      Settings.Default.UserConfig.InitialExtentXmin = userConfig.InitialExtentXmin;
      Settings.Default.UserConfig.InitialExtentYmin = userConfig.InitialExtentYmin;
      Settings.Default.UserConfig.InitialExtentXmax = userConfig.InitialExtentXmax;
      Settings.Default.UserConfig.InitialExtentYmax = userConfig.InitialExtentYmax;
      Settings.Default.UserConfig.SpatialReferenceWkId = userConfig.SpatialReferenceWkId;
      Settings.Default.UserConfig.InitialBasemapName = userConfig.InitialBasemapName;
      Settings.Default.UserConfig.Transparency = userConfig.Transparency;
      Settings.Default.UserConfig.InitialLayerNames = userConfig.InitialLayerNames;
      Settings.Default.UserConfig.GraphicObjectsAsXml = userConfig.GraphicObjectsAsXml;

      // The property grid is refreshed so it shows the values just copied, and the layer tree is
      // reassigned so it regenerates.
      this.UserConfigPropertyGrid.Update();

      IEnumerable collection = this.LayerTreeView.ItemsSource;
      this.LayerTreeView.ItemsSource = null;
      this.LayerTreeView.ItemsSource = collection;
    }

    private void SetInitialLayerTransparency()
    {
      // Only 10, 25, 50 and 75 have toggle buttons; any other stored value checks the 10 toggle
      // and sets the view model to 10 while the stored setting stays unchanged. Example: a stored
      // 30 shows as 10.
      _mainViewModel.LayerVM.CurrentTransparencyPercent = Settings.Default.UserConfig.Transparency;
      switch (Settings.Default.UserConfig.Transparency)
      {
        case 10:
          _mainViewModel.LayerTransparencyButton10IsChecked = true;
          break;
        case 25:
          _mainViewModel.LayerTransparencyButton25IsChecked = true;
          break;
        case 50:
          _mainViewModel.LayerTransparencyButton50IsChecked = true;
          break;
        case 75:
          _mainViewModel.LayerTransparencyButton75IsChecked = true;
          break;
        default:
          _mainViewModel.LayerTransparencyButton10IsChecked = true;
          _mainViewModel.LayerVM.CurrentTransparencyPercent = 10;
          break;
      }
    }

    private void LayerTransparencyButton_Checked(object sender, RoutedEventArgs e)
    {
      System.Windows.Controls.RadioButton originalSource = e.Source as System.Windows.Controls.RadioButton;
      if (originalSource != null &&
          originalSource.CommandParameter != null)
      {
        // The CommandParameter string selects the percentage; unknown values change nothing.
        switch (originalSource.CommandParameter.ToString())
        {
          case "10":
            SetLayerTransparency(10d);
            break;
          case "25":
            SetLayerTransparency(25d);
            break;
          case "50":
            SetLayerTransparency(50d);
            break;
          case "75":
            SetLayerTransparency(75d);
            break;
        }
      }
    }

    private void SetLayerTransparency(double transparency)
    {
      // The view model keeps an integer percentage, while the map view model receives the double
      // value.
      _mainViewModel.LayerVM.CurrentTransparencyPercent = Convert.ToInt32(transparency);
      _pThematicMapViewModel.SetLayerTransparency(transparency);
    }

    private void MapInfoSystemSign_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
      // The tooltip text is computed each time the tooltip opens, so it shows the current system
      // information.
      _mainViewModel.SystemToolTip = SystemInfo.Instance.GetLongInfo();
    }

    private void CoordSearchGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.CoordSearchGrid.Visibility == Visibility.Visible)
      {
        // Focus is deferred to Render priority so it is set after the visibility change has been
        // processed and the text box can take focus; the other grid handlers below use the same
        // pattern.
        Dispatcher.BeginInvoke((Action)(() =>
        {
          Keyboard.Focus(this.CoordSearchTextBox);
        }), DispatcherPriority.Render);
      }
    }

    private void GeocodeSearchGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.GeocodeSearchGrid.Visibility == Visibility.Visible)
      {
        Dispatcher.BeginInvoke((Action)(() =>
        {
          Keyboard.Focus(this.GeocodeTextBox);
        }), DispatcherPriority.Render);
      }
    }

    private void UserConfigPropertyGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
    {
    }

    private void CoordAtMouseClickButton_Checked(object sender, RoutedEventArgs e)
    {
      SetRibbonModeInfo("Anzeige der Koordinaten bei Mausklick", "", sender);
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
      _mainViewModel.GraphicModelVM.GeoWorkingMode = GeometryWorkingMode.CoordinateAtClick;
      _mainViewModel.GraphicModelVM.UnselectAllGraphics();
      // Coordinate display on click runs as its own working mode.
      _mainViewModel.GraphicModelVM.GetCoordinateByClick();
    }

    private void CoordAtMouseClickButton_Unchecked(object sender, RoutedEventArgs e)
    {
      // Leaving the mode stops the coordinate capture through the same routine the other modes use
      // before switching.
      _mainViewModel.GraphicModelVM.StopEditingBeforeChangingMode();
    }

    private void CoordAtMouseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The combo box change is handed to the graphic model view model with the original event
      // arguments.
      _mainViewModel.GraphicModelVM.CoordAtMouseComboBoxSelectionChanged(sender, e);
    }

    private void CoordCopyButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Empty text is not copied; any exception from the clipboard is swallowed, so the copy
        // fails silently.
        if (string.IsNullOrEmpty(CoordAtMouseTextBox.Text))
        {
          return;
        }
        Clipboard.SetDataObject(CoordAtMouseTextBox.Text);
      }
      catch (Exception)
      {
        return;
      }

    }

    private void CoordAtMouseGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.CoordAtMouseGrid.Visibility == Visibility.Collapsed)
      {
        // Closing the grid clears the last clicked position and its text, and resets the combo box
        // to the display coordinate system. The comparison avoids raising SelectionChanged when
        // the index is already equal.
        _mainViewModel.PositionAtMouseClick = null;
        CoordAtMouseTextBox.Text = "";
        if (CoordAtMouseComboBox.SelectedIndex != DisplayCoordSysComboBox.SelectedIndex)
        {
          CoordAtMouseComboBox.SelectedIndex = DisplayCoordSysComboBox.SelectedIndex;
        }
      }
    }

    private void TacSymbFilterButton_Click(object sender, RoutedEventArgs e)
    {
      ApplyFilterOnTacticalSymbols();
    }

    private void SearchSymbolTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key.Equals(Key.Return))
      {
        ApplyFilterOnTacticalSymbols();
      }
    }

    private void TacticalSymbolGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.TacticalSymbolGrid.Visibility == Visibility.Visible)
      {
        Dispatcher.BeginInvoke((Action)(() =>
        {
          Keyboard.Focus(this.SearchSymbolTextBox);
        }), DispatcherPriority.Render);
      }
    }

    private void TacticalSymbolGrid_MouseLeave(object sender, MouseEventArgs e)
    {
      // Leaving the symbol panel with an item selected starts placing that symbol on the map;
      // before the map is ready nothing happens.
      if (!_mainViewModel.MapIsReady)
      {
        return;
      }
      if (this.TacticalSymbolTreeView.SelectedItem != null)
      {
        // Directory entries are tactical symbol items too, so a selected directory also supplies
        // its ImageUri here.
        string symbolPath = (this.TacticalSymbolTreeView.SelectedItem as TacticalSymbolItem).ImageUri;
        GraphicsOverlay graphicsOverlay = _pThematicMapViewModel.GetElementGraphicsOverlay();
        List<Graphic> canBeDeletedList = new List<Graphic>();
        // Only the symbol path, the geometry type name, a fresh empty delete list and the element
        // overlay carry data; every other argument is an empty string, zero, null or false.
        _mainViewModel.GraphicModelVM.AddTacticalSymbolAsync(symbolPath, null, GeometryTypeEnum.TacticalSymbol.ToString(), "", 0, 0.0, 0.0, 0.0, null, "", "", "", "", "", "", "", "", "", "", "", "", "", false, canBeDeletedList, graphicsOverlay);
      }
    }

    private void TacSymbClearFilterButton_Click(object sender, RoutedEventArgs e)
    {
      // Clearing the text and refiltering restores the full symbol tree through the empty-text
      // branch.
      this.SearchSymbolTextBox.Text = "";
      ApplyFilterOnTacticalSymbols();
    }

    /// <summary>
    /// Flat name filter over the unfiltered basemap list; matches are the original items, so their
    /// activation state is shared with the full list.
    /// </summary>
    private void ApplyFilterOnBasemaps()
    {
      string searchText = SearchBasemapTextBox.Text;

      if (string.IsNullOrEmpty(searchText))
      {
        BasemapListBox.ItemsSource = null;
        BasemapListBox.ItemsSource = _allBasemapItems;
        return;
      }

      List<BasemapItem> list = new List<BasemapItem>();
      foreach (BasemapItem basemapItem in _allBasemapItems)
      {
        BasemapItem matchedBasemapItem = FindMatchedBasemapItem(basemapItem, searchText);
        if (matchedBasemapItem != null)
        {
          list.Add(matchedBasemapItem);
        }
      }

      BasemapListBox.ItemsSource = null;
      BasemapListBox.ItemsSource = list;
    }

    private BasemapItem FindMatchedBasemapItem(BasemapItem basemapItem, string searchText)
    {
      BasemapItem item = null;
      // Same case-insensitive substring rule as the symbol filter: only the search text is
      // trimmed.
      if (basemapItem.Name.ToUpper().IndexOf(searchText.Trim().ToUpper()) > -1)
      {
        item = basemapItem;
      }
      return item;
    }

    /// <summary>
    /// Filters the layer tree. Groups are matched only through their direct sub layers and replaced
    /// by temporary groups that contain the hits; layers without sub layers are matched by their
    /// own name.
    /// </summary>
    private void ApplyFilterOnLayers()
    {
      // Runs before the empty-text check too, so the temporary groups of the previous run are
      // discarded even when the filter is only cleared.
      ClearLastTempLayerGroups();

      string searchText = SearchLayerTextBox.Text;

      if (string.IsNullOrEmpty(searchText))
      {
        LayerTreeView.ItemsSource = null;
        LayerTreeView.ItemsSource = _allLayerItems;
        return;
      }

      List<LayerItem> list = new List<LayerItem>();
      foreach (LayerItem layerItem in _allLayerItems)
      {
        LayerItem matchedLayerItem = FindMatchedLayerItem(layerItem, searchText);
        if (matchedLayerItem != null)
        {
          list.Add(matchedLayerItem);
        }
      }

      LayerTreeView.ItemsSource = null;
      LayerTreeView.ItemsSource = list;
    }

    private void ClearLastTempLayerGroups()
    {
      // Each temporary group passes its own name to RemoveLayerName before the list is emptied.
      if (_tempLayerGroupList.Count > 0)
      {
        foreach (LayerItem layerItem in _tempLayerGroupList)
        {
          layerItem.RemoveLayerName(layerItem.Name);
        }
      }
      _tempLayerGroupList.Clear();
    }

    private LayerItem FindMatchedLayerItem(LayerItem layerItem, string searchText)
    {
      LayerItem item = null;

      List<LayerItem> matchedSubLayers = new List<LayerItem>();

      if (layerItem.SubLayers != null && layerItem.SubLayers.Length > 0)
      {
        foreach (LayerItem subLayer in layerItem.SubLayers)
        {
          if (subLayer.Name.ToUpper().IndexOf(searchText.Trim().ToUpper()) > -1)
          {
            matchedSubLayers.Add(subLayer);
          }
        }
        if (matchedSubLayers.Count > 0)
        {
          // The temporary group copies ID, Name and MapPackage from the original but holds only
          // the matching sub layers; it is recorded so the next filter run can discard it.
          LayerItem tempLayerGroup = new LayerItem(layerItem.ID, layerItem.Name, matchedSubLayers.ToArray(), layerItem.MapPackage, false);
          _tempLayerGroupList.Add(tempLayerGroup);
          item = tempLayerGroup;
        }
      }
      else
        if (layerItem.Name.ToUpper().IndexOf(searchText.Trim().ToUpper()) > -1)
        {
          item = layerItem;
        }
      return item;
    }

    private void SearchLayerTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key.Equals(Key.Return))
      {
        ApplyFilterOnLayers();
      }
    }

    private void MapProgressionRecorderTakeScreenshotButton_Click(object sender, RoutedEventArgs e)
    {
      _pMapProgressionViewModel.TakeScreenshot();
    }

    private void MapProgressionRecorderStartButton_Click(object sender, RoutedEventArgs e)
    {
      // Starting the recorder swaps which of start and stop is enabled and switches the ribbon to
      // the map tab.
      _pMapProgressionViewModel.StartScreenshotTimer();
      _mainViewModel.MapProgressionRecorderStartButtonIsEnabled = false;
      _mainViewModel.MapProgressionRecorderStopButtonIsEnabled = true;
      this.MainWindowRibbon.SelectedTabItem = this.MapRibbon;
    }

    private void MapProgressionRecorderStopButton_Click(object sender, RoutedEventArgs e)
    {
      _pMapProgressionViewModel.StopScreenshotTimer();
      _mainViewModel.MapProgressionRecorderStopButtonIsEnabled = false;
      _mainViewModel.MapProgressionRecorderStartButtonIsEnabled = true;
    }

    private async void MapProgressionRecorderRefreshFolderButton_Click(object sender, RoutedEventArgs e)
    {
      // Reloads the recorded progression files.
      await _pMapProgressionViewModel.RefreshAsync();
    }

    private void LayerFilterButton_Click(object sender, RoutedEventArgs e)
    {
      ApplyFilterOnLayers();
    }

    private void LayerClearFilterButton_Click(object sender, RoutedEventArgs e)
    {
      // Clearing the text and refiltering restores _allLayerItems through the empty-text branch.
      this.SearchLayerTextBox.Text = "";
      ApplyFilterOnLayers();
    }

    private void RibbonApplicationMenuItem_Click(object sender, RoutedEventArgs e)
    {

    }

    private void CreateAlarmGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.CreateAlarmGrid.Visibility == Visibility.Visible)
      {
        Dispatcher.BeginInvoke((Action)(() =>
        {
          Keyboard.Focus(this.AlarmDatePicker);
        }), DispatcherPriority.Render);
      }
    }

    private void CreateMessageGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.CreateMessageGrid.Visibility == Visibility.Visible)
      {
        Dispatcher.BeginInvoke((Action)(() =>
        {
          Keyboard.Focus(this.MessageTextBox);
        }), DispatcherPriority.Render);
      }
    }

    #region Basemaps, Layers: Filter
    private void SearchBasemapTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key.Equals(Key.Return))
      {
        ApplyFilterOnBasemaps();
      }
    }

    private void BasemapClearFilterButton_Click(object sender, RoutedEventArgs e)
    {
      this.SearchBasemapTextBox.Text = "";
      ApplyFilterOnBasemaps();
    }
    #endregion
    #region Visibility changed on ribbon tabs and buttons
    private void LayerTreeViewGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.LayerTreeViewGrid.Visibility == Visibility.Visible)
      {
        Dispatcher.BeginInvoke((Action)(() =>
        {
          Keyboard.Focus(this.SearchLayerTextBox);
        }), DispatcherPriority.Render);
      }
    }

    private void BasemapListGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.BasemapListGrid.Visibility == Visibility.Visible)
      {
        Dispatcher.BeginInvoke((Action)(() =>
        {
          Keyboard.Focus(this.SearchBasemapTextBox);
        }), DispatcherPriority.Render);
      }
    }
    #endregion

    private void BasemapFilterButton_Click(object sender, RoutedEventArgs e)
    {
      ApplyFilterOnBasemaps();
    }

    private void RemoveSearchPinsButton_Click(object sender, RoutedEventArgs e)
    {
      _mainViewModel.GeoSearchVM.ClearResults();
    }

    /// <summary>
    /// Called from outside this view when the window gains focus; recording resumes only in the map
    /// and alarm panels, matching the panels where SwitchPanel resumes it.
    /// </summary>
    public void RibbonWindow_Activated()
    {
      if (this._mainWindowPanelModeEnum == MainWindowPanelModeEnum.Map || this._mainWindowPanelModeEnum == MainWindowPanelModeEnum.AlarmAndNotice)
      {
        _pMapProgressionViewModel.ResumeScreenshotTimer();
      }
    }

    public void RibbonWindow_Deactivated()
    {
      // Losing window focus always pauses recording, whatever the panel.
      _pMapProgressionViewModel.PauseScreenshotTimer();
    }

    private async void BackstagePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Opening the backstage shows the System panel; closing it returns to the last ribbon panel
      // stored in _lastMainWindowPanel.
      BackstageTabControl backstagePanel = sender as BackstageTabControl;
      if (backstagePanel != null)
      {
        if (backstagePanel.IsVisible)
        {
          await SwitchPanel("System");
        }
        else
        {
          await SwitchPanel(_lastMainWindowPanel);
        }
      }
    }

    private async void MainWindowRibbon_SelectedTabChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e != null)
      {
        if (e.Source != null)
        {
          RibbonTabControl tabControl = e.Source as RibbonTabControl;
          if (tabControl != null)
          {
            RibbonTabItem tabItem = tabControl.SelectedItem as RibbonTabItem;
            if (tabItem != null)
            {
              // The tab header string is passed as the panel name, so the headers must match the
              // case labels in SwitchPanel.
              string selectedHeader = tabItem.Header as string;
              await SwitchPanel(selectedHeader);
            }
          }
        }
      }
    }

    /// <summary>
    /// Shows one of the main panels by name and sets the mode, recording timer, panel visibility
    /// and status bar; an empty or unknown name changes nothing.
    /// </summary>
    private async System.Threading.Tasks.Task SwitchPanel(string panelName)
    {
      if (!String.IsNullOrEmpty(panelName))
      {
        switch (panelName)
        {
          // The System panel hides the map, progression, print panels and status bar and shows the
          // connection tests; it leaves _lastMainWindowPanel untouched.
          case "System":
            _mainWindowPanelModeEnum = MainWindowPanelModeEnum.System;
            _pMapProgressionViewModel.PauseScreenshotTimer();
            this.MainMapPanel.Visibility = Visibility.Hidden;
            this.MainProgressPanel.Visibility = Visibility.Hidden;
            this.MainExportPrintPanel.Visibility = Visibility.Hidden;
            this.MainStatusBar.Visibility = Visibility.Hidden;
            this._mainViewModel.MapGeoInfoVisibility = System.Windows.Visibility.Hidden;
            ((PConnectionTestsViewModel)_pConnectionTestsView.DataContext).PConnectionTestsDockPanelVisibility = Visibility.Visible;
            break;

          case "Lagekarte":
            _lastMainWindowPanel = "Lagekarte";
            _mainWindowPanelModeEnum = MainWindowPanelModeEnum.Map;
            _pMapProgressionViewModel.ResumeScreenshotTimer();
            this.MainMapPanel.Visibility = Visibility.Visible;
            this.MainProgressPanel.Visibility = Visibility.Hidden;
            this.MainExportPrintPanel.Visibility = Visibility.Hidden;
            this.MainStatusBar.Visibility = Visibility.Visible;
            this._mainViewModel.MapGeoInfoVisibility = System.Windows.Visibility.Visible;
            // Returning to the map re-checks the settings, because basemaps or layers may have
            // been edited while another panel was shown.
            await CheckForModifiedBasemapsOrLayers();
            break;

          case "Alarm und Meldungen":
            _lastMainWindowPanel = "Alarm und Meldungen";
            _mainWindowPanelModeEnum = MainWindowPanelModeEnum.AlarmAndNotice;
            _pMapProgressionViewModel.ResumeScreenshotTimer();
            this.MainMapPanel.Visibility = Visibility.Visible;
            this.MainProgressPanel.Visibility = Visibility.Hidden;
            this.MainExportPrintPanel.Visibility = Visibility.Hidden;
            this.MainStatusBar.Visibility = Visibility.Visible;
            this._mainViewModel.MapGeoInfoVisibility = System.Windows.Visibility.Visible;
            break;

          case "Lageverlauf":
            _lastMainWindowPanel = "Lageverlauf";
            _mainWindowPanelModeEnum = MainWindowPanelModeEnum.Progress;
            _pMapProgressionViewModel.PauseScreenshotTimer();
            // The progression list is refreshed before the panel becomes visible; the status bar
            // is collapsed so the panel gets its space.
            await _pMapProgressionViewModel.RefreshAsync();
            _pMapProgressionViewModel.PMapProgessionVisibility = Visibility.Visible;
            this.MainMapPanel.Visibility = Visibility.Hidden;
            this.MainProgressPanel.Visibility = Visibility.Visible;
            this.MainExportPrintPanel.Visibility = Visibility.Hidden;
            this.MainStatusBar.Visibility = Visibility.Collapsed;
            this._mainViewModel.MapGeoInfoVisibility = System.Windows.Visibility.Hidden;
            break;

          case "Export und Druck":
            _lastMainWindowPanel = "Export und Druck";
            _mainWindowPanelModeEnum = MainWindowPanelModeEnum.ExportAndPrintMap;
            _pMapProgressionViewModel.PauseScreenshotTimer();
            // The current map is cloned into the printing view model before the preview is
            // activated; the print extent is updated last, after the panel is visible.
            await _pThematicMapViewModel.CloneMap(_pPrintingMapViewModel);
            _pPrintingMapView.ActivatePrintPreview(null, null);
            this.MainMapPanel.Visibility = Visibility.Hidden;
            this.MainProgressPanel.Visibility = Visibility.Hidden;
            this.MainExportPrintPanel.Visibility = Visibility.Visible;
            this.MainStatusBar.Visibility = Visibility.Collapsed;
            this._mainViewModel.MapGeoInfoVisibility = System.Windows.Visibility.Hidden;
            await _pPrintingMapView.UpdateExtentAsync();
            break;
        }
      }
    }
    private void MapExportPrintRibbonPrintButton_Click(object sender, RoutedEventArgs e)
    {
      // Printing and PNG export act on the printing map view prepared by the "Export und Druck"
      // panel.
      this._pPrintingMapView.DoPrint();
    }

    private void MapExportPrintRibbonExportButton_Click(object sender, RoutedEventArgs e)
    {
      this._pPrintingMapView.DoExportPNG();
    }

    private void ReturnToPanZoomModeButton_Click(object sender, RoutedEventArgs e)
    {
      // Forces pan/zoom the same way closing the basemap list does.
      RaiseCheckPanZoomButton();
    }

    private void MainView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Stores the measured heights of the ribbon and status bar in AppDefaults. Convert.ToInt32
      // rounds half to even, so 92.5 becomes 92.
      AppDefaults.Instance.ActualMainRibbonHeight = Convert.ToInt32(this.MainWindowRibbon.ActualHeight);
      AppDefaults.Instance.ActualStatusBarHeight = Convert.ToInt32(this.MainStatusBar.ActualHeight);
    }

    public void SetPreEditBasemapsAndLayers()
    {
      // Snapshots taken by cloning; CheckForModifiedBasemapsOrLayers compares the live settings
      // against them and takes new snapshots after reacting to a change.
      _preEditBasemaps = (UserConfigBasemaps) Settings.Default.UserConfig.Basemaps.Clone();
      _preEditLayers = (UserConfigLayers) Settings.Default.UserConfig.Layers.Clone();
    }

    /// <summary>
    /// Rebuilds the whole map from Settings.Default.UserConfig: basemaps, initial view, layers,
    /// transparency and graphics. Errors are only logged; the busy dialog always closes, and the
    /// map signs and property grid are refreshed even after a failure.
    /// </summary>
    private async System.Threading.Tasks.Task UpdateMapFromUserConfig()
    {
      BusyDialog.Instance.Open("Die Karte wird aufgebaut ...");

      _logger.Debug("UpdateMapFromUserConfig start");
      try
      {
        await CheckForModifiedBasemapsOrLayers();
        await _mainViewModel.BasemapVM.InitializeAsync();
        // When the initial view cannot be set, the layer and graphics steps are skipped.
        if (await _mainViewModel.SetInitialViewAsync())
        {
          SetAllBasemapItems();
          await CollapseMapViewStartupImage();
          await _mainViewModel.LayerVM.InitializeAsync(true, null);
          bool itemActivated = false;
          // Brings each layer's state in line with InitialLayerNames: listed but inactive layers
          // are activated, active but unlisted layers are deactivated, and layers already in the
          // right state are left alone.
          foreach (LayerItem item in _mainViewModel.LayerVM.FlatLayerList)
          {
            if (Settings.Default.UserConfig.InitialLayerNames.Contains(item.Name))
            {
              if (!item.IsActivated)
              {
                bool oldActivated = itemActivated;
                bool needToCollapse = await _mainViewModel.LayerVM.DeActivateLayer(item, true);
                itemActivated = oldActivated || needToCollapse;
              }
            }
            else
            {
              if (item.IsActivated)
              {
                await _mainViewModel.LayerVM.DeActivateLayer(item, false);
              }
            }
          }

          // The last-checked layer is reset because the tree has just been rebuilt.
          _mainViewModel.LayerVM.LastLayerChecked = null;
          LayerTreeViewItemInfoTextBlock.Text = "";
          LayerTreeViewZoomToLayerButton.Visibility = Visibility.Hidden;

          RefreshLayerTreeView();
          SetInitialLayerTransparency();
          // Re-captured after the rebuild so the layer filter works on the new tree.
          _allLayerItems = this.LayerTreeView.ItemsSource as List<LayerItem>;
          await CheckEnableGeocodingButton();
          await _mainViewModel.UpdateMapInfo();

          // Graphics are restored from the settings only after the layers are in place, then drawn
          // through UpdateGraphics.
          await _mainViewModel.RestoreGraphicObjects();
          await this._pThematicMapViewModel.UpdateGraphics(null);

          _mainViewModel.GraphicModelVM.IsChangeForViewerAvailable = true;
          // The snapshot is taken last, so the map just built counts as unedited.
          SetPreEditBasemapsAndLayers();
        }
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "cannot set initial view {0}", "UpdateMapFromUserConfig");
      }
      finally
      {
        BusyDialog.Instance.Close();
      }

      await CheckMapElements();
      UserConfigPropertyGrid.Update();
      _logger.Debug("UpdateMapFromUserConfig end");
    }

    private async System.Threading.Tasks.Task LoadUserConfigAndUpdateMap(string filename)
    {
      // Without a file name an open dialog asks for one; if the user cancels, filename stays
      // empty, File.Exists is false, and nothing is loaded.
      if (String.IsNullOrEmpty(filename))
      {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.Title = "Einstellungen importieren";
        dlg.DefaultExt = ".xml";
        dlg.Filter = "Einstellungen (*.xml)|*.xml";
        dlg.InitialDirectory = AppLocations.Instance.FileChooserPath;
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;
        if (dlg.ShowDialog() == true)
        {
          filename = dlg.FileName;
          AppLocations.Instance.RenewFileChooserPath(filename);
        }
      }

      if (File.Exists(filename))
      {
        try
        {
          DeSerializer dserializer = new DeSerializer();
          // The file replaces the in-memory user settings; it is not written to the settings store
          // here. The map is rebuilt from it, and the status bar then points to this file.
          UserConfig userConfig = dserializer.DeSerializeObject<UserConfig>(filename);
          Settings.Default.UserConfig.SetUserConfig(userConfig);
          _logger.Debug("user config imported: {0}", filename);
          await UpdateMapFromUserConfig();
          AppLocations.Instance.RenewFileChooserPath(filename);
          UpdateStatusBarCurrentMapFile();
        }
        catch (Exception ex)
        {
          ErrorMessage.Instance.Show("Die Einstellungen konnten nicht geladen werden", "ImportUserConfig", ex, filename);
        }
      }
    }

    /// <summary>
    /// Turns a map file name with a timestamp into a readable label. The name must be 30 characters
    /// with '_' at index 11, followed by 14 digits in yyyyMMddHHmmss and 4 more characters such as
    /// ".xml"; anything else is returned unchanged.
    /// </summary>
    public string LongDateFromMapFile(string mapFilename)
    {
      if (String.IsNullOrEmpty(mapFilename) || mapFilename.Length != 30 || mapFilename[11] != '_')
      {
        return mapFilename;
      }
      string datestring = mapFilename.Substring(12, 14);
      // ParseExact throws if the 14 characters are not a valid timestamp; nothing here catches
      // that, so the exception reaches the gallery being built.
      DateTime dt = DateTime.ParseExact(datestring, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);      
      return dt.ToString("dd.MM.yyyy HH:mm:ss") + " (" + mapFilename + ")";
    }

    public List<MapFileGalleryListItem> CreateLoadMapGallery()
    {
      List<MapFileGalleryListItem> loadMapFileGalleryList = new List<MapFileGalleryListItem>();

      // The two fixed entries come first, and their Tag prefixes "Persönlich" and "Durchsuchen"
      // are what LoadMapGallery_SelectionChanged dispatches on.
      loadMapFileGalleryList.Add(new MapFileGalleryListItem() { Tag = "Persönlich (Windows-Benutzer)", MapFile = Environment.UserName, MapFileFullPath = null });
      loadMapFileGalleryList.Add(new MapFileGalleryListItem() { Tag = "Durchsuchen (Datei-Explorer)", MapFile = "Explorer öffnen", MapFileFullPath = null });

      /* Standardpfad */
      string mapCommonFilePath = Settings.Default.UserConfig.MapCommonFileLocation;
      if (String.IsNullOrEmpty(mapCommonFilePath))
      {
        mapCommonFilePath = AppLocations.Instance.DefaultMapCommonPath;
      }
      string[] mapCommonFiles = null;
      if (!String.IsNullOrEmpty(mapCommonFilePath))
      {
        // GetFiles throws if the configured or default directory does not exist.
        mapCommonFiles = Directory.GetFiles(mapCommonFilePath, "*.xml");
      }
      // One entry per XML file in the common folder, or a single placeholder with a null MapFile,
      // which the selection handler ignores.
      if (mapCommonFiles != null && mapCommonFiles.Length > 0)
      {
        foreach (string item in mapCommonFiles)
        {
          loadMapFileGalleryList.Add(new MapFileGalleryListItem() { Tag = "Standardpfad (" + mapCommonFilePath + ")", MapFile = Path.GetFileName(item), MapFileFullPath = item });
        }
      }
      else
      {
        loadMapFileGalleryList.Add(new MapFileGalleryListItem() { Tag = "Standardpfad  (" + mapCommonFilePath + ")", MapFile = null, MapFileFullPath = null });
      }

      /* Lagekarte_automatisch_Speicherung */
      string mapProgressionFilePath = Settings.Default.UserConfig.MapProgressionFileLocation;
      if (String.IsNullOrEmpty(mapProgressionFilePath))
      {
        mapProgressionFilePath = AppLocations.Instance.DefaultMapProgessionPath;
      }
      string[] mapProgressionFiles = null;
      if (!String.IsNullOrEmpty(mapProgressionFilePath))
      {
        // Progression files get readable timestamp labels through LongDateFromMapFile, while
        // MapFileFullPath keeps the real path used for loading.
        mapProgressionFiles = Directory.GetFiles(mapProgressionFilePath, "*.xml");
      }
      if (mapProgressionFiles != null && mapProgressionFiles.Length > 0)
      {
        foreach (string item in mapProgressionFiles)
        {
          loadMapFileGalleryList.Add(new MapFileGalleryListItem() { Tag = "Lageverlauf (" + mapProgressionFilePath + ")", MapFile = LongDateFromMapFile(Path.GetFileName(item)), MapFileFullPath = item });
        }
      }
      else
      {
        loadMapFileGalleryList.Add(new MapFileGalleryListItem() { Tag = "Lageverlauf (" + mapProgressionFilePath + ")", MapFile = null, MapFileFullPath = null });
      }

      return loadMapFileGalleryList;
    }

    public List<MapFileGalleryListItem> CreateSaveMapGallery()
    {
      // The save gallery offers personal, browse and standard-path entries;
      // SaveMapGallery_SelectionChanged dispatches on these Tag prefixes.
      List<MapFileGalleryListItem> saveMapFileGalleryList = new List<MapFileGalleryListItem>() {
        new MapFileGalleryListItem() { Tag = "Persönlich (Windows-Benutzer)", MapFile = Environment.UserName, MapFileFullPath = null },
        new MapFileGalleryListItem() { Tag = "Durchsuchen (Datei-Explorer)", MapFile = "Explorer öffnen", MapFileFullPath = null }
      };

      /* Standardpfad */
      string mapCommonFilePath = Settings.Default.UserConfig.MapCommonFileLocation;
      if (String.IsNullOrEmpty(mapCommonFilePath))
      {
        mapCommonFilePath = AppLocations.Instance.DefaultMapCommonPath;
      }
      // The Tag has two spaces before the bracket; it still starts with "Standardpfad", which is
      // all the save handler checks.
      saveMapFileGalleryList.Add(new MapFileGalleryListItem() { Tag = "Standardpfad  (" + mapCommonFilePath + ")", MapFile = "Explorer öffnen mit Standardpfad", MapFileFullPath = null });

      return saveMapFileGalleryList;
    }

    private void LoadMapGalleryDropDown_DropDownOpened(object sender, EventArgs e)
    {
      // Both galleries are rebuilt each time they open, so files added or removed since the last
      // open appear.
      this.LoadMapGallery.ItemsSource = null;
      List<MapFileGalleryListItem> list = CreateLoadMapGallery();
      this.LoadMapGallery.ItemsSource = list;
    }

    private void SaveMapGalleryDropDown_DropDownOpened(object sender, EventArgs e)
    {
      this.SaveMapGallery.ItemsSource = null;
      List<MapFileGalleryListItem>list = CreateSaveMapGallery();
      this.SaveMapGallery.ItemsSource = list;
    }

    /// <summary>
    /// The personal settings become the save target: the status bar shows domain and user name, and
    /// IsCurrentMapFilePersonal makes SaveMapCurrentGallery_Click save to the settings store.
    /// </summary>
    private void UpdateStatusBarCurrentMapFilePersonal()
    {
      StatusBarCurrentMapFilePath.Text = "Windows-Benutzerverzeichnis";
      StatusBarCurrentMapFileName.Text = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
      SaveMapCurrentGallery.ToolTip = "Karte speichern unter\n  " + StatusBarCurrentMapFilePath.Text + "\n  " + StatusBarCurrentMapFileName.Text;
      _mainViewModel.CurrentMapFQFile = AppLocations.Instance.UserRoamingAndLocalFilePath;
      _mainViewModel.IsCurrentMapFilePersonal = true;
    }

    private void UpdateStatusBarCurrentMapFile()
    {
      // A loaded or saved file becomes the save target; the status bar and the save tooltip show
      // its folder and name.
      StatusBarCurrentMapFilePath.Text = AppLocations.Instance.FileChooserPath;
      StatusBarCurrentMapFileName.Text = AppLocations.Instance.FileChooserFile;
      SaveMapCurrentGallery.ToolTip = "Karte speichern unter\n  " + StatusBarCurrentMapFilePath.Text + "\n  " + StatusBarCurrentMapFileName.Text;
      _mainViewModel.CurrentMapFQFile = AppLocations.Instance.FileChooserFQFile;
      _mainViewModel.IsCurrentMapFilePersonal = false;
    }

    private void StatusBarCurrentMapClipboardButton_Click(object sender, RoutedEventArgs e)
    {
      // Copies the current map file path; after a plain basemap choice this can be the "-"
      // placeholder set by CollapseMapViewStartupImage.
      if (this.StatusBarCurrentMapClipboardButton.ToolTip != null)
      {
        Clipboard.SetText(_mainViewModel.CurrentMapFQFile);
      }
    }

    private async void MapProgressionLoadOriginalMap_Click(object sender, RoutedEventArgs e)
    {
      // Loads the map settings stored next to the current progression image. Example: "shot.png"
      // becomes "shot.xml".
      string mapImagePathFileName = AppLocations.Instance.CurrentMapProgressionImagePath;
      if (string.IsNullOrEmpty(mapImagePathFileName))
      {
        return;
      }

      _logger.Debug("MapProgressionLoadOriginalMap_Click");
      // Confirmation is asked only when a map is already shown, i.e. when the startup image is
      // collapsed; with no map there is nothing to lose.
      if (_mainViewModel.MapViewStartupImageVisibility == System.Windows.Visibility.Collapsed)
      {
        MessageBoxResult res = InfoMessage.Instance.Caution("Ihre jetzige Kartendarstellung wird vor dem Laden nicht gespeichert. Fortfahren?", "Karte zur Bilddatei laden");
        if (!res.Equals(MessageBoxResult.Yes))
        {
          return;
        }
      }

      // The ribbon switches to the map tab before loading starts.
      this.MainWindowRibbon.SelectedTabItem = this.MapRibbon;

      mapImagePathFileName = System.IO.Path.ChangeExtension(mapImagePathFileName, ".xml");
      await LoadUserConfigAndUpdateMap(mapImagePathFileName);
    }

    private async void LoadMapGallery_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Fluent.Gallery loadMapGallery = sender as Fluent.Gallery;
      if (loadMapGallery == null)
      {
        return;
      }
      MapFileGalleryListItem selectedLoadMapItem = loadMapGallery.SelectedItem as MapFileGalleryListItem;
      if (selectedLoadMapItem == null)
      {
        return;
      }
      // Placeholder entries with an empty Tag or MapFile are ignored.
      if (String.IsNullOrEmpty(selectedLoadMapItem.Tag))
      {
        return;
      }
      if (String.IsNullOrEmpty(selectedLoadMapItem.MapFile))
      {
        return;
      }
      if (selectedLoadMapItem.Tag.StartsWith("Persönlich"))
      {
        if (_mainViewModel.MapViewStartupImageVisibility == System.Windows.Visibility.Collapsed)
        {
          MessageBoxResult res = InfoMessage.Instance.Caution("Ihre jetzige Kartendarstellung wird vor dem Laden nicht gespeichert. Fortfahren?", "Kartendatei laden");
          if (!res.Equals(MessageBoxResult.Yes))
          {
            return;
          }
        }
        // Reload discards unsaved in-memory settings changes and rereads the stored personal
        // settings before the map is rebuilt.
        Settings.Default.Reload();
        await UpdateMapFromUserConfig();
        UpdateStatusBarCurrentMapFilePersonal();
      }
      else if (selectedLoadMapItem.Tag.StartsWith("Durchsuchen"))
      {
        if (_mainViewModel.MapViewStartupImageVisibility == System.Windows.Visibility.Collapsed)
        {
          MessageBoxResult res = InfoMessage.Instance.Caution("Ihre jetzige Kartendarstellung wird vor dem Laden nicht gespeichert. Fortfahren?", "Kartendatei laden");
          if (!res.Equals(MessageBoxResult.Yes))
          {
            return;
          }
        }
        // A null file name makes LoadUserConfigAndUpdateMap show the open dialog.
        await LoadUserConfigAndUpdateMap(null);
      }
      else if (!String.IsNullOrEmpty(selectedLoadMapItem.MapFileFullPath))
      {
        if (_mainViewModel.MapViewStartupImageVisibility == System.Windows.Visibility.Collapsed)
        {
          MessageBoxResult res = InfoMessage.Instance.Caution("Ihre jetzige Kartendarstellung wird vor dem Laden nicht gespeichert. Fortfahren?", "Kartendatei laden");
          if (!res.Equals(MessageBoxResult.Yes))
          {
            return;
          }
        }
        // Entries from the common and progression folders load their file directly, after the same
        // confirmation.
        await LoadUserConfigAndUpdateMap(selectedLoadMapItem.MapFileFullPath);
      }
    }

    /// <summary>
    /// Reacts to settings edited since the last snapshot. A basemap change reinitialises the
    /// basemaps. Once the map is ready, a layer change rebuilds the layer tree. Both snapshots are
    /// then renewed, and the map signs, geocoding button and overview map are always refreshed.
    /// </summary>
    private async System.Threading.Tasks.Task CheckForModifiedBasemapsOrLayers()
    {
      if (!this._preEditBasemaps.Equals(Settings.Default.UserConfig.Basemaps))
      {
        await _mainViewModel.BasemapVM.InitializeAsync();
        this._preEditBasemaps = (UserConfigBasemaps)Settings.Default.UserConfig.Basemaps.Clone();
        SetAllBasemapItems();
      }
      if (_mainViewModel.MapIsReady)
      {
        if (!this._preEditLayers.Equals(Settings.Default.UserConfig.Layers))
        {
          UserConfigLayers newLayers = new UserConfigLayers();
          // Collects the entries of the previous snapshot that the current settings no longer
          // contain and passes them to InitializeAsync together with the rebuild.
          foreach (JalreRia.Data.Layer item in _preEditLayers)
          {
            if (!Settings.Default.UserConfig.Layers.ContainsLayer(item))
            {
              newLayers.Add(item);
            }
          }
          await _mainViewModel.LayerVM.InitializeAsync(true, newLayers);
          this._allLayerItems = this.LayerTreeView.ItemsSource as List<LayerItem>;
          this._preEditLayers = (UserConfigLayers)Settings.Default.UserConfig.Layers.Clone();
        }
      }
      await CheckMapElements();
      await CheckEnableGeocodingButton();
      CheckShowOverviewMap();
    }

    private void UpdateUserConfigFromCurrentView()
    {
      // Writes the current view state into the in-memory settings, the same way
      // EditUserConfigGetCurrentViewButton_Click does but without refreshing the property grid;
      // callers persist it afterwards.
      UserConfig userConfig = _mainViewModel.CreateUserConfigFromCurrentView();
      if (userConfig == null)
      {
        return;
      }
      Settings.Default.UserConfig.InitialExtentXmin = userConfig.InitialExtentXmin;
      Settings.Default.UserConfig.InitialExtentYmin = userConfig.InitialExtentYmin;
      Settings.Default.UserConfig.InitialExtentXmax = userConfig.InitialExtentXmax;
      Settings.Default.UserConfig.InitialExtentYmax = userConfig.InitialExtentYmax;
      Settings.Default.UserConfig.SpatialReferenceWkId = userConfig.SpatialReferenceWkId;
      Settings.Default.UserConfig.InitialBasemapName = userConfig.InitialBasemapName;
      Settings.Default.UserConfig.Transparency = userConfig.Transparency;
      Settings.Default.UserConfig.InitialLayerNames = userConfig.InitialLayerNames;
      Settings.Default.UserConfig.GraphicObjectsAsXml = userConfig.GraphicObjectsAsXml;

      IEnumerable collection = this.LayerTreeView.ItemsSource;
      this.LayerTreeView.ItemsSource = null;
      this.LayerTreeView.ItemsSource = collection;
    }

    private async void SaveMapCurrentGallery_Click(object sender, RoutedEventArgs e)
    {
      // The save target follows the last load or save: the personal settings store, or the current
      // settings file.
      if (_mainViewModel.IsCurrentMapFilePersonal)
      {
        await SaveCurrentMapPersonal();
      }
      else
      {
        await SaveCurrentMap(null);
      }
      // The backstage menu is closed once the save has finished.
      this.FluentRibbonMenuBackstage.IsOpen = false;
    }

    private async System.Threading.Tasks.Task SaveCurrentMapPersonal()
    {
      _logger.Debug("save personal");
      BusyDialog.Instance.Open("Änderungen werden übernommen");
      // The short delay returns control to the dispatcher, so the busy dialog can be drawn before
      // the synchronous copy and save block the UI thread.
      await System.Threading.Tasks.Task.Delay(100);
      UpdateUserConfigFromCurrentView();
      // Writes the in-memory settings, including the view state just copied, to the settings
      // store.
      Settings.Default.Save();
      UpdateStatusBarCurrentMapFilePersonal();
      BusyDialog.Instance.Close();
    }

    private async System.Threading.Tasks.Task SaveCurrentMap(string filename)
    {
      if (String.IsNullOrEmpty(filename))
      {
        // Without a file name the current file from AppLocations is overwritten.
        filename = AppLocations.Instance.FileChooserFQFile;
      }
      try
      {
        BusyDialog.Instance.Open("Änderungen werden übernommen");
        await System.Threading.Tasks.Task.Delay(100);
        UpdateUserConfigFromCurrentView();
        AppLocations.Instance.RenewFileChooserPath(filename);
        DeSerializer serializer = new DeSerializer();
        // The whole in-memory user configuration is serialised, not just the view; failures are
        // shown to the user, and the busy dialog closes in finally.
        serializer.SerializeObject<UserConfig>(Settings.Default.UserConfig, filename);
        AppLocations.Instance.RenewFileChooserPath(filename);
        UpdateStatusBarCurrentMapFile();
        _logger.Debug("user config saved: " + filename);
      }
      catch (Exception ex)
      {
        ErrorMessage.Instance.Show("Einstellungen konnten nicht gespeichert werden", "EditUserConfigExportButton_Click", ex, filename);
      }
      finally
      {
        BusyDialog.Instance.Close();
      }
    }

    private async void SaveMapGallery_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Fluent.Gallery saveMapGallery = sender as Fluent.Gallery;
      if (saveMapGallery == null)
      {
        return;
      }
      MapFileGalleryListItem selectedSaveMapGalleryItem = saveMapGallery.SelectedItem as MapFileGalleryListItem;
      if (selectedSaveMapGalleryItem == null)
      {
        return;
      }
      if (String.IsNullOrEmpty(selectedSaveMapGalleryItem.Tag))
      {
        return;
      }
      if (String.IsNullOrEmpty(selectedSaveMapGalleryItem.MapFile))
      {
        return;
      }
      // The file chooser folder falls back to the common map folder when it is unset or the
      // standard entry was chosen; the configured location wins over the default.
      if (String.IsNullOrEmpty(AppLocations.Instance.FileChooserPath) ||
          selectedSaveMapGalleryItem.Tag.StartsWith("Standardpfad"))
      {
        AppLocations.Instance.FileChooserPath = String.IsNullOrEmpty(Settings.Default.UserConfig.MapCommonFileLocation) ? AppLocations.Instance.DefaultMapCommonPath : Settings.Default.UserConfig.MapCommonFileLocation;
      }
      // The personal entry saves to the settings store; the browse and standard entries open a
      // save dialog in FileChooserPath, and cancelling it saves nothing.
      if (selectedSaveMapGalleryItem.Tag.StartsWith("Persönlich"))
      {
        await SaveCurrentMapPersonal();
      }
      else if (selectedSaveMapGalleryItem.Tag.StartsWith("Durchsuchen") ||
               selectedSaveMapGalleryItem.Tag.StartsWith("Standardpfad"))
      {
        _logger.Debug("save explorer");
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.Title = "Einstellungen speichern";
        dlg.DefaultExt = ".xml";
        dlg.Filter = "Einstellungen (*.xml)|*.xml";
        dlg.InitialDirectory = AppLocations.Instance.FileChooserPath;
        dlg.CheckPathExists = true;
        if (dlg.ShowDialog() == true)
        {
          await SaveCurrentMap(dlg.FileName);
        }
      }
    }
    #region Acquire information from Internet services and display as separate window
    private void WeatherButton_Click(object sender, RoutedEventArgs e)
    {
      // The weather window is opened by the main view model.
      this._mainViewModel.ShowWeatherWindow();
    }
    #endregion
  }
}
