using System.Windows;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Controls.Extensions;

public class ApplicationResources : IApplicationResources
{
    private readonly IApplication app;

    public ApplicationResources(IApplication app)
    {
        this.app = app;
    }

    /// <summary>The resource found from the main window (which falls back to the application's resources).</summary>
    public T Lookup<T>(string key)
    {
        var value = app.MainWindow?.TryFindResource(key) ?? Application.Current?.TryFindResource(key);
        return value is T found ? found : throw new KeyNotFoundException($"No resource '{key}' of type {typeof(T).Name}.");
    }
}
