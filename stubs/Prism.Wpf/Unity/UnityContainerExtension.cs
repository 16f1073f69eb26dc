// Small working replacement for Prism: IContainerExtension handed on to the real Unity
// container. It registers itself as IContainerExtension, so views and view models can take the
// container as a constructor parameter.
using System;
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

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

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            _container.RegisterType(from, to, name, new TransientLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
            return this;
        }

        public bool IsRegistered(Type type, string name)
        {
            return _container.IsRegistered(type, name);
        }
    }
}
