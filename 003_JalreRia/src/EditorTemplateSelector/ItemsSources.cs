using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace JalreRia.EditorTemplateSelector
{
    /// <summary>
    /// Choices for UserConfig.OverviewMapExtentScale: the overview map shows the main view's scale
    /// times this factor; 0 hides the overview map.
    /// </summary>
    public class OverviewMapExtentScaleItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection items = new ItemCollection();
            items.Add(0.0D, "keine Übersichtskarte");
            items.Add(5.0D, "5-facher Maßstab");
            items.Add(10.0D, "10-facher Maßstab");
            items.Add(20.0D, "20-facher Maßstab");
            return items;
        }
    }

    /// <summary>
    /// Choices for UserConfig.Transparency, the same percentages as the transparency buttons.
    /// </summary>
    public class LayerTransparencyItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection items = new ItemCollection();
            items.Add(10, "10 %");
            items.Add(25, "25 %");
            items.Add(50, "50 %");
            items.Add(75, "75 %");
            return items;
        }
    }

    /// <summary>
    /// Choices for UserConfig.LogFileLevel; "fein" is the default.
    /// </summary>
    public class LogLevelsItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection items = new ItemCollection();
            items.Add("grob");
            items.Add("mittel");
            items.Add("fein");
            return items;
        }
    }

    /// <summary>
    /// Choices for Basemap.URLType: 1 is an image service, any other value a tiled map service.
    /// </summary>
    public class BasemapURLTypeItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection items = new ItemCollection();
            items.Add(0, "Tiled Map Service");
            items.Add(1, "Image Service");
            return items;
        }
    }
}
