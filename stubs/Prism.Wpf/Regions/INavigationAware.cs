// Small working replacement for Prism: implemented by a view or its view model to take part in
// region navigation.
namespace Prism.Regions
{
    public interface INavigationAware
    {
        /// <summary>Called after the view became the region's active view.</summary>
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>True lets an existing view of the requested kind take the navigation.</summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }
}
