// Small working replacement for Prism: the generic helpers the callers use on the container.
namespace Prism.Ioc
{
    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerExtension container)
        {
            return (T)container.Resolve(typeof(T));
        }

        /// <summary>
        /// Makes <typeparamref name="TView"/> a navigation target under <paramref name="name"/>
        /// (default: the type's name), which RequestNavigate resolves a new view from.
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerExtension container, string name = null)
        {
            container.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        }
    }
}
