// Small working replacement for Prism: the container as the views and view models receive it.
namespace Prism.Ioc
{
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }
}
