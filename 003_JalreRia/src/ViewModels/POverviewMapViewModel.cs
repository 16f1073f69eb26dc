/*
 * Backs an overview map: a MapView with user interaction switched off, a Map whose layers callers
 * add and clear, and one graphics overlay drawn as red 2-pixel outlines with transparent fill.
 * Callers zoom it to a point and scale, guarded against overlapping zooms, and can wait until its
 * layers have loaded.
 */
using Esri.ArcGISRuntime.Controls;
using Esri.ArcGISRuntime.Geometry;
using NLog;
using Prism.Mvvm;
using System;
using System.Threading;
using System.Threading.Tasks;
using JalreRia.Helpers;

namespace JalreRia.ViewModels
{
    public class POverviewMapViewModel : BindableBase
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private const string _OverviewGraphicsOverlay = "OverviewGraphicsOverlay";

        /// <summary>
        /// Created at field initialisation so the constructor can configure it directly.
        /// </summary>
        private MapView _pOverviewMapContent = new MapView();

        /// <summary>
        /// Für die MapView der Einrichtungsübersichtskarte
        /// </summary>
        public MapView POverviewMapContent
        {
            get { return _pOverviewMapContent; }
            protected set
            {
                SetProperty(ref _pOverviewMapContent, value);
            }
        }

        private Esri.ArcGISRuntime.Controls.Map _pMap;

        /// <summary>
        /// Für die Map der Einrichtungsübersichtskarte
        /// </summary>
        public Esri.ArcGISRuntime.Controls.Map PMap
        {
            get { return _pMap; }
            set
            {
                SetProperty(ref _pMap, value);
            }
        }

        private GraphicsOverlayCollection _pGraphiceOverlayCollection;

        /// <summary>
        /// Für die GraphicsOverlayCollection der Einrichtungsübersichtskarte
        /// </summary>
        public GraphicsOverlayCollection PGraphicsOverlayCollection
        {
            get { return _pGraphiceOverlayCollection; }
            set
            {
                SetProperty(ref _pGraphiceOverlayCollection, value);
            }
        }

        /// <summary>
        /// A 0/1 flag set and cleared through Interlocked, so at most one zoom runs at a time.
        /// </summary>
        private int _isZoomActive = 0;

        public POverviewMapViewModel()
        {
            // The user cannot pan or zoom the overview map; it moves through
            // ZoomMapViewToScaleAsync.
            POverviewMapContent.InteractionOptions.IsEnabled = false;

            PMap = new Esri.ArcGISRuntime.Controls.Map();

            // The single overlay is looked up later by this ID, both for the renderer and in
            // GetOverviewGraphicsOverlay.
            PGraphicsOverlayCollection = new GraphicsOverlayCollection() { new GraphicsOverlay() { ID = _OverviewGraphicsOverlay } };

            POverviewMapContent.Map = PMap;
            POverviewMapContent.GraphicsOverlays = PGraphicsOverlayCollection;

            Esri.ArcGISRuntime.Symbology.SimpleRenderer rendererOverview = new Esri.ArcGISRuntime.Symbology.SimpleRenderer
            {
                Symbol = new Esri.ArcGISRuntime.Symbology.SimpleFillSymbol()
                {
                    Color = System.Windows.Media.Colors.Transparent,
                    Outline = new Esri.ArcGISRuntime.Symbology.SimpleLineSymbol() { Width = 2.0, Color = System.Windows.Media.Colors.Red }
                }
            };
            PGraphicsOverlayCollection[_OverviewGraphicsOverlay].Renderer = rendererOverview;
        }

        /// <summary>
        /// Die Kartendarstellungsgrafikebene wird herausgegeben
        /// </summary>
        public GraphicsOverlay GetOverviewGraphicsOverlay()
        {
            return PGraphicsOverlayCollection[_OverviewGraphicsOverlay];
        }

        public void AddLayerAtBottom(Esri.ArcGISRuntime.Layers.Layer item)
        {
            // Index 0 draws below every layer already present.
            PMap.Layers.Insert(0, item);
        }

        public void ClearLayers()
        {
            PMap.Layers.Clear();
        }

        public async Task<bool> ZoomMapViewToScaleAsync(MapPoint point, double scale)
        {
            // Atomically changes the flag from 0 to 1. A call arriving while another zoom runs
            // reports success without zooming.
            if (Interlocked.CompareExchange(ref _isZoomActive, 1, 0) != 0)
            {
                // _isZoomActive already has a value of 1 so just return true
                return true;
            }

            // Do the zoom and return its value
            bool result;

            try
            {
                // Centres the view first, then sets the scale, both without animation. Only the
                // result of the scale step is returned.
                result = await POverviewMapContent.SetViewAsync(point, TimeSpan.Zero);
                result = await POverviewMapContent.ZoomToScaleAsync(scale, TimeSpan.Zero);
            }
            catch (Exception ex)
            {
                _logger.Error("POverviewMap.ZoomMapViewToScaleAsync/MapPoint/Scale: " + ex.Message);
                // Errors are logged, and callers receive true in this case as well.
                result = true;
            }
            finally
            {
                _isZoomActive = 0;
            }

            return result;
        }

        public async Task WaitForLayersLoadedAsync()
        {
            try
            {
                // Waits only when there are layers and the view has a size; otherwise it returns
                // at once. Errors are logged, not thrown.
                if ((PMap.Layers.Count > 0) && (POverviewMapContent.ActualWidth > 0) && (POverviewMapContent.ActualHeight > 0))
                {
                    await POverviewMapContent.LayersLoadedAsync();
                }
            }
            catch (Exception _e)
            {
                _logger.Error(_e, "OverviewMapWaitForLayersLoadedAsync");
            }
        }
    }
}
