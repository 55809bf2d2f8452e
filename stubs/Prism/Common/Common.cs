// Stand-in for Prism.Core and Prism.Wpf (not served here): only the members this project calls, written from its callers.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Prism.Common;

public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
{
    private readonly Dictionary<string, object> entries = new();

    public void Add(string key, object value) => entries[key] = value;

    public T GetValue<T>(string key) => entries.TryGetValue(key, out var entry)
        ? entry switch
        {
            null => default,
            T typed => typed,
            _ when typeof(T).IsEnum => (T)Enum.Parse(typeof(T), entry.ToString()),
            _ => (T)Convert.ChangeType(entry, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)),
        }
        : default;

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static class MvvmHelpers
{
    // Runs the action on the view and on its DataContext, each when it is a T.
    public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
    {
        if (view is T viewAsT)
        {
            action(viewAsT);
        }
        else if (view is not null)
        {
            ViewModelAction(view, action); // kept apart: a plain view model never loads WPF
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ViewModelAction<T>(object view, Action<T> action) where T : class
    {
        if (view is FrameworkElement { DataContext: T viewModel })
        {
            action(viewModel);
        }
    }
}
