// Stand-in for Prism.Unity.Wpf (not served here): hands registration and resolution on to Unity.Container.
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity;

public class UnityContainerExtension : IContainerExtension, IContainerInfo
{
    public UnityContainerExtension() : this(new UnityContainer())
    {
    }

    public UnityContainerExtension(IUnityContainer container)
    {
        Instance = container;
        Instance.RegisterInstance<IContainerExtension>(this);
        Instance.RegisterInstance<IContainerProvider>(this);
    }

    public IUnityContainer Instance { get; }

    public object Resolve(Type type) => Instance.Resolve(type);

    public object Resolve(Type type, string name) => Instance.Resolve(type, name);

    public IContainerRegistry RegisterInstance(Type type, object instance)
    {
        Instance.RegisterInstance(type, instance);
        return this;
    }

    public IContainerRegistry RegisterSingleton(Type from, Type to)
    {
        Instance.RegisterSingleton(from, to);
        return this;
    }

    public IContainerRegistry Register(Type from, Type to, string name)
    {
        Instance.RegisterType(from, to, name, new TransientLifetimeManager());
        return this;
    }

    public Type GetRegistrationType(string name) =>
        Instance.Registrations.FirstOrDefault(r => r.Name == name)?.MappedToType;
}
