/*
 * Loads the configured basemaps into a list box and swaps the thematic map's "BaseMap" layer,
 * along with the overview map's basemap, for a chosen entry. InitializeAsync fills the list from
 * user settings, and SetBasemap or ChangeBasemap then pick an entry. ChangeBasemap routes the
 * entry by its URI to one of three TryAdd methods: tiled map service, image service or local .tpk
 * file. Each TryAdd method finds the new layer's spatial reference and asks the user when it is
 * absent or its WKID differs from the current basemap's. On acceptance it replaces the old layers,
 * and the accepted item becomes the current basemap that later calls compare against.
 */
using EO.Wpf;
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.Properties;
using JalreRia.ViewModels;

namespace JalreRia.Models
{
    internal class BasemapViewModel
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Map holding the active basemap layer, found by the ID "BaseMap"; every accepted basemap
        /// is added at its bottom.
        /// </summary>
        private PThematicMapViewModel _pThematicMapViewModel = null;
        /// <summary>
        /// Overview map that gets its own copy of each accepted basemap; its layers are cleared
        /// first only when an old basemap existed.
        /// </summary>
        private POverviewMapViewModel _pOverviewMapViewModel = null;
        /// <summary>
        /// When null, InitializeAsync and SetBasemap return at once, so no basemap can be chosen
        /// through them.
        /// </summary>
        private ListBox _basemapListBox = null;

        /// <summary>
        /// German user messages: the error text is used only for local .tpk files without a spatial
        /// reference, the query text for online services without one, and the change text when the
        /// WKIDs differ.
        /// </summary>
        private const string _SREF_ERROR_MSG_BODY
            = "Für die ausgewählte Basiskarte konnte ArcGIS Runtime keinen Raumbezug ermitteln. Die Basiskarte kann nicht verwendet werden.";
        private const string _SREF_QUERY_MSG_BODY
            = "Für die ausgewählte Basiskarte konnte ArcGIS Runtime keinen Raumbezug ermitteln. Soll die Basiskarte dennoch verwendet werden?";
        private const string _CHANGE_MSG_BODY
            = "Für die ausgewählte Basiskarte wurde ein anderer Raumbezug festgelegt, als der aktuell verwendete. Die Basiskarte dennoch verwenden? Ggf. werden dann einige Elemente nicht mehr angezeigt.";
        private const string _CHANGE_MSG_TITLE
            = "Basiskarte wechseln";
        private const string _EXECPTION_MSG_BODY
            = "Die Basiskarte konnte nicht geladen werden.";

        /// <summary>
        /// Entries built from the user configuration; this list is also the list box's ItemsSource,
        /// and SetBasemap sets IsActivated on its items.
        /// </summary>
        private List<BasemapItem> _basemaps = new List<BasemapItem>();
        /// <summary>
        /// Last item whose change succeeded, null until then; ChangeBasemap compares name and URI
        /// against it to skip reselecting the active basemap.
        /// </summary>
        private BasemapItem _currentBasemapItem = null;

        public string CurrentBasemapName
        {
            get 
            {
                // No basemap change has succeeded yet.
                if (_currentBasemapItem == null) { return null; }
                return _currentBasemapItem.Name;
            }
        }

        internal BasemapViewModel(PThematicMapViewModel pThematicMapViewModel, POverviewMapViewModel pOverviewMapViewModel, ListBox basemapListBox)
        {
            _pThematicMapViewModel = pThematicMapViewModel;
            _pOverviewMapViewModel = pOverviewMapViewModel;
            _basemapListBox = basemapListBox;
        }

        internal async System.Threading.Tasks.Task InitializeAsync()
        {
            // Without a list box there is nowhere to show entries, so the list stays as it was.
            if (_basemapListBox == null) { return; }
            // The await makes InitializeAsync hand an incomplete task back to its caller before
            // the settings are read.
            await System.Threading.Tasks.Task.Delay(10);

            // A fresh list replaces the old one, so calling this again drops earlier entries and
            // their IsActivated flags.
            _basemaps = new List<BasemapItem>();

            foreach (var item in Settings.Default.UserConfig.Basemaps)
            {
                // Configured entries lacking a name or URI are skipped silently.
                if (item.Name != null && item.URI != null)
                {
                    // The third argument is true for every URLType except 1.
                    BasemapItem bmItem = new BasemapItem(item.Name, item.URI, item.URLType != 1);
                    _basemaps.Add(bmItem);
                    _logger.Debug(String.Format("---ADD basemap: {0}, {1}, {2}", item.Name, item.URI, item.URLType));
                }
            }
            // Clearing ItemsSource first forces the list box to rebind, even if the same list
            // instance is assigned again.
            _basemapListBox.ItemsSource = null;
            _basemapListBox.ItemsSource = _basemaps;
        }

        public bool IsInitialBasemapSet()
        {
            string initialBasemapName = Settings.Default.UserConfig.InitialBasemapName;
            // Null, empty or whitespace-only names count as not set; e.g. "  " trims to length 0
            // and gives false.
            if (initialBasemapName == null) { return false; }

            initialBasemapName = initialBasemapName.Trim();
            return (initialBasemapName.Length > 0) ? true : false;
        }

        internal async System.Threading.Tasks.Task<bool> SetBasemap(string baseMapName)
        {
            if (_basemapListBox == null) { return false; }
            _logger.Debug("SetBasemap: basemap: " + baseMapName);

            // Becomes true once any entry matches by exact, case-sensitive name, even when
            // ChangeBasemap then declines or fails.
            bool itemFound = false;

            // Every entry is deactivated first, so only entries named baseMapName end up active.
            // With duplicate names each match is activated and passed to ChangeBasemap in list
            // order; a later match with the same URI as the now current item returns false at
            // once.
            foreach (BasemapItem item in _basemaps)
            {
                item.IsActivated = false;
                if (item.Name != null && item.Uri != null && item.Name.Equals(baseMapName))
                {
                    itemFound = true;
                    item.IsActivated = true;
                    // IsActivated is already set before the change is tried, and the result of
                    // ChangeBasemap does not affect itemFound.
                    await this.ChangeBasemap(item);
                    _logger.Debug("SetBasemap: basemap found: " + item.Name);
                }
            }

            // Rebinding makes the list box re-read the items and their changed IsActivated flags.
            _basemapListBox.ItemsSource = null;
            _basemapListBox.ItemsSource = _basemaps;

            return itemFound;
        }

        // Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer
        private Esri.ArcGISRuntime.Geometry.Envelope GetExtent(Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer basemap)
        {
            // The extent is taken from the first available source: the layer's FullExtent, then
            // the service info's InitialExtent, then its FullExtent. The result is null when none
            // is set.
            if (basemap == null) { return null; }

            Esri.ArcGISRuntime.Geometry.Envelope extent = null;

            extent = basemap.FullExtent;
            if (extent == null)
            {
                Esri.ArcGISRuntime.ArcGISServices.MapServiceInfo si = basemap.ServiceInfo;
                if (si != null)
                {
                    // The service's initial extent is preferred over its full extent.
                    if (si.InitialExtent != null) { extent = si.InitialExtent; }
                    if (extent == null && si.FullExtent != null) { extent = si.FullExtent; }
                }
            }

            return extent;
        }


        // Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer
        private Esri.ArcGISRuntime.Geometry.Envelope GetExtent(Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer basemap)
        {
            // Same fallback order as the tiled-layer overload, reading ImageServiceInfo instead of
            // MapServiceInfo.
            if (basemap == null) { return null; }

            Esri.ArcGISRuntime.Geometry.Envelope extent = null;

            extent = basemap.FullExtent;
            if (extent == null)
            {
                Esri.ArcGISRuntime.ArcGISServices.ImageServiceInfo si = basemap.ServiceInfo;
                if (si != null)
                {
                    if (si.InitialExtent != null) { extent = si.InitialExtent; }
                    if (extent == null && si.FullExtent != null) { extent = si.FullExtent; }
                }
            }

            return extent;
        }


        // Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer
        private Esri.ArcGISRuntime.Geometry.SpatialReference GetSpatialReference(Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer basemap)
        {
            // Lookup order: the layer's DefaultSpatialReference, the spatial reference of its
            // FullExtent, then those of the service info's InitialExtent and FullExtent. A null
            // result is treated by the TryAdd methods as having no spatial reference.
            if (basemap == null) { return null; }

            Esri.ArcGISRuntime.Geometry.SpatialReference sRef = null;

            sRef = basemap.DefaultSpatialReference;
            if (sRef == null && basemap.FullExtent != null) { sRef = basemap.FullExtent.SpatialReference; }

            if (sRef == null)
            {
                Esri.ArcGISRuntime.ArcGISServices.MapServiceInfo si = basemap.ServiceInfo;
                if (si != null)
                {
                    if (si.InitialExtent != null) { sRef = si.InitialExtent.SpatialReference; }
                    if (sRef == null && si.FullExtent != null) { sRef = si.FullExtent.SpatialReference; }
                }
            }

            return sRef;
        }

        // Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer
        private Esri.ArcGISRuntime.Geometry.SpatialReference GetSpatialReference(Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer basemap)
        {
            // Same four-step fallback as the tiled-layer overload, for image service layers.
            if (basemap == null) { return null; }

            Esri.ArcGISRuntime.Geometry.SpatialReference sRef = null;

            sRef = basemap.DefaultSpatialReference;
            if (sRef == null && basemap.FullExtent != null) { sRef = basemap.FullExtent.SpatialReference; }

            if (sRef == null)
            {
                Esri.ArcGISRuntime.ArcGISServices.ImageServiceInfo si = basemap.ServiceInfo;
                if (si != null)
                {
                    if (si.InitialExtent != null) { sRef = si.InitialExtent.SpatialReference; }
                    if (sRef == null && si.FullExtent != null) { sRef = si.FullExtent.SpatialReference; }
                }
            }

            return sRef;
        }

        /// <summary>
        /// Returns true only when a new basemap was installed; a declined change, an unsupported
        /// URI, an exception or reselecting the current basemap all give false.
        /// </summary>
        internal async System.Threading.Tasks.Task<bool> ChangeBasemap(BasemapItem item)
        {
            // Same name and same URI as the current basemap means nothing needs loading.
            if (_currentBasemapItem != null && item != null
                && _currentBasemapItem.Name == item.Name
                && _currentBasemapItem.Uri == item.Uri)
            { return false; }

            // Items flagged as having an invalid URI are rejected before any layer is touched.
            if (!item.IsUriValid) { return false; }

            bool basemapHasChanged = false;

            // Null when the thematic map has no layer with this ID yet, e.g. before the first
            // basemap.
            Esri.ArcGISRuntime.Layers.Layer currentBasemap = _pThematicMapViewModel.GetLayer("BaseMap");

            // Stays -1 when there is no current basemap or it has no spatial reference. The TryAdd
            // methods compare WKIDs only when this is positive, so the first basemap is never
            // questioned for a WKID mismatch.
            int currentBasemapWKID = -1;


            #region Current basemap's WKID
            if (currentBasemap != null && currentBasemap.DefaultSpatialReference != null)
            {
                currentBasemapWKID = currentBasemap.DefaultSpatialReference.Wkid;
            }
            #endregion


            #region Basemap is a map or image service layer
            if (item.Uri.Trim().ToLower().StartsWith("http"))
            {
                if (item.IsTiled)
                {
                    basemapHasChanged = await this.TryAddArcGISTiledMapServiceLayer(item, currentBasemap, currentBasemapWKID);
                }
                else
                {
                    basemapHasChanged = await this.TryAddArcGISImageServiceLayer(item, currentBasemap, currentBasemapWKID);
                }
            }
            #endregion


            #region Basemap is a tpk file
            else if (item.Uri.Trim().ToLower().EndsWith(".tpk"))
            {
                // A non-http URI is accepted only when it ends in ".tpk" in any case, e.g. a path
                // ending in ".TPK"; any other URI leaves basemapHasChanged false.
                basemapHasChanged = await this.TryAddArcGISLocalTiledLayer(item, currentBasemap, currentBasemapWKID);
            }
            #endregion


            // Only a successful change moves the current item, so after a declined or failed
            // change the previous item stays the reference for the early-exit check.
            if (basemapHasChanged) { _currentBasemapItem = item; }

            return basemapHasChanged;
        }

        /// <summary>
        /// Loads the service as a temporary layer in the thematic map to learn its spatial
        /// reference, then promotes it to the basemap or removes it again, depending on the checks
        /// and the user's answer.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TryAddArcGISTiledMapServiceLayer(BasemapItem item, Esri.ArcGISRuntime.Layers.Layer currentBasemap, int currentBasemapWKID)
        {
            bool basemapHasChanged = false;

            try
            {
                bool changeMap = false;
                Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer newBasemap = new Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer();
                newBasemap.DisplayName = item.Name;
                newBasemap.ServiceUri = item.Uri;
                // The temporary ID keeps the new layer apart from the current "BaseMap" layer,
                // which is still present while the new one loads.
                newBasemap.ID = "tempBaseMap";

                _pThematicMapViewModel.AddLayerAtBottom(newBasemap);
                // Waiting for the load lets GetSpatialReference read the layer's loaded properties
                // and its service info.
                await _pThematicMapViewModel.WaitForLayersLoadedAsync();

                Esri.ArcGISRuntime.Geometry.SpatialReference newBasemapSRef = this.GetSpatialReference(newBasemap);
                // Decision rules: no spatial reference means ask; a positive current WKID that
                // differs means ask; anything else is accepted without a question. E.g. current
                // 4326 and new 3857 asks, while current -1 accepts.
                if (newBasemapSRef == null)
                {
                    // Wenn das neue Basemap kein SpatialReference hat
                    if (InfoMessage.Instance.Question(_SREF_QUERY_MSG_BODY, _CHANGE_MSG_TITLE) == MessageBoxResult.Yes)
                    {
                        changeMap = true;
                    }
                    else
                    {
                        // Wenn das neue Basemap NICHT angezeigt wird, dann:
                        _pThematicMapViewModel.RemoveLayer(newBasemap);
                    }
                }
                else
                {
                    // Wenn das neue Basemap ein SpatialReference hat, der sich von dem verwendeten SpatialReference unterscheidet
                    if (currentBasemapWKID > 0
                        && newBasemapSRef.Wkid != currentBasemapWKID)
                    {
                        if (InfoMessage.Instance.Question(_CHANGE_MSG_BODY, _CHANGE_MSG_TITLE) == MessageBoxResult.Yes)
                        {
                            changeMap = true;
                        }
                        else
                        {
                            // Wenn das neue Basemap NICHT angezeigt wird, dann:
                            _pThematicMapViewModel.RemoveLayer(newBasemap);
                        }
                    }
                    else
                    {
                        // Wenn das neue Basemap ein SpatialReference hat, der sich NICHT von dem verwendeten SpatialReference unterscheidet
                        changeMap = true;
                    }
                }

                if (changeMap)
                {
                    // After renaming, GetLayer("BaseMap") finds this layer in the next
                    // ChangeBasemap call.
                    newBasemap.ID = "BaseMap";

                    // Das alte ThematicMap-BaseMap entfernen und evtl. das alte OverviewMap-BaseMap entfernen und durch das neue ersetzen
                    if (currentBasemap != null)
                    {
                        // The old basemap is removed only after acceptance, so a declined change
                        // leaves the thematic map untouched.
                        _pThematicMapViewModel.RemoveLayer(currentBasemap);
                        _pOverviewMapViewModel.ClearLayers();
                    }

                    // The overview map gets its own layer instance built from the same name and
                    // URI instead of sharing the thematic map's layer.
                    Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer newOverviewBasemap = new Esri.ArcGISRuntime.Layers.ArcGISTiledMapServiceLayer();

                    newOverviewBasemap.DisplayName = item.Name;
                    newOverviewBasemap.ServiceUri = item.Uri;
                    newOverviewBasemap.ID = "OverviewMap";

                    await _pOverviewMapViewModel.WaitForLayersLoadedAsync();
                    _pOverviewMapViewModel.AddLayerAtBottom(newOverviewBasemap);

                    // Stores the loaded layer's extent on the item, following GetExtent's fallback
                    // order; it may be null.
                    item.Extent = this.GetExtent(newBasemap);

                    _logger.Debug("new basemap: " + item.Name + ", " + item.Uri);
                    basemapHasChanged = true;
                }
                else
                {
                    _logger.Debug("new basemap skipped: " + item.Name + ", " + item.Uri);
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether during loading or the dialog, is shown to the user and
                // the method returns false.
                ErrorMessage.Instance.Show(_EXECPTION_MSG_BODY, "ChangeBasemap", ex);
            }

            return basemapHasChanged;
        }


        /// <summary>
        /// Same flow as TryAddArcGISTiledMapServiceLayer, but it builds image service layers for
        /// both the thematic map and the overview map.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TryAddArcGISImageServiceLayer(BasemapItem item, Esri.ArcGISRuntime.Layers.Layer currentBasemap, int currentBasemapWKID)
        {
            bool basemapHasChanged = false;

            try
            {
                bool changeMap = false;
                Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer newBasemap = new Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer();
                newBasemap.DisplayName = item.Name;
                newBasemap.ServiceUri = item.Uri;
                newBasemap.ID = "tempBaseMap";

                _pThematicMapViewModel.AddLayerAtBottom(newBasemap);
                await _pThematicMapViewModel.WaitForLayersLoadedAsync();

                Esri.ArcGISRuntime.Geometry.SpatialReference newBasemapSRef = this.GetSpatialReference(newBasemap);
                if (newBasemapSRef == null)
                {
                    // Wenn das neue Basemap kein SpatialReference hat
                    if (InfoMessage.Instance.Question(_SREF_QUERY_MSG_BODY, _CHANGE_MSG_TITLE) == MessageBoxResult.Yes)
                    {
                        changeMap = true;
                    }
                    else
                    {
                        // Wenn das neue Basemap NICHT angezeigt wird, dann:
                        _pThematicMapViewModel.RemoveLayer(newBasemap);
                    }
                }
                else
                {
                    // Wenn das neue Basemap ein SpatialReference hat, der sich von dem verwendeten SpatialReference unterscheidet
                    if (currentBasemapWKID > 0
                        && newBasemapSRef.Wkid != currentBasemapWKID)
                    {
                        if (InfoMessage.Instance.Question(_CHANGE_MSG_BODY, _CHANGE_MSG_TITLE) == MessageBoxResult.Yes)
                        {
                            changeMap = true;
                        }
                        else
                        {
                            // Wenn das neue Basemap NICHT angezeigt wird, dann:
                            _pThematicMapViewModel.RemoveLayer(newBasemap);
                        }
                    }
                    else
                    {
                        // Wenn das neue Basemap ein SpatialReference hat, der sich NICHT von dem verwendeten SpatialReference unterscheidet
                        changeMap = true;
                    }
                }

                if (changeMap)
                {
                    newBasemap.ID = "BaseMap";

                    // Das alte ThematicMap-BaseMap entfernen und evtl. das alte OverviewMap-BaseMap entfernen und durch das neue ersetzen
                    if (currentBasemap != null)
                    {
                        _pThematicMapViewModel.RemoveLayer(currentBasemap);
                        _pOverviewMapViewModel.ClearLayers();
                    }

                    Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer newOverviewBasemap = new Esri.ArcGISRuntime.Layers.ArcGISImageServiceLayer();

                    newOverviewBasemap.DisplayName = item.Name;
                    newOverviewBasemap.ServiceUri = item.Uri;
                    newOverviewBasemap.ID = "OverviewMap";

                    await _pOverviewMapViewModel.WaitForLayersLoadedAsync();
                    _pOverviewMapViewModel.AddLayerAtBottom(newOverviewBasemap);

                    // The extent comes from the image-service overload of GetExtent.
                    item.Extent = this.GetExtent(newBasemap);

                    _logger.Debug("new basemap: " + item.Name + ", " + item.Uri);
                    basemapHasChanged = true;
                }
                else
                {
                    _logger.Debug("new basemap skipped: " + item.Name + ", " + item.Uri);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show(_EXECPTION_MSG_BODY, "ChangeBasemap", ex);
            }

            return basemapHasChanged;
        }

        /// <summary>
        /// Unlike the online variants, the .tpk layer is initialized on its own before it is added,
        /// so a declined change never touches the thematic map.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TryAddArcGISLocalTiledLayer(BasemapItem item, Esri.ArcGISRuntime.Layers.Layer currentBasemap, int currentBasemapWKID)
        {
            bool basemapHasChanged = false;

            try
            {
                bool changeMap = false;

                // newBasemap mit tpk-Datei
                Esri.ArcGISRuntime.Layers.ArcGISLocalTiledLayer newBasemap = new Esri.ArcGISRuntime.Layers.ArcGISLocalTiledLayer();
                newBasemap.DisplayName = item.Name;
                newBasemap.Path = item.Uri;
                // The final ID is set at once because the layer joins the map only after
                // acceptance.
                newBasemap.ID = "BaseMap";

                await newBasemap.InitializeAsync();
                Esri.ArcGISRuntime.Geometry.SpatialReference newBasemapSRef = newBasemap.DefaultSpatialReference;
                // The spatial reference comes from DefaultSpatialReference, then from the full
                // extent; no service info exists for local files.
                if (newBasemapSRef == null) { if (newBasemap.FullExtent != null) { newBasemapSRef = newBasemap.FullExtent.SpatialReference; } }

                // A local file without a spatial reference is rejected with an error, whereas the
                // online variants let the user decide.
                if (newBasemapSRef == null)
                {
                    // Wenn das neue Basemap kein SpatialReference hat, dann:
                    ErrorMessage.Instance.Show(_SREF_ERROR_MSG_BODY, "ChangeBasemap");

                    // Im BriroNix Kartencockpit wird das neue Basemap NICHT eingelesen
                }

                else
                {
                    // Wenn das neue Basemap ein SpatialReference hat, dann:
                    if (currentBasemapWKID > 0)
                    {
                        // Wenn das SpatialReference vom neuen Basemap sich von dem verwendeten SpatialReference unterscheidet, dann:
                        if (newBasemapSRef.Wkid != currentBasemapWKID)
                        {
                            // Only a positive current WKID that differs triggers the question;
                            // answering No leaves changeMap false.
                            if (InfoMessage.Instance.Question(_CHANGE_MSG_BODY, _CHANGE_MSG_TITLE) == MessageBoxResult.Yes)
                            {
                                changeMap = true;
                            }
                        }
                        else
                        {
                            // Wenn das SpatialReference vom neuen Basemap sich NICHT von dem verwendeten SpatialReference unterscheidet, dann:
                            changeMap = true;
                        }
                    }
                    else
                    {
                        // With no usable current WKID, e.g. -1 for the first basemap, the file is
                        // accepted without asking.
                        changeMap = true;
                    }
                }

                // Wenn der Basemap-Wechsel gewünscht ist, dann:
                if (changeMap)
                {
                    if (currentBasemap != null)
                    {
                        _pThematicMapViewModel.RemoveLayer(currentBasemap);
                        _pOverviewMapViewModel.ClearLayers();
                    }

                    // The layer is added only now, after the old basemap has been removed.
                    _pThematicMapViewModel.AddLayerAtBottom(newBasemap);

                    Esri.ArcGISRuntime.Layers.ArcGISLocalTiledLayer newOverviewBasemap = new Esri.ArcGISRuntime.Layers.ArcGISLocalTiledLayer();
                    newOverviewBasemap.DisplayName = item.Name;
                    newOverviewBasemap.Path = item.Uri;
                    newOverviewBasemap.ID = "OverviewMap";

                    // The overview layer is also initialized before it is added.
                    await newOverviewBasemap.InitializeAsync();
                    _pOverviewMapViewModel.AddLayerAtBottom(newOverviewBasemap);

                    // The wait follows both adds, so FullExtent below is read from the loaded
                    // thematic layer.
                    await _pThematicMapViewModel.WaitForLayersLoadedAsync();

                    // The extent comes straight from the layer's FullExtent, without the
                    // service-info fallbacks used for online layers.
                    item.Extent = newBasemap.FullExtent;

                    _logger.Debug("new basemap: " + item.Name + ", " + item.Uri);
                    basemapHasChanged = true;
                }
                else
                {
                    _logger.Debug("new basemap skipped: " + item.Name + ", " + item.Uri);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show(_EXECPTION_MSG_BODY, "ChangeBasemap", ex);
            }

            return basemapHasChanged;
        }

        internal bool IsOnlineBaseMap
        {
            get
            {
                // With no current basemap the map counts as offline.
                if (_currentBasemapItem == null) { return false; }

                return _currentBasemapItem.IsOnline;
            }
        }
    }
}
