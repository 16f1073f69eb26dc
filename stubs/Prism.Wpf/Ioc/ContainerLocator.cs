// Small working replacement for Prism: the process-wide container that ViewModelLocator and
// region navigation create their objects with. The application sets it once at start.
using System;

namespace Prism.Ioc
{
    public static class ContainerLocator
    {
        public static IContainerExtension Container { get; private set; }

        public static void SetContainerExtension(Func<IContainerExtension> factory)
        {
            Container = factory();
        }
    }
}
