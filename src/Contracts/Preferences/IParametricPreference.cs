/*
 * Carries what a command line or URI asked for, including an exit code and error text. Every value
 * is nullable, so an option that was not given can be told apart from one that was given.
 */
using System.Security;

namespace EvteTo.Horizon.Client.Contracts.Preferences;

// What a command line or URI asked for.
public interface IParametricPreference
{
    ExitCode? ExitCode { get; }
    string? Error { get; }
    ParametricType ParametricType { get; }
    Uri? ServerUri { get; }
    string? DesktopName { get; }
    bool? LaunchMinimized { get; }
    bool? InstallShortcutsThenQuit { get; }
    bool? Unattended { get; }
    bool? NonInteractive { get; }
    string? UserName { get; }
    string? TokenUserName { get; }
    string? DomainName { get; }
    string? UnauthenticatedAccessAccount { get; }
    RemoteProtocol? AppProtocol { get; }
    /// <summary>
    /// The OTA and the password are SecureString, while RefreshToken and the user names are plain
    /// strings.
    /// </summary>
    SecureString? Ota { get; }
    SecureString? Password { get; }
    string? RefreshToken { get; }

    void ClearSensitiveInfo();
}
