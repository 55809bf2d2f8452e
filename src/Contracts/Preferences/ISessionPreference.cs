/*
 * Holds one desktop's or one farm's protocol, layout, resolution, DPI, scaling, IME and toggle-key
 * settings, plus a multi-session flag per entitlement.
 */
namespace EvteTo.Horizon.Client.Contracts.Preferences;

// The settings of one desktop (or, through GetFarm, of one farm's applications).
public interface ISessionPreference
{
    RemoteProtocol? Protocol { get; set; }
    DesktopLayout DesktopLayout { get; set; }
    int CustomWidth { get; set; }
    int CustomHeight { get; set; }
    int ResolutionWidth { get; set; }
    int ResolutionHeight { get; set; }
    int RemoteSystemDPI { get; set; }
    bool AllowDisplayScaling { get; set; }
    bool IsLocalIMEEnabled { get; set; }
    /// <summary>
    /// Stored as an int, while ISession.SetAutoSyncToggleKeysMode takes ToggleKey flags; for
    /// example, 3 is NumLock | CapsLock.
    /// </summary>
    int AutoSyncToggleKeysMode { get; set; }
    IEnumerable<int>? SelectedMonitors { get; set; }
    bool IsAutoConnect { get; set; }

    /// <summary>
    /// The result is nullable, so an entitlement with no stored choice can be told apart from one
    /// that is switched off.
    /// </summary>
    bool? GetMultiSessionEnabled(string entitlementId);
    void SetMultiSessionEnabled(string entitlementId, bool enabled);
}
