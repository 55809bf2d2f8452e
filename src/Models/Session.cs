using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.Models;

// A remote session of a server, opened by a launch through the SDK: what acts on its window or sends it settings is
// handed to the SDK's session, and a hooked key pressed in it goes to the hot key service that registered its keys.
public class Session : ISession
{
    public Session(IServer server, BrokerSession remote)
    {
        Server = server;
        Remote = remote;
        remote.HotKeyPressed = (key, modifier) => HotKeys?.HotKeyPressed(this, key, modifier);
    }

    internal BrokerSession Remote { get; }

    // The service that registered the desktop hot keys of this session (ServerService.SessionConnected).
    internal IHotKeyService? HotKeys { get; set; }

    public string Id => Remote.Id;

    public string EntitlementId => Remote.EntitlementId;

    public IServer Server { get; }

    public bool IsDesktop { get; set; }

    public bool IsApplication { get; set; }

    public bool IsCollaboration { get; set; }

    public bool InPrelaunchMode { get; set; }

    public bool HasRemotableContent { get; set; } = true;

    public IEnumerable<string> RunningApplications => Remote.RunningApplications;

    public bool IsFullscreen => Enum.TryParse<DesktopLayout>(Remote.Display.Layout, out var layout) && layout <= DesktopLayout.FullScreen;

    public bool AllowDisplayScaling { get => Remote.Display.Scaling; set => Remote.Display.Scaling = value; }

    public bool IsSyncToggleKeysSupported { get; set; }

    public bool IsRelativeMouseSupported { get; set; }

    public bool RelativeMouseEnabled { get => Remote.RelativeMouse; set => Remote.RelativeMouse = value; }

    public void AddHookedHotKey(uint key, uint modifier) => Remote.HookKey(key, modifier);

    public void SetLocalIMEEnable(bool enabled) => Remote.LocalIME = enabled;

    public void SetAutoSyncToggleKeysMode(ToggleKey mode) => Remote.ToggleKeySync = (int)mode;

    public void SetWebrtcSharingPerm(bool allowed) => Remote.WebrtcSharing = allowed;

    public void SetGeolocationRedirectionEnabled(bool enabled) => Remote.Geolocation = enabled;

    public void ApplyFolderRedirectionSetting(bool accessRemovable, List<string> directories) =>
        (Remote.RemovableStorage, Remote.SharedFolders) = (accessRemovable, directories);

    public void SwitchTo() => Remote.SwitchTo();

    public void Minimize() => Remote.Minimize();

    public void RequestUngrab() => Remote.Ungrab();
}
