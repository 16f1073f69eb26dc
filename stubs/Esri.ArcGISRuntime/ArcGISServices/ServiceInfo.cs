// Stand-in for Esri ArcGIS Runtime 10.2 (service metadata): the shapes of the metadata an ArcGIS
// Server service describes itself with. The stand-in reaches no service, so nothing fills them.
using System.Collections.Generic;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.ArcGISServices
{
    public class AllLayersServiceInfo
    {
        /// <summary>
        /// Both lists are empty arrays rather than null, so a loop over them runs zero times. The
        /// real class lists the layers and tables that the feature service reports.
        /// </summary>
        public IReadOnlyList<FeatureServiceLayerInfo> Layers { get; } = new FeatureServiceLayerInfo[0];

        public IReadOnlyList<FeatureServiceLayerInfo> Tables { get; } = new FeatureServiceLayerInfo[0];
    }

    public class LayerServiceInfo
    {
        public int ID { get; }

        public string Name { get; }

        public bool DefaultVisibility { get; }

        public double MinScale { get; }

        public double MaxScale { get; }

        public IReadOnlyList<int> SubLayerIds { get; }
    }

    public class NamedInfo
    {
        public string Name { get; }
    }

    public class DrawingInfo
    {
    }

    public class EditFieldsInfo
    {
    }

    public class TimeInfo
    {
        public string TimeExtent { get; }
    }

    public class TileInfo
    {
        public string Format { get; }
    }

    public class DocumentInfo
    {
        public string AntialiasingMode { get; }

        public string Author { get; }

        public string Category { get; }

        public string Comments { get; }

        public string Keywords { get; }

        public string Subject { get; }

        public string TextAntialiasingMode { get; }

        public string Title { get; }
    }

    public class FeatureServiceLayerInfo
    {
        public string Name { get; }

        public int ID { get; }

        public bool AllowGeometryUpdates { get; }

        public bool CanModifyLayer { get; }

        public bool CanScaleSymbols { get; }

        public IReadOnlyList<string> Capabilities { get; }

        public string CopyrightText { get; }

        public double CurrentVersion { get; }

        public bool DefaultVisibility { get; }

        public string DefinitionExpression { get; }

        public string Description { get; }

        public string DisplayField { get; }

        public DrawingInfo DrawingInfo { get; }

        public EditFieldsInfo EditFieldsInfo { get; }

        public double EffectiveMaxScale { get; }

        public double EffectiveMinScale { get; }

        public bool EnableZDefaults { get; }

        public Envelope Extent { get; }

        public IReadOnlyList<NamedInfo> Fields { get; }

        public GeometryType GeometryType { get; }

        public string GlobalIdField { get; }

        public bool HasAttachments { get; }

        public bool HasLabels { get; }

        public bool HasM { get; }

        public bool HasZ { get; }

        public string HtmlPopupType { get; }

        public bool IsDataVersioned { get; }

        public int MaxRecordCount { get; }

        public double MaxScale { get; }

        public double MinScale { get; }

        public string ObjectIdField { get; }

        public string OwnershipBasedAccessControl { get; }

        public LayerServiceInfo ParentLayer { get; }

        public IReadOnlyList<NamedInfo> Relationships { get; }

        public IReadOnlyList<LayerServiceInfo> SubLayers { get; }

        public bool SupportsAdvancedQueries { get; }

        public bool SupportsDisconnectedEditing { get; }

        public bool SupportsRollbackOnFailureParameter { get; }

        public bool SupportsStatistics { get; }

        public bool SyncCanReturnChanges { get; }

        public IReadOnlyList<NamedInfo> Templates { get; }

        public TimeInfo TimeInfo { get; }

        public string Type { get; }

        public string TypeIdField { get; }

        public IReadOnlyList<NamedInfo> Types { get; }

        public double? ZDefault { get; }
    }

    public class MapServiceInfo
    {
        public string MapName { get; }

        public IReadOnlyList<string> Capabilities { get; }

        public string CopyrightText { get; }

        public double CurrentVersion { get; }

        public string Description { get; }

        public DocumentInfo DocumentInfo { get; }

        public bool ExportTilesAllowed { get; }

        public Envelope FullExtent { get; }

        public Envelope InitialExtent { get; }

        public IReadOnlyList<LayerServiceInfo> Layers { get; }

        public int MaxImageHeight { get; }

        public int MaxImageWidth { get; }

        public int MaxRecordCount { get; }

        public double MaxScale { get; }

        public double MinScale { get; }

        public string ServiceDescription { get; }

        public SpatialReference SpatialReference { get; }

        public IReadOnlyList<string> SupportedImageFormatTypes { get; }

        public bool SupportsDynamicLayers { get; }

        public IReadOnlyList<LayerServiceInfo> Tables { get; }

        public TileInfo TileInfo { get; }

        public IReadOnlyList<string> TileServers { get; }

        public TimeInfo TimeInfo { get; }

        public string Units { get; }
    }

    public class ImageServiceInfo
    {
        public Envelope FullExtent { get; }

        public Envelope InitialExtent { get; }
    }
}
