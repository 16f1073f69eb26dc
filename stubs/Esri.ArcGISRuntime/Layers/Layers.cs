// Stand-in for Esri ArcGIS Runtime 10.2 (layers): layers keep their settings; service and tile
// package layers load nothing (no network, no tile engine), so their service information, spatial
// reference and extent stay empty after initialisation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;

namespace Esri.ArcGISRuntime.Layers
{
    public abstract class Layer
    {
        public string ID { get; set; }

        public string DisplayName { get; set; }

        public bool IsVisible { get; set; } = true;

        public double Opacity { get; set; }

        public double MinScale { get; } = double.NaN;

        public double MaxScale { get; } = double.NaN;

        public SpatialReference DefaultSpatialReference { get; }

        public Envelope FullExtent { get; }

        public Task InitializeAsync()
        {
            return Task.FromResult(0);
        }
    }

    public class LayerCollection : ObservableCollection<Layer>
    {
        /// <summary>The layer with the given ID, or null.</summary>
        public Layer this[string id] => this.FirstOrDefault(l => l.ID == id);

        public bool Remove(string id)
        {
            var layer = this[id];
            return layer != null && Remove(layer);
        }
    }

    public interface ICopyright
    {
        string CopyrightText { get; }
    }

    public interface IQueryCopyright
    {
        string QueryCopyright(Envelope extent, double scale, string separator);
    }

    /// <summary>What the tiled and the dynamic map service layer share.</summary>
    public abstract class MapServiceLayer : Layer
    {
        public string ServiceUri { get; set; }

        public MapServiceInfo ServiceInfo { get; }

        public Task<AllLayersServiceInfo> GetAllDetailsAsync()
        {
            return Task.FromResult(new AllLayersServiceInfo());
        }
    }

    public class ArcGISTiledMapServiceLayer : MapServiceLayer
    {
    }

    public class ArcGISDynamicMapServiceLayer : MapServiceLayer
    {
        public IEnumerable<int> VisibleLayers { get; set; }
    }

    public class ArcGISImageServiceLayer : Layer
    {
        public string ServiceUri { get; set; }

        public ImageServiceInfo ServiceInfo { get; }
    }

    /// <summary>A tile package (.tpk) layer; the stand-in reads no tiles.</summary>
    public class ArcGISLocalTiledLayer : Layer
    {
        public string Path { get; set; }
    }

    public class FeatureLayer : Layer
    {
        public FeatureLayer(Uri serviceUri)
        {
            FeatureTable = new ServiceFeatureTable();
        }

        public FeatureLayer(FeatureTable featureTable)
        {
            FeatureTable = featureTable;
        }

        public FeatureTable FeatureTable { get; }

        public Renderer Renderer { get; set; }

        /// <summary>The stand-in draws no features, so no feature lies under the given rectangle.</summary>
        public Task<long[]> HitTestAsync(Controls.MapView mapView, System.Windows.Rect rect, int maxHits)
        {
            return Task.FromResult(new long[0]);
        }

        /// <summary>The stand-in draws no selection.</summary>
        public void SelectFeatures(long[] featureIds)
        {
        }

        public void ClearSelection()
        {
        }
    }
}
