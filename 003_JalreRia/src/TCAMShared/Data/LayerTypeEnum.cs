namespace TCAMShared.Data
{
    /// <summary>
    /// Kinds of layer tree item. A map package leaf is shown through its own feature layer; the
    /// other spellings used in the code name the same kinds.
    /// </summary>
    public enum LayerTypeEnum
    {
        Unknown,
        Group,
        MapPackage,
        OnlineFeatureLayer,
        Shapefile,

        FeatureLayer = MapPackage,
        FeatureLayerOnline = OnlineFeatureLayer,
        ShapeFile = Shapefile
    }
}
