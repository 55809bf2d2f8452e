using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Models;

// A remote session of a server, opened by a launch through the SDK. The stand-in draws no remote display: the calls
// that act on its window or send it settings have nothing to reach, and the hot keys it should hook are only noted.
public class Session : ISession
{
    public Session(IServer server, string id, string entitlementId)
    {
        Server = server;
        Id = id;
        EntitlementId = entitlementId;
    }

    public string Id { get; }

    public string EntitlementId { get; }

    public IServer Server { get; }

    public bool IsDesktop { get; set; }

    public bool IsApplication { get; set; }

    public bool IsCollaboration { get; set; }

    public bool InPrelaunchMode { get; set; }

    public bool HasRemotableContent { get; set; } = true;

    public IEnumerable<string> RunningApplications { get; set; } = new List<string>();

    public bool IsFullscreen { get; set; }

    public bool AllowDisplayScaling { get; set; }

    public bool IsSyncToggleKeysSupported { get; set; }

    public bool IsRelativeMouseSupported { get; set; }

    public bool RelativeMouseEnabled { get; set; }

    public void AddHookedHotKey(uint key, uint modifier)
    {
    }

    public void SetLocalIMEEnable(bool enabled)
    {
    }

    public void SetAutoSyncToggleKeysMode(ToggleKey mode)
    {
    }

    public void SetWebrtcSharingPerm(bool allowed)
    {
    }

    public void SetGeolocationRedirectionEnabled(bool enabled)
    {
    }

    public void ApplyFolderRedirectionSetting(bool accessRemovable, List<string> directories)
    {
    }

    public void SwitchTo()
    {
    }

    public void Minimize()
    {
    }

    public void RequestUngrab()
    {
    }
}
