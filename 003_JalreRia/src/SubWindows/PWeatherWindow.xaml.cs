/*
 * A Fluent ribbon window attached to the shared Prism region manager whose close is turned into a
 * hide, so the one instance keeps its state and can be shown again.
 */
using NLog;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using JalreRia.Data;
using Fluent;
using JalreRia.Models;
using JalreRia.Views;

namespace JalreRia.SubWindows
{
    /// <summary>
    /// Interaction logic for PWeatherWindow.xaml
    /// </summary>
    public partial class PWeatherWindow : RibbonWindow
    {
        IRegionManager _regionManager = null;
        public PWeatherWindow(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            // Attaching before InitializeComponent puts the manager in place while the markup
            // loads.
            this.SetValue(RegionManager.RegionManagerProperty, _regionManager);
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(PWeatherWindow_Closing);
        }

        private void PWeatherWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled, so the window is never destroyed by the user closing it.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }
    }
}
