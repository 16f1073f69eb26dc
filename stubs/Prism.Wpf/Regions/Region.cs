// Small working replacement for Prism: a region hosted by a ContentControl; its content is the
// active view.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    internal class Region : IRegion
    {
        private readonly ContentControl _host;
        private readonly List<object> _views = new List<object>();
        private object _activeView;

        internal Region(ContentControl host)
        {
            _host = host;
        }

        public void Add(object view)
        {
            _views.Add(view);
            if (_activeView == null)
            {
                Activate(view);
            }
        }

        public void Activate(object view)
        {
            _activeView = view;
            _host.Content = view;
        }

        public void Deactivate(object view)
        {
            if (_activeView == view)
            {
                _activeView = null;
                _host.Content = null;
            }
        }

        /// <summary>
        /// Shows the view of the requested name already in the region that accepts the
        /// navigation, else a new one registered for navigation under that name, and tells it.
        /// </summary>
        internal void RequestNavigate(string source, NavigationParameters navigationParameters)
        {
            NavigationContext context = new NavigationContext(navigationParameters);
            object target = _views.Find(view => view.GetType().Name == source && IsNavigationTarget(view, context));
            if (target == null)
            {
                target = ContainerLocator.Container.Resolve(typeof(object), source);
                _views.Add(target);
            }
            Activate(target);

            // The view and, if it is another object, its DataContext are told.
            if (target is INavigationAware viewAware)
            {
                viewAware.OnNavigatedTo(context);
            }
            object dataContext = (target as FrameworkElement)?.DataContext;
            if (dataContext != target && dataContext is INavigationAware dataContextAware)
            {
                dataContextAware.OnNavigatedTo(context);
            }
        }

        /// <summary>A view is taken unless it or its view model is INavigationAware and declines.</summary>
        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            INavigationAware aware = view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;
            return aware == null || aware.IsNavigationTarget(context);
        }
    }
}
