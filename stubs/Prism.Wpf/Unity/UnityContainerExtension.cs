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
        private readonly IUnityContainer _container;

        public UnityContainerExtension()
            : this(new UnityContainer())
        {
        }

        public UnityContainerExtension(IUnityContainer container)
        {
            _container = container;
            _container.RegisterInstance(typeof(IContainerExtension), this);
        }

        public object Resolve(Type type)
        {
            return _container.Resolve(type);
        }

        public object Resolve(Type type, string name)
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

        public bool IsRegistered(Type type, string name)
        {
            return _container.IsRegistered(type, name);
        }
    }
}
