// Small working replacement for Prism: what a navigation target is told about the navigation.
namespace Prism.Regions
{
    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters ?? new NavigationParameters();
        }

        public NavigationParameters Parameters { get; private set; }
    }
}
