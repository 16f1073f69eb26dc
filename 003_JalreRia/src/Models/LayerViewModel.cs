/*
 * Builds the layer catalogue that the map's layer tree and selection list show, and switches
 * individual layers on and off on the map owned by PThematicMapViewModel. InitializeAsync loads a
 * map package once, either a local .mpk served through a LocalMapService or an online dynamic map
 * service URL, turning each of its sublayers into a hidden FeatureLayer and a LayerItem. It then
 * appends the user-configured layers and drops those listed as removed. DeActivateLayer later
 * finds or creates the map layer for an item and sets its visibility. The item lists, the
 * activated list and the visible sublayer IDs live on this instance and are shared by all these
 * calls.
 */
using EO.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using NLog;
using System.IO;
using TCAMShared.Data;
using Esri.ArcGISRuntime.Layers;
using System.Windows;
using JalreRia.Data;
using JalreRia.Helpers;
using Esri.ArcGISRuntime.Symbology;
using JalreRia.ViewModels;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.LocalServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Tasks.Query;
using Layer = Esri.ArcGISRuntime.Layers.Layer;

namespace JalreRia.Models
{
    internal class LayerViewModel
    {
        #region Fields

        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set under _syncRoot by the first InitializeAsync call; later calls return early unless
        /// they ask for a rebuild.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// IDs of dynamic map service sublayers currently shown; the whole collection is assigned
        /// to the service layer's VisibleLayers on each toggle.
        /// </summary>
        private ObservableCollection<int> _visibleLayers = new ObservableCollection<int>();
        private PThematicMapViewModel _pThematicMapViewModel;
        /// <summary>
        /// Top level of the package tree: one item per group plus one per ungrouped layer, copied
        /// into _layerTreeGroupsAndLayers.
        /// </summary>
        private List<LayerItem> _mapPackageRootLevelGroupsAndSingleLayers = new List<LayerItem>();
        /// <summary>
        /// Every package item, groups and their children alike; while it is non-empty the package
        /// is not loaded again, even on a rebuild.
        /// </summary>
        private List<LayerItem> _mapPackageFlatLayerList = new List<LayerItem>();
        /// <summary>
        /// ItemsSource of the tree view: package roots followed by user layers.
        /// </summary>
        private List<LayerItem> _layerTreeGroupsAndLayers = new List<LayerItem>();
        private ObservableCollection<LayerItem> _flatLayerList = new ObservableCollection<LayerItem>();
        /// <summary>
        /// Items switched on, in activation order; scanned to recompute _hasOnlineLayers.
        /// </summary>
        private List<LayerItem> _activatedLayers = new List<LayerItem>();
        private EO.Wpf.TreeView _layerTreeView;
        private bool _hasOnlineLayers;
        private LayerItem _lastLayerChecked;

        /// <summary>
        /// Read only when a layer is created: 10 gives opacity 0.9. Changing it leaves layers
        /// already on the map as they are.
        /// </summary>
        private int _currentTransparencyPercent = 10;

        private object _syncRoot = new object();

        #endregion Fields
        #region Initializer

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pThematicMapViewModel"></param>
        /// <param name="layerTreeView"></param>
        internal LayerViewModel(PThematicMapViewModel pThematicMapViewModel, EO.Wpf.TreeView layerTreeView)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
            _layerTreeView = layerTreeView;
            _hasOnlineLayers = false;
        }
        #endregion Initializer
        #region Properties

        internal ObservableCollection<LayerItem> FlatLayerList
        {
            get { return _flatLayerList; }
        }


        internal List<LayerItem> ActivatedLayers
        {
            get { return _activatedLayers; }
        }
        internal bool HasOnlineLayers
        {
            get { return _hasOnlineLayers; }
        }

        internal LayerItem LastLayerChecked
        {
            get { return _lastLayerChecked; }
            set { _lastLayerChecked = value; }
        }

        public int CurrentTransparencyPercent
        { 
            get { return _currentTransparencyPercent; } 
            set { _currentTransparencyPercent = value; }
        }
        #endregion Properties
        #region Methods
        /// <summary>
        /// The package lists are filled only while empty, so a rebuild keeps them and reprocesses
        /// only user and removed layers. Neither tree list is cleared first.
        /// </summary>
        public async Task InitializeAsync(bool rebuildIfAlreadyInitialized, UserConfigLayers removedLayers = null)
        {
            if (_layerTreeView == null)
                return;

            string layerPath = null;
            // The check and the set happen together under the lock, so only one non-rebuild call
            // gets past; the loading below runs outside the lock.
            lock (_syncRoot)
            {
                if (_initialized && rebuildIfAlreadyInitialized == false)
                    return; // nicht erneut initialisieren

                _initialized = true;
            }



            // Layerliste der Mappaket-Layer
            if (_mapPackageFlatLayerList.Count == 0)
            {
                layerPath = Properties.Settings.Default.UserConfig.MapPackagePath;
                if (string.IsNullOrEmpty(layerPath) == false
                    && (layerPath.ToLower().EndsWith(".mpk") || layerPath.ToLower().StartsWith("http")))
                {
                    await AddArcGISMapPackageAsFeatureLayersAsync(layerPath);
                    foreach (var item in _mapPackageRootLevelGroupsAndSingleLayers)
                        _layerTreeGroupsAndLayers.Add(item); // Baumstruktur des Mappaketes aufsetzen
                    foreach (var item in _mapPackageFlatLayerList)
                        _flatLayerList.Add(item); // flache Liste zur Auswahl von Layern aufsetzen
                }
            }

            // Layerliste der Benutzer-Layer
            int id = 1000;
            foreach (var layer in Properties.Settings.Default.UserConfig.Layers)
            {
                if (layer.Name != null && layer.URI != null)
                {
                    LayerItem newItem = new LayerItem(id++, layer.Name, layer.URI, layer.BaseColor, null, false);

                    // bereits vorhandene Layer (in späteren baseconfig entfernen)
                    if (_flatLayerList.Contains(newItem))
                    {
                        RemoveLayer(newItem);

                        _flatLayerList.Remove(newItem);
                        _layerTreeGroupsAndLayers.Remove(newItem);
                    }

                    _flatLayerList.Add(newItem);
                    _layerTreeGroupsAndLayers.Add(newItem);
                }
            }

            // entfernte Layer (in späteren base-Config)
            if (removedLayers != null)
            {
                foreach (var layer in removedLayers)
                {
                    LayerItem newItem = new LayerItem(id++, layer.Name, layer.URI, layer.BaseColor, null, false);

                    if (_flatLayerList.Contains(newItem))
                    {
                        RemoveLayer(newItem);

                        _flatLayerList.Remove(newItem);
                        _layerTreeGroupsAndLayers.Remove(newItem);
                    }
                }
            }

            // treeview instanzieren
            _layerTreeView.ItemsSource = null;
            _layerTreeView.ItemsSource = _layerTreeGroupsAndLayers;
        }


        /// <summary>
        /// Activates (true) or deactivates (false) one item and returns whether it ends up
        /// activated. IsActivated is reset first, so a layer that cannot be found or created
        /// reports false. Feature layers and shapefiles are added to the map on first use. Any
        /// other type is treated as a sublayer of the dynamic map service and toggled by its ID.
        /// </summary>
        internal async Task<bool> DeActivateLayer(LayerItem item, bool activate)
        {
            if (item == null)
                return false;
            
            item.IsActivated = false;

            if (activate)
                _activatedLayers.Add(item); // additiv
            else
                _activatedLayers.Remove(item);

            // Check OnlineLayers
            bool hasOnlineLayers = false;
            // The flag is true as soon as any activated item is online, and false when none is.
            foreach (var activatedLayer in _activatedLayers)
                if (activatedLayer.IsOnline)
                {
                    hasOnlineLayers = true;
                    break;
                }
            _hasOnlineLayers = hasOnlineLayers;

            // Layer hinzufügen, falls nicht bereits vorhanden
            if (item.LayerType == LayerTypeEnum.FeatureLayer
                || item.LayerType == LayerTypeEnum.FeatureLayerOnline)
            {
                // Reuses a map layer whose ID equals the item name; otherwise creates one and
                // waits until it has loaded.
                Layer layer = FindLayer(item);
                if (layer == null)
                    layer = await AddArcGISFeatureLayer(item, awaitLayerLoaded: true);

                if (layer != null)
                {
                    // New layers are added hidden, so visibility is what actually shows or hides
                    // them.
                    layer.IsVisible = activate; // activieren/desaktivieren
                    item.IsActivated = activate;

                    await _pThematicMapViewModel.WaitForLayersLoadedAsync();
                }
                else
                    _logger.Warn("cannot activate layer: " + item.Name);
            }
            else if (item.LayerType == LayerTypeEnum.ShapeFile)
            {
                Layer layer = FindLayer(item);
                if (layer == null)
                    layer = await AddArcGISShapefileAsync(item);

                if (layer != null)
                {
                    layer.IsVisible = activate; // activieren/desaktivieren
                    item.IsActivated = activate;

                    await _pThematicMapViewModel.WaitForLayersLoadedAsync();
                }
                else
                    _logger.Warn("cannot activate layer: " + item.Name);
            }
            else
            {
                // If there is no dynamic service layer, nothing changes and IsActivated stays
                // false.
                ArcGISDynamicMapServiceLayer layer = _pThematicMapViewModel.GetArcGISDynamicMapServiceLayer();
                if (layer != null)
                {
                    if (item != null)
                    {
                        item.IsActivated = activate;
                        if (activate)
                            _visibleLayers.Add(item.ID); // additiv
                        else
                            _visibleLayers.Remove(item.ID);
                    }

                    // Activate / DeActivate Layers from dynamicMapService
                    layer.VisibleLayers = _visibleLayers;
                }
            }

            // A layer that failed to activate leaves the activated list again.
            if (activate && !item.IsActivated)
                _activatedLayers.Remove(item);

            return item.IsActivated;
        }

        /// <summary>
        /// Linear search of the map's layers by ID against the item's name. The first match wins,
        /// so the code relies on layer names being unique.
        /// </summary>
        private Layer FindLayer(LayerItem item)
        {
            if (item == null)
                return null;

            Layer foundLayer = null;
            foreach (Layer layer in _pThematicMapViewModel.GetLayerCollection())
            {
                if (layer.ID == item.Name)
                {
                    foundLayer = layer;
                    break;
                }
            }
            return foundLayer;
        }

        private void RemoveLayer(LayerItem item)
        {
            if (item == null)
                return;

            RemoveLayer(item.Name);
        }

        /// <summary>
        /// Removes at most one layer: the first whose ID equals the name. Null or empty names are
        /// ignored.
        /// </summary>
        private void RemoveLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return;

            foreach (Layer layer in _pThematicMapViewModel.GetLayerCollection())
            {
                if (layer.ID == layerName)
                {
                    _pThematicMapViewModel.RemoveLayer(layer.ID);
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing when the item has no layer on the map yet.
        /// </summary>
        public async Task ZoomToLayerAsync(LayerItem item)
        {
            Layer layer = FindLayer(item);
            if (layer != null)
                await _pThematicMapViewModel.SetMapViewAsync(layer.FullExtent);
        }

        /// <summary>
        /// Opens the shapefile at item.Uri as a hidden FeatureLayer and picks a single-symbol
        /// renderer from its geometry type. The layer is placed on top of the map. On any failure
        /// an error message is shown and null is returned. The map-wide load wait runs in both
        /// cases, and the layer is stored on the item only on success.
        /// </summary>
        private async Task<FeatureLayer> AddArcGISShapefileAsync(LayerItem item)
        {
            if (item == null )
                return null;

            if (item.Uri == null)
                return null;

            FeatureLayer featureLayer = null;

            // Percent to opacity: 10 gives 0.9, 0 gives fully opaque, 100 gives invisible.
            double opacity = 1.0 - _currentTransparencyPercent / 100.0;

            try
            {
                var shapefileTable = await ShapefileTable.OpenAsync(item.Uri);

                featureLayer = new FeatureLayer(shapefileTable)
                {
                    ID = item.Name,
                    DisplayName = item.Name,
                    IsVisible = false,
                    Opacity = opacity
                };

                switch (featureLayer.FeatureTable.GeometryType)
                {
                    case Esri.ArcGISRuntime.Geometry.GeometryType.Envelope:
                    case Esri.ArcGISRuntime.Geometry.GeometryType.Polygon:

                        // Polygons and envelopes: item colour fill with a one-pixel black outline
                        // at alpha 160 of 255.
                        SimpleLineSymbol l1 = new SimpleLineSymbol()
                        {
                            Color = System.Windows.Media.Color.FromArgb(160, 0, 0, 0),
                            Style = SimpleLineStyle.Solid,
                            Width = 1
                        };

                        SimpleFillSymbol simpleFillSymbol = new SimpleFillSymbol()
                        {
                            Color = item.Color,
                            Style = SimpleFillStyle.Solid,
                            Outline = l1
                        };

                        SimpleRenderer renderer1 = new SimpleRenderer();
                        renderer1.Symbol = simpleFillSymbol;
                        featureLayer.Renderer = renderer1;

                        break;

                    case Esri.ArcGISRuntime.Geometry.GeometryType.Polyline:

                        SimpleLineSymbol simpleLineSymbol = new SimpleLineSymbol()
                        {
                            Color = item.Color,
                            Style = SimpleLineStyle.Solid,
                            Width = 1
                        };

                        SimpleRenderer renderer2 = new SimpleRenderer();
                        renderer2.Symbol = simpleLineSymbol;
                        featureLayer.Renderer = renderer2;

                        break;

                    // Points and multipoints are drawn as 12-pixel circles in the item colour;
                    // unknown geometry keeps the default renderer.
                    case Esri.ArcGISRuntime.Geometry.GeometryType.Multipoint:
                    case Esri.ArcGISRuntime.Geometry.GeometryType.Point:

                        SimpleMarkerSymbol simpleMarkerSymbol = new SimpleMarkerSymbol()
                        {
                            Style = SimpleMarkerStyle.Circle,
                            Color = item.Color,
                            Size = 12.0
                        };

                        SimpleRenderer renderer3 = new SimpleRenderer();
                        renderer3.Symbol = simpleMarkerSymbol;
                        featureLayer.Renderer = renderer3;

                        break;

                    case Esri.ArcGISRuntime.Geometry.GeometryType.Unknown:
                    default: // nothing to do: default renderer
                        break;
                }

                _pThematicMapViewModel.AddLayerOnTop(featureLayer);
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show("Ein Featurelayer konnte nicht hinzugefügt werden.", "AddArcGISShapefileAsync", ex);
                featureLayer = null;
            }

            await _pThematicMapViewModel.WaitForLayersLoadedAsync(); // <----- anytime when another/more layers has been loaded on the MapView!!!

            if (featureLayer != null)
            {
                item.BaseFeatureLayer = featureLayer;
            }

            return featureLayer;
        }

        /// <summary>
        /// Creates a hidden feature layer from the item's service URI and puts it on top of the
        /// map. Items without name or URI give null. An invalid URI string makes the Uri
        /// constructor throw, which is not caught here. Passing awaitLayerLoaded false lets a
        /// caller add many layers and then wait once.
        /// </summary>
        private async Task<FeatureLayer> AddArcGISFeatureLayer(LayerItem item, bool awaitLayerLoaded)
        {
            if (item == null || item.Name == null || item.Uri == null)
                return null;

            double opacity = 1.0 - _currentTransparencyPercent / 100.0;

            Uri uri = new Uri(item.Uri);
            FeatureLayer featureLayer = new FeatureLayer(uri)
            {
                ID = item.Name,
                DisplayName = item.Name,
                IsVisible = false,
                Opacity = opacity,
            };

            ((ServiceFeatureTable)featureLayer.FeatureTable).OutFields = OutFields.All; // priority out-field configuration
            _pThematicMapViewModel.AddLayerOnTop(featureLayer);

            if (awaitLayerLoaded)
                await _pThematicMapViewModel.WaitForLayersLoadedAsync(); // <----- anytime when another/more layers has been loaded on the MapView!!!

            if (featureLayer != null)
                item.BaseFeatureLayer = featureLayer;

            return featureLayer;
        }

        /// <summary>
        /// Shows a busy dialog and opens the package as a dynamic map service layer, either
        /// directly from the URL or from a LocalMapService that is started first. It then reads the
        /// service's layer list and creates a hidden feature layer for every non-group layer. Items
        /// are collected for the tree and the flat list. Errors are reported, not rethrown, and the
        /// finally block always waits for loading and closes the dialog.
        /// </summary>
        private async Task AddArcGISMapPackageAsFeatureLayersAsync(string path)
        {
            if (path == null)
                return;

            bool online = path.ToLower().StartsWith("http");

            string packageName;
            string busyMessage;
            string errorMessage;
            if (online)
            {
                packageName = path;
                busyMessage = @"ArcGIS Dynamic Layer Service wird geladen";
                errorMessage = @"Das ArcGIS Dynamic Layer Service konnte nicht geladen werden.";
            }
            else
            {
                // Local packages are labelled by file name: "maps/city.mpk" becomes "city.mpk".
                packageName = System.IO.Path.GetFileName(path);
                busyMessage = @"ArcGIS Runtime LocalServer wird gestartet und folgendes" + '\n'
                              + @"Kartenpaket geladen: " + packageName;
                errorMessage = @"Das Kartenpaket konnte nicht geladen werden.";
            }
            if (packageName == null)
                return;

            BusyDialog.Instance.Open(busyMessage + '\n' + @"Bitte warten ...", false);
            try
            {
                // create a new map service from LocalServer

                ArcGISDynamicMapServiceLayer arcGISDynamicMapServiceLayer;
                if (online)
                {
                    arcGISDynamicMapServiceLayer = new ArcGISDynamicMapServiceLayer()
                    {
                        ID = "arcGISDynamicMapServiceLayer",
                        DisplayName = @"ArcGIS Dynamic MapService",
                        ServiceUri = path
                    };
                }
                else
                {
                    // The local service must be started before its UrlMapService can be used as
                    // the layer's URI.
                    LocalMapService localService = new LocalMapService(path);
                    await localService.StartAsync();

                    arcGISDynamicMapServiceLayer = new ArcGISDynamicMapServiceLayer()
                    {
                        ID = "arcGISDynamicMapServiceLayer",
                        DisplayName = @"Kartenpaket " + packageName,
                        ServiceUri = localService.UrlMapService
                    };
                }


                // get layers from mapSercive / mapPackage

                BusyDialog.Instance.ChangeMessage(busyMessage + '\n' + @"Initialisierung der Layer ...");

                // InitializeAsync fills ServiceInfo, which everything below reads.
                await arcGISDynamicMapServiceLayer.InitializeAsync();
                
                string serviceUri = arcGISDynamicMapServiceLayer.ServiceUri;

                // Sorted by ID, so ungrouped layers later become roots in ascending ID order; a
                // duplicate ID would throw here.
                var allLayers = new SortedDictionary<int, string>();
                foreach (var lsi in arcGISDynamicMapServiceLayer.ServiceInfo.Layers)
                    allLayers.Add(lsi.ID, lsi.Name);


                // build a pseudo sublayerId 100000 are reserved for layers layers without any sublayers-ids / pseudo-sublayer-ids base for layers in groups
                foreach (var lsi in arcGISDynamicMapServiceLayer.ServiceInfo.Layers)
                {
                    // Layers with SubLayerIds are groups: they are taken out of allLayers and
                    // their children are moved under a group item.
                    if ( lsi.SubLayerIds != null) // info: group layers
                    {
                        allLayers.Remove(lsi.ID); // it's a group, so getting rid of them from the allLayers collection

                        // build a rootLevelGroup LayerItem consisting of rootLevelLayer LayerItems

                        List<LayerItem> subLayerList = new List<LayerItem>(); 

                        foreach (var subLayerId in lsi.SubLayerIds) // build the rootLevelLayer LayerItems
                        {
                            // A child ID already taken out of allLayers, for example one listed
                            // under two groups or itself a group, throws KeyNotFoundException, and
                            // the outer catch ends the whole load.
                            string subLayerName = allLayers[subLayerId];

                            // Child URI is the service URI plus "/" plus the ID, e.g.
                            // ".../MapServer" and 3 give ".../MapServer/3".
                            LayerItem subItem = new LayerItem(subLayerId, subLayerName, serviceUri + "/" + subLayerId, Colors.Transparent, packageName, true); // iam group, so give the packageName/URI
                            _mapPackageFlatLayerList.Add(subItem); // add to flat list
                            subLayerList.Add(subItem); // add to group list
                            
                            allLayers.Remove(subLayerId); // remove from the common list, to be able to copy the left ones to the rootLevelSingleLayer LayerItems

                            await AddArcGISFeatureLayer(subItem, awaitLayerLoaded: false); // AwaitLayerLoaded false, wait at the end for all parallel tasks...
                        }

                        // build a rootLevelSingleLayer and so some rootLevelGroup LayerItem

                        var rootLevelGroupLayer = new LayerItem(lsi.ID, lsi.Name, subLayerList.ToArray(), packageName, true); // iam group, so give the packageName/URI
                        // Children are built before their group exists, so their Parent links are
                        // set afterwards.
                        foreach ( var cubLayerItem in subLayerList )
                            cubLayerItem.Parent = rootLevelGroupLayer; // link to the root

                        _mapPackageRootLevelGroupsAndSingleLayers.Add(rootLevelGroupLayer); // new root: a group
                        _mapPackageFlatLayerList.Add(rootLevelGroupLayer); // add to flat list
                    }
                }

                // copy the left ones to the rootLevelSingleLayer LayerItems, can be done directly under of serviceInfo... block
                foreach (var id in allLayers.Keys)
                {
                    string layerName = allLayers[id];

                    var rootLevelSingleLayer = new LayerItem(id, layerName, serviceUri + "/" + id, Colors.Transparent, packageName, true);

                    _mapPackageRootLevelGroupsAndSingleLayers.Add(rootLevelSingleLayer); // new root: a single layer
                    _mapPackageFlatLayerList.Add(rootLevelSingleLayer); // add to flat list

                    await AddArcGISFeatureLayer(rootLevelSingleLayer, awaitLayerLoaded: false); // AwaitLayerLoaded false, wait at the end for all parallel tasks...
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show(errorMessage, "AddArcGISMapPackageAsFeatureLayersAsync", ex);
            }
            finally
            {
                // Runs after success or failure, so the dialog is closed even when loading stopped
                // part-way.
                await _pThematicMapViewModel.WaitForLayersLoadedAsync(); // wait for parallel tasks of AddArcGISFeatureLayer

                BusyDialog.Instance.Close();
            }
        }
                
        /// <summary>
        /// Writes the service's layer IDs and names, URI, spatial reference and extents to the
        /// debug log. ServiceInfo must already be initialised.
        /// </summary>
        private void ArcGISDynamicMapServiceLayerLogDebug(ArcGISDynamicMapServiceLayer arcGISDynamicMapServiceLayer)
        {
            _logger.Debug(@"SERVICE INFO - Layers: " + arcGISDynamicMapServiceLayer.ServiceInfo.Layers.ToString());
            foreach (var layerIDNameItem in arcGISDynamicMapServiceLayer.ServiceInfo.Layers)
                _logger.Debug(@"SERVICE INFO - Layer: " + layerIDNameItem.ID.ToString() + @", " + layerIDNameItem.Name);

            string uri = arcGISDynamicMapServiceLayer.ServiceUri;

            _logger.Debug(@"SERVICE INFO - service uri: " + uri);
            _logger.Debug(@"SERVICE INFO - WKID: " + arcGISDynamicMapServiceLayer.ServiceInfo.SpatialReference.Wkid);
            _logger.Debug(@"SERVICE INFO - WkText: " + arcGISDynamicMapServiceLayer.ServiceInfo.SpatialReference.WkText);
            _logger.Debug(@"SERVICE INFO - InitialExtent: " + arcGISDynamicMapServiceLayer.ServiceInfo.InitialExtent);
            _logger.Debug(@"SERVICE INFO - FullExtent: " + arcGISDynamicMapServiceLayer.ServiceInfo.FullExtent);
        }

        #endregion Methods

    }
}
