/*
 * Numbers the basemap layer kinds. UNDEFINED is 0, which is also the enum's default value.
 */
namespace JalreRia.Data
{
    internal enum BasemapTypeEnum
    {
        UNDEFINED = 0,
        ArcGISTiledMapServiceLayer = 1,
        ArcGISImageServiceLayer = 2,
        ArcGISLocalTiledLayer = 3
    }
}
