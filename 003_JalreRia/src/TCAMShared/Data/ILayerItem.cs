namespace TCAMShared.Data
{
    /// <summary>
    /// An item of the layer tree whose kind can be changed after construction.
    /// </summary>
    public interface ILayerItem
    {
        LayerTypeEnum LayerType { get; set; }
    }
}
