using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Models;

// A remote session of a server. What it is, is plain state; acting on the live session (its window, the settings
// sent to it) is a later issue.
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

    public void AddHookedHotKey(uint key, uint modifier) => throw new NotImplementedException();

    public void SetLocalIMEEnable(bool enabled) => throw new NotImplementedException();

    public void SetAutoSyncToggleKeysMode(ToggleKey mode) => throw new NotImplementedException();

    public void SetWebrtcSharingPerm(bool allowed) => throw new NotImplementedException();

    public void SetGeolocationRedirectionEnabled(bool enabled) => throw new NotImplementedException();

    public void ApplyFolderRedirectionSetting(bool accessRemovable, List<string> directories) => throw new NotImplementedException();

    public void SwitchTo() => throw new NotImplementedException();

    public void Minimize() => throw new NotImplementedException();

    public void RequestUngrab() => throw new NotImplementedException();
}
