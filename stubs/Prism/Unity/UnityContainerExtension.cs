// Stand-in for Prism.Unity.Wpf (not served here): hands registration and resolution on to Unity.Container.
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity;

public class UnityContainerExtension : IContainerExtension, IContainerInfo
{
    private readonly IUnityContainer container = new UnityContainer();

    public UnityContainerExtension()
    {
        container.RegisterInstance<IContainerExtension>(this);
        container.RegisterInstance<IContainerProvider>(this);
    }

    public object Resolve(Type type) => container.Resolve(type);

    public object Resolve(Type type, string name) => container.Resolve(type, name);

    public IContainerRegistry RegisterInstance(Type type, object instance)
    {
        container.RegisterInstance(type, instance);
        return this;
    }

    public IContainerRegistry RegisterSingleton(Type from, Type to)
    {
        container.RegisterSingleton(from, to);
        return this;
    }

    public IContainerRegistry Register(Type from, Type to, string name)
    {
        container.RegisterType(from, to, name, new TransientLifetimeManager());
        return this;
    }

    /// <summary>
    /// Only the registration name is matched here, whereas Prism's version, finding no such name,
    /// also tries a registration whose registered type has that name.
    /// </summary>
    public Type GetRegistrationType(string name) =>
        container.Registrations.FirstOrDefault(r => r.Name == name)?.MappedToType;
}
