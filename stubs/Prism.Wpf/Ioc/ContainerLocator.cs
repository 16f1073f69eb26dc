// Small working replacement for Prism: the process-wide container that ViewModelLocator and
// region navigation create their objects with. The application sets it once at start.
using System;

namespace Prism.Ioc
{
    public static class ContainerLocator
    {
        private static Func<IContainerExtension> _factory;
        private static IContainerExtension _container;

        public static IContainerExtension Container
        {
            get { return _container ?? (_container = _factory?.Invoke()); }
        }

        public static void SetContainerExtension(Func<IContainerExtension> factory)
        {
            _factory = factory;
            _container = null;
        }
    }
}
