// Stand-in for Prism.Core (not served here): only the members this project calls, written from its callers.
namespace Prism.Ioc;

public interface IContainerProvider
{
    object Resolve(Type type);

    object Resolve(Type type, string name);
}

public interface IContainerRegistry
{
    IContainerRegistry RegisterInstance(Type type, object instance);

    IContainerRegistry RegisterSingleton(Type from, Type to);

    IContainerRegistry Register(Type from, Type to, string name);
}

public interface IContainerExtension : IContainerProvider, IContainerRegistry
{
}

// The type registered under a name (a view for navigation or a dialog).
public interface IContainerInfo
{
    Type GetRegistrationType(string name);
}

public static class ContainerLocator
{
    private static Lazy<IContainerExtension> lazyContainer;
    private static IContainerExtension current;

    public static IContainerExtension Current => current ??= lazyContainer?.Value;

    public static IContainerProvider Container => Current;

    public static void SetContainerExtension(Func<IContainerExtension> factory)
    {
        current = null;
        lazyContainer = new Lazy<IContainerExtension>(factory);
    }
}

public static class ContainerExtensions
{
    public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

    public static T TryResolve<T>(this IContainerProvider provider)
    {
        try
        {
            return (T)provider.Resolve(typeof(T));
        }
        catch (Exception)
        {
            return default;
        }
    }

    public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) =>
        registry.RegisterInstance(typeof(T), instance);

    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
        registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

    // Views are resolved as object by name, like Prism does, for navigation and for dialogs.
    public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) =>
        registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

    public static void RegisterDialog<TView>(this IContainerRegistry registry, string name = null) =>
        registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
}
