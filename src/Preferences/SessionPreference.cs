/*
 * Holds the preferences of one desktop or farm, kept by ServerPreference as a child. Besides the
 * fixed properties, a multi-session flag is stored for each entitlement, and null means it was
 * never set.
 */
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Preferences;

public class SessionPreference : PreferenceValues, ISessionPreference
{
    public RemoteProtocol? Protocol { get => Get<RemoteProtocol?>(null); set => Set(value); }
    /// <summary>
    /// Never-set values fall back to FullScreen here and to 0 or false below.
    /// </summary>
    public DesktopLayout DesktopLayout { get => Get(DesktopLayout.FullScreen); set => Set(value); }
    public int CustomWidth { get => Get(0); set => Set(value); }
    public int CustomHeight { get => Get(0); set => Set(value); }
    public int ResolutionWidth { get => Get(0); set => Set(value); }
    public int ResolutionHeight { get => Get(0); set => Set(value); }
    public int RemoteSystemDPI { get => Get(0); set => Set(value); }
    public bool AllowDisplayScaling { get => Get(false); set => Set(value); }
    public bool IsLocalIMEEnabled { get => Get(false); set => Set(value); }
    public int AutoSyncToggleKeysMode { get => Get(0); set => Set(value); }
    public IEnumerable<int>? SelectedMonitors { get => Get<IEnumerable<int>?>(null); set => Set(value); }
    public bool IsAutoConnect { get => Get(false); set => Set(value); }

    public bool? GetMultiSessionEnabled(string entitlementId) => Get<bool?>(null, MultiSessionKey(entitlementId));

    public void SetMultiSessionEnabled(string entitlementId, bool enabled) => Set(enabled, MultiSessionKey(entitlementId));

    /// <summary>
    /// The id "d1" gives the key "MultiSessionEnabled:d1". The colon keeps these keys apart from
    /// the property names.
    /// </summary>
    private static string MultiSessionKey(string entitlementId) => "MultiSessionEnabled:" + entitlementId;
}
