using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Models;

// A desktop or application the server offers to the user.
public class Entitlement : IEntitlement
{
    public Entitlement(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }

    public string Name { get; }

    public string OriginId { get; set; }

    public EntitlementSource Source { get; set; }

    public bool IsDesktop => !IsApplication;

    public bool IsApplication { get; set; }

    public bool IsApplicationSession { get; set; }

    public bool IsCollaboration { get; set; }

    public bool CanReset { get; set; }

    public bool CanRestart { get; set; }

    public bool CanMultiLaunch { get; set; }

    public bool IsMultiLaunchMode { get; set; }

    public bool IsMultiLaunchEnforcedOn { get; set; }

    public bool IsFavorite { get; set; }

    public bool IsAutoConnect { get; set; }

    public ICollection<RemoteProtocol> SupportedProtocols { get; } = new List<RemoteProtocol>();

    public RemoteProtocol DefaultProtocol { get; set; }

    public DesktopSize PreferredRemoteResolution { get; set; }

    public int PreferredRemoteSystemDPI { get; set; }

    // The icon file the server sent for an application; null when none.
    public string? IconFile { get; set; }

    public string GetAppPreferredIcon() => IconFile;

    public void CreateDesktopShortcut() => throw new NotImplementedException();

    public void CreateStartMenuShortcut() => throw new NotImplementedException();
}
