// Small working replacement for Prism: the regions of a window and navigation between views.
namespace Prism.Regions
{
    public interface IRegionManager
    {
        RegionCollection Regions { get; }

        /// <summary>
        /// Shows in region <paramref name="regionName"/> the view registered for navigation as
        /// <paramref name="source"/>: an existing one that accepts it (INavigationAware), else a
        /// new one from the container.
        /// </summary>
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null);
    }
}
