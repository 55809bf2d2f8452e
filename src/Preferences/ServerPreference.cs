/*
 * Holds one server's own values plus one child SessionPreference per desktop entitlement id and
 * per farm origin id. A child's changes are passed on to this object's Changed, so a save hooked
 * there also covers the children. ToJson and FromJson move the whole tree as one object with the
 * keys Values, Desktops and Farms.
 */
using System.Text.Json.Nodes;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Preferences;

public class ServerPreference : PreferenceValues, IServerPreference
{
    public ServerPreference(Uri uri)
    {
        // OriginalString is stored so that the Uri property can rebuild the URI after a JSON round
        // trip.
        Values[nameof(Uri)] = uri.OriginalString;
    }

    internal Dictionary<string, SessionPreference> Desktops { get; } = new();

    internal Dictionary<string, SessionPreference> Farms { get; } = new();

    public Uri Uri => new(Get(string.Empty));
    public bool AnonymousPrompt { get => Get(true); set => Set(value); }
    public string? LastAnonymousUser { get => Get<string?>(null); set => Set(value); }
    public string? LastDomain { get => Get<string?>(null); set => Set(value); }
    public string? LastRSAUser { get => Get<string?>(null); set => Set(value); }
    public bool IsPrivateMode { get => Get(false); set => Set(value); }
    public bool IsValidCertificate { get => Get(false); set => Set(value); }
    public DateTime PluginUpdateDelayToTime { get => Get(DateTime.MinValue); set => Set(value); }
    public bool InstallShortcutEnabled { get => Get(true); set => Set(value); }
    public RemoteProtocol? AppPreferredProtocol { get => Get<RemoteProtocol?>(null); set => Set(value); }
    public bool IsLocalIMEEnabled { get => Get(false); set => Set(value); }
    public bool IsAppScalingEnabled { get => Get(false); set => Set(value); }
    public bool IsFileRedirEnabled { get => Get(false); set => Set(value); }
    public List<string> Favorites { get => Get(new List<string>()); set => Set(value); }

    public ISessionPreference GetDesktop(string entitlementId) => Child(Desktops, entitlementId);

    public ISessionPreference GetFarm(string originId) => Child(Farms, originId);

    /// <summary>
    /// A child is created on first request. Its handler reads Changed when it fires, so a Changed
    /// set later is still reached.
    /// </summary>
    internal SessionPreference Child(Dictionary<string, SessionPreference> children, string id)
    {
        if (!children.TryGetValue(id, out var child))
        {
            children[id] = child = new SessionPreference { Changed = () => Changed?.Invoke() };
        }
        return child;
    }

    internal JsonObject ToJson() => new()
    {
        ["Values"] = Values.DeepClone(),
        [nameof(Desktops)] = ToJson(Desktops),
        [nameof(Farms)] = ToJson(Farms),
    };

    internal void FromJson(JsonObject json)
    {
        // The nodes in json are taken over, not copied. Children with ids absent from json keep
        // their current values.
        Values = json["Values"]!.AsObject();
        FromJson(Desktops, json[nameof(Desktops)]);
        FromJson(Farms, json[nameof(Farms)]);
    }

    /// <summary>
    /// Each child's values are cloned because a JsonNode can have only one parent; attaching a node
    /// that already has one would throw.
    /// </summary>
    private static JsonObject ToJson(Dictionary<string, SessionPreference> children) =>
        new(children.Select(c => KeyValuePair.Create<string, JsonNode?>(c.Key, c.Value.Values.DeepClone())));

    private void FromJson(Dictionary<string, SessionPreference> children, JsonNode? json)
    {
        foreach (var (id, values) in json?.AsObject() ?? new JsonObject())
        {
            Child(children, id).Values = values!.AsObject();
        }
    }
}
