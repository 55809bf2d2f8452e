/*
 * Holds one saved server's settings, keyed by its Uri. These cover the last user names and domain,
 * the private-mode and certificate flags, the plug-in update delay, the app protocol, the IME,
 * scaling and file redirection switches, favorites, and session preferences per desktop and per
 * farm.
 */
namespace EvteTo.Horizon.Client.Contracts.Preferences;

// The settings of one saved server.
public interface IServerPreference
{
    Uri Uri { get; }
    bool AnonymousPrompt { get; set; }
    string? LastAnonymousUser { get; set; }
    string? LastDomain { get; set; }
    string? LastRSAUser { get; set; }
    bool IsPrivateMode { get; set; }
    bool IsValidCertificate { get; set; }
    DateTime PluginUpdateDelayToTime { get; set; }
    bool InstallShortcutEnabled { get; set; }
    RemoteProtocol? AppPreferredProtocol { get; set; }
    bool IsLocalIMEEnabled { get; set; }
    bool IsAppScalingEnabled { get; set; }
    bool IsFileRedirEnabled { get; set; }
    /// <summary>
    /// Entitlement ids, as passed to IServer.SetFavoriteList.
    /// </summary>
    List<string> Favorites { get; set; }

    ISessionPreference GetDesktop(string entitlementId);
    ISessionPreference GetFarm(string originId);
}
