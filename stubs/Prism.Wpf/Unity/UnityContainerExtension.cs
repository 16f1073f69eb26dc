// Small working replacement for Prism: IContainerExtension handed on to the real Unity
// container. It registers itself as IContainerExtension, so views and view models can take the
// container as a constructor parameter.
using System;
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerExtension
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public UnityContainerExtension()
        {
            _container.RegisterInstance(typeof(IContainerExtension), this);
        }

        public object Resolve(Type type, string name = null)
        {
            return _container.Resolve(type, name);
        }

        public void Register(Type from, Type to, string name)
        {
            _container.RegisterType(from, to, name);
        }

        public void RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
        }
    }
}
