/*
 * A Fluent ribbon window that hides on close and then navigates "PMainView" in
 * "PMainViewContentRegion" with a "DeleteMessage" parameter. The CatastropheMessage it sends
 * carries "-1" in every string field and 8 as its last argument.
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
    /// Interaction logic for PMessageWindow8.xaml
    /// </summary>
    public partial class PMessageWindow8 : RibbonWindow
    {
        IRegionManager _regionManager = null;
        public PMessageWindow8(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            // Set before InitializeComponent so the markup loads with the manager already
            // attached.
            this.SetValue(RegionManager.RegionManagerProperty, _regionManager);
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(PMessageWindow8_Closing);
        }

        private void PMessageWindow8_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            // Cancelling the close keeps this same instance available to be shown again.
            this.Visibility = Visibility.Hidden;

            NavigationParameters parameters = new NavigationParameters();
            // The last argument, 8, is the only value that differs from the windows that pass 1
            // and 9.
            CatastropheMessage data = new CatastropheMessage("-1", "-1", "-1", "-1", 8);
            parameters.Add("DeleteMessage", data);
            _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", parameters);
        }
    }
}
