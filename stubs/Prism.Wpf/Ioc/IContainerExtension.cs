// Small working replacement for Prism: the container as the views and view models receive it.
using System;

namespace Prism.Ioc
{
    public interface IContainerExtension
    {
        object Resolve(Type type, string name = null);

        /// <summary>Maps <paramref name="from"/> (under <paramref name="name"/>) to a new <paramref name="to"/> per resolve.</summary>
        void Register(Type from, Type to, string name);

        /// <summary>Resolves <paramref name="type"/> to this one instance from now on.</summary>
        void RegisterInstance(Type type, object instance);
    }
}
