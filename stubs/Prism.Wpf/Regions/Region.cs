// Small working replacement for Prism: a region hosted by a ContentControl; its content is the
// active view.
using System;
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

        internal void RequestNavigate(string source, NavigationParameters navigationParameters)
        {
            NavigationContext context = new NavigationContext(navigationParameters);
            object target = _views.Find(view => IsCandidate(view, source, context));
            if (target == null)
            {
                IContainerExtension container = ContainerLocator.Container;
                if (!container.IsRegistered(typeof(object), source))
                {
                    return;
                }
                target = container.Resolve(typeof(object), source);
            }

            if (_activeView != null && _activeView != target)
            {
                Notify(_activeView, aware => aware.OnNavigatedFrom(context));
            }
            if (!_views.Contains(target))
            {
                _views.Add(target);
            }
            Activate(target);
            Notify(target, aware => aware.OnNavigatedTo(context));
        }

        /// <summary>
        /// A view of the requested name (its type's name) is taken unless it or its view model
        /// is INavigationAware and declines.
        /// </summary>
        private static bool IsCandidate(object view, string source, NavigationContext context)
        {
            Type type = view.GetType();
            if (type.Name != source && type.FullName != source)
            {
                return false;
            }
            INavigationAware aware = view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;
            return aware == null || aware.IsNavigationTarget(context);
        }

        /// <summary>Tells the view and, if it is another object, its DataContext.</summary>
        private static void Notify(object view, Action<INavigationAware> action)
        {
            if (view is INavigationAware viewAware)
            {
                action(viewAware);
            }
            object dataContext = (view as FrameworkElement)?.DataContext;
            if (dataContext != view && dataContext is INavigationAware dataContextAware)
            {
                action(dataContextAware);
            }
        }
    }
}
