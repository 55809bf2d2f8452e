using System.Security;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Preferences;

// What a command line or URI asked for, filled in by the parametric launcher.
public class ParametricPreference : IParametricPreference
{
    public ExitCode? ExitCode { get; set; }
    public string? Error { get; set; }
    public ParametricType ParametricType { get; set; }
    public Uri? ServerUri { get; set; }
    public string? DesktopName { get; set; }

    // What a URI asks done with the desktop it names: "browse" selects it in the list, "start-session" launches it.
    public string? Action { get; set; }
    public bool? LaunchMinimized { get; set; }
    public bool? InstallShortcutsThenQuit { get; set; }
    public bool? Unattended { get; set; }
    public bool? NonInteractive { get; set; }
    public string? UserName { get; set; }
    public string? TokenUserName { get; set; }
    public string? DomainName { get; set; }
    public string? UnauthenticatedAccessAccount { get; set; }
    public RemoteProtocol? AppProtocol { get; set; }
    public SecureString? Ota { get; set; }
    public SecureString? Password { get; set; }
    public string? RefreshToken { get; set; }

    // The OAuth answer a URI brings back: the authorization code, and the state of the request it answers.
    public string? Code { get; set; }
    public string? State { get; set; }

    /// <summary>
    /// Disposing the secure strings wipes their contents, and setting them to null stops later
    /// readers from getting a disposed instance, which throws ObjectDisposedException on use.
    /// Calling this again does nothing.
    /// </summary>
    public void ClearSensitiveInfo()
    {
        Ota?.Dispose();
        Ota = null;
        Password?.Dispose();
        Password = null;
    }
}
