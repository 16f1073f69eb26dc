/*
 * A Fluent ribbon window tied to the application's Prism region manager that is hidden rather than
 * destroyed when the user closes it, so the same instance can be shown again.
 */
using Esri.ArcGISRuntime.Symbology;
using Fluent;
using NLog;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using JalreRia.Data;

namespace JalreRia.SubWindows
{
    /// <summary>
    /// Interaction logic for PCircleInputWindow.xaml
    /// </summary>
    public partial class PCircleInputWindow : RibbonWindow
    {
        IRegionManager _regionManager = null;
        public PCircleInputWindow(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            // The manager is attached before InitializeComponent so it is already in place when
            // the window's markup is loaded.
            this.SetValue(RegionManager.RegionManagerProperty, _regionManager);
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(PCircleInputWindow_Closing);
        }

        private void PCircleInputWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window object and its contents
            // alive for its next showing.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

        
    }
}
