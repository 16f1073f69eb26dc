/*
 * Closing this message window only hides it, then asks PMainViewContentRegion to navigate to
 * PMainView with a CatastropheMessage under the key DeleteMessage.
 */
using Prism.Regions;
using System.ComponentModel;
using System.Windows;

namespace JalreRia.SubWindows
{
    public partial class PMessageWindow6 : Fluent.RibbonWindow
    {
        private IRegionManager _regionManager;
        public PMessageWindow6(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            // This is attached before InitializeComponent, so the manager is already in place when
            // the window's XAML is loaded.
            SetValue(RegionManager.RegionManagerProperty, _regionManager);
            InitializeComponent();
            this.Closing += PMessageWindow6_Closing;
        }

        private void PMessageWindow6_Closing(object sender, CancelEventArgs e)
        {
            // Set Cancel property to true and hide window.
            e.Cancel = true;
            Visibility = Visibility.Hidden;

            NavigationParameters navigationParameter = new NavigationParameters();
            // Only the final argument, 6, differs from the delete messages that the other numbered
            // message windows send.
            Data.CatastropheMessage deleteMessage = new Data.CatastropheMessage("-1", "-1", "-1", "-1", 6);
            navigationParameter.Add("DeleteMessage", deleteMessage);
            _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", navigationParameter);
        }
    }
}
