/*
 * Holds one preview size as an identifier with a width and height.
 */
namespace JalreRia.Views
{
    public class PreviewSize
    {
        public string Id { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
