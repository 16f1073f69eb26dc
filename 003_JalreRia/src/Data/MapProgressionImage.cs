using System.Windows.Media.Imaging;

namespace JalreRia.Data
{
    /// <summary>
    /// One screenshot of the map progression: the full path of its PNG file, its time stamp as
    /// shown ("dd.MM.yyyy HH:mm:ss") and its thumbnail, loaded from that file.
    /// </summary>
    public class MapProgressionImage
    {
        public MapProgressionImage(string imageFileName, string imageId, BitmapImage imageData)
        {
            ImageFileName = imageFileName;
            ImageID = imageId;
            ImageData = imageData;
        }

        public string ImageFileName { get; }

        public string ImageID { get; }

        public BitmapImage ImageData { get; }
    }
}
