using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EvteTo.Horizon.Client.Preferences;

// Base of the preference classes: each value is kept as JSON under its property name, and every change is saved.
public abstract class PreferenceValues
{
    internal JsonObject Values { get; set; } = new();

    internal Action? Changed { get; set; }

    protected T Get<T>(T fallback, [CallerMemberName] string name = "") =>
        Values.TryGetPropertyValue(name, out var node) ? (node is null ? default! : node.Deserialize<T>()!) : fallback;

    protected void Set<T>(T value, [CallerMemberName] string name = "")
    {
        Values[name] = JsonSerializer.SerializeToNode(value);
        Changed?.Invoke();
    }
}
