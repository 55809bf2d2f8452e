/*
 * Represents a running remote desktop or application session. It exposes the session's kind and
 * state and the applications running in it. It also offers window actions and per-session settings
 * for input, the local IME, toggle keys, sharing, geolocation and folder redirection.
 */
namespace EvteTo.Horizon.Client.Contracts;

// A remote desktop or application session.
public interface ISession
{
    string Id { get; }

    IServer Server { get; }

    bool IsDesktop { get; }

    bool IsApplication { get; }

    bool IsCollaboration { get; }

    bool InPrelaunchMode { get; }

    bool HasRemotableContent { get; }

    IEnumerable<string> RunningApplications { get; }

    bool IsFullscreen { get; }

    bool AllowDisplayScaling { get; set; }

    bool IsSyncToggleKeysSupported { get; }

    bool IsRelativeMouseSupported { get; }

    bool RelativeMouseEnabled { get; set; }

    void SwitchTo();

    void Minimize();

    void RequestUngrab();

    void AddHookedHotKey(uint key, uint modifier);

    void SetLocalIMEEnable(bool enabled);

    /// <summary>
    /// The mode is a ToggleKey flags value, so keys can be combined; for example, NumLock |
    /// CapsLock is 3, and None (0) syncs no key.
    /// </summary>
    void SetAutoSyncToggleKeysMode(ToggleKey mode);

    void SetWebrtcSharingPerm(bool allowed);

    void SetGeolocationRedirectionEnabled(bool enabled);

    /// <summary>
    /// The list holds the directories to share; accessRemovable controls whether removable drives
    /// are shared as well.
    /// </summary>
    void ApplyFolderRedirectionSetting(bool accessRemovable, List<string> directories);
}
