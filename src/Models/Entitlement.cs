using System.IO;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.Models;

// A desktop or application the server offers to the user; a favourite when its server's favourite list holds it.
public class Entitlement : IEntitlement
{
    private readonly Server? server;

    public Entitlement(string id, string name, Server? server = null)
    {
        Id = id;
        Name = name;
        this.server = server;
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

    public bool IsFavorite
    {
        get => server?.GetFavoriteList().Contains(Id) == true;
        set => server?.SetFavorite(Id, value);
    }

    // "Connect at start", kept in the desktop's preference.
    public bool IsAutoConnect
    {
        get => server?.ServerPreference.GetDesktop(Id).IsAutoConnect == true;
        set => server?.ServerPreference.GetDesktop(Id).IsAutoConnect = value;
    }

    public ICollection<RemoteProtocol> SupportedProtocols { get; } = new List<RemoteProtocol>();

    public RemoteProtocol DefaultProtocol { get; set; }

    public DesktopSize PreferredRemoteResolution { get; set; }

    public int PreferredRemoteSystemDPI { get; set; }

    // The icon file the server sent, null when it has none.
    internal string? Icon { get; init; }

    public string GetAppPreferredIcon() => Icon;

    public void CreateDesktopShortcut() => CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));

    public void CreateStartMenuShortcut() => CreateShortcut(server!.ShortcutFolder);

    // An Internet shortcut to the client's URI that launches this item on its server.
    private void CreateShortcut(string folder)
    {
        Directory.CreateDirectory(folder);
        var name = string.Concat(Name.Split(Path.GetInvalidFileNameChars()));
        File.WriteAllText(Path.Combine(folder, name + ".url"),
            $"[InternetShortcut]\r\nURL={ParametricLauncher.UriScheme}://{server!.Uri.Authority}/{Uri.EscapeDataString(Name)}\r\n");
    }
}
