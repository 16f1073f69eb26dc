/*
 * Hosts the feature-data multi-form window, which shares the caller's Prism region manager and
 * hides instead of closing, so the same instance can be shown again.
 */
using Fluent;
using System.Windows;

namespace JalreRia.SubWindows
{
    public partial class PFeatureDataMultiFormWindow : RibbonWindow
    {
        private Prism.Regions.IRegionManager rm;
        public PFeatureDataMultiFormWindow(Prism.Regions.IRegionManager rm)
        {
            this.rm = rm;
            // This is set before InitializeComponent, so the manager is already in place when the
            // window's XAML loads.
            SetValue(Prism.Regions.RegionManager.RegionManagerProperty, rm);
            InitializeComponent();
            this.Closing += PFeatureDataMultiFormWindow_Closing;
        }

        private void PFeatureDataMultiFormWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Set Cancel property to true and hide window.
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
        }
    }
}
