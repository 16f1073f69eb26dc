/*
 * Shows a list of graphic items received through Prism navigation and sends the one the user picks
 * back to the main view. OnNavigatedTo takes the list from the "ShowSelectedGraphics" parameter.
 * Setting SelectedGraphicItem to a non-null item navigates PMainViewContentRegion to PMainView
 * with that item as a parameter.
 */
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using JalreRia.Data;

namespace JalreRia.ViewModels
{
    /// <summary>
    /// Lists the graphics found under the mouse. Picking one hands it back to the main view, which
    /// selects it in the map.
    /// </summary>
    public class PGraphicListViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// Comes from the container through the constructor and is used only to navigate back to
        /// the main view.
        /// </summary>
        private IRegionManager _regionManager;

        private ObservableCollection<GraphicItem> _graphicItems;
        public ObservableCollection<GraphicItem> GraphicItems
        {
            get { return _graphicItems; }
            set { SetProperty(ref _graphicItems, value); }
        }

        private GraphicItem _selectedGraphicItem;
        public GraphicItem SelectedGraphicItem
        {
            get { return _selectedGraphicItem; }
            set
            {
                // The navigation below runs even when value equals the current selection, because
                // the result of SetProperty is not checked.
                SetProperty(ref _selectedGraphicItem, value);
                // A new list clears the selection, which sends nothing.
                if (value != null)
                {
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Add(GraphicItem.SHOW_SELECTED_GRAPHIC_IN_MAP_NAVIGATION_PARAMETER, value);
                    _regionManager.RequestNavigate("PMainViewContentRegion", "PMainView", navigationParameters);
                }
            }
        }

        public PGraphicListViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing parameter, or one of another type, gives null through "as" and leaves the
            // current list in place.
            ObservableCollection<GraphicItem> graphicItems = navigationContext.Parameters["ShowSelectedGraphics"] as ObservableCollection<GraphicItem>;
            if (graphicItems != null)
            {
                GraphicItems = graphicItems;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance for every navigation, so each new
            // list replaces the previous one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
