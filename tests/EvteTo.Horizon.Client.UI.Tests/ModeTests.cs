using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging.Abstractions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.UI.Services;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// Kiosk, non-interactive and app-management modes: the command line parsed as the start parses it, handed
// on to the server service as the launcher does once the start is done, and the mode service's handlers subscribed as
// MainApplication.SubscribeEvents does, against the SDK stand-in (Data/kiosk.json), ending in the service's exit code
// and ClientQuitEvent. The services take IApplication (WPF) in their constructor and show or hide the window in
// Startup, OnServerConnecting and OnSessionConnected: they are made without the constructor, those handlers left out.
[Collection("Sdk")]
public class ModeTests : SdkTests
{
    private bool quit;
    private Session? session;

    public ModeTests() : base("kiosk.json")
    {
        events.GetEvent<ClientQuitEvent>().Subscribe(() => quit = true);
        events.GetEvent<SessionConnectedEvent>().Subscribe(s => session = (Session)s);
    }

    // Runs the command line with the mode service T; returns the exit code it set.
    private ExitCode? Run<T>(string commandLine) where T : BaseApplicationService
    {
        // No constructor runs, so every field that is not set below keeps its default.
        var service = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        FieldInfo Field(Type type, string name) => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!;
        // this.service is the test's ServerService, and service is the mode service under test.
        Field(typeof(BaseApplicationService), "serverService").SetValue(service, this.service);
        Field(typeof(BaseApplicationService), "groupPolicies").SetValue(service, policies);
        Field(typeof(BaseApplicationService), "preference").SetValue(service, preference);
        // Each level from T down to, but not including, BaseApplicationService may have its own
        // private logger. `?.` skips the levels that have none.
        for (var type = typeof(T); type != typeof(BaseApplicationService); type = type.BaseType!)
        {
            Field(type, "logger")?.SetValue(service, NullLogger.Instance);
        }
        // These are the same handlers, in the same order, as in MainApplication.SubscribeEvents.
        events.GetEvent<ServerCertificateErrorEvent>().Subscribe(service.OnServerCertificateError);
        events.GetEvent<ServerConnetionFailedEvent>().Subscribe(service.OnServerConnectionFailed);
        events.GetEvent<ServerAuthenticateEvent>().Subscribe(service.OnServerAuthenticate);
        events.GetEvent<ServerAuthenticationFailedEvent>().Subscribe(service.OnServerAuthenticationFailed);
        events.GetEvent<ServerGeneralErrorEvent>().Subscribe(service.OnServerError);
        events.GetEvent<NotInComplianceErrorEvent>().Subscribe(service.OnServerNotInComplianceError);
        events.GetEvent<EntitlementLoadedEvent>().Subscribe(service.OnServerLoaded);
        events.GetEvent<EntitlementNotFoundEvent>().Subscribe(service.OnServerEntitlementNotFound);
        events.GetEvent<LaunchFailedEvent>().Subscribe(service.OnSessionLaunchFailed);
        events.GetEvent<SwitchProtocolEvent>().Subscribe(service.OnServerSwitchProtocol);

        // The server service is started before the command line is handed on, as the launcher does
        // once the start is done.
        this.service.Startup();
        // The command line is split on single spaces, so no argument may contain one.
        new ParametricLauncher(null, this.service, events).Request(ParametricLauncher.Parse(commandLine.Split(' ')));

        return (ExitCode?)Field(typeof(BaseApplicationService), "exitCode").GetValue(service);
    }

    // The self-signed certificate is passed only by a client set not to verify certificates (else it quits), the
    // disclaimer accepted, the command line's account submitted and the first entitlement launched; a wrong password
    // (the screen asked again with the error) quits instead of looping; an unauthenticated-access server is signed in by
    // the broker with the command line's account, and quits when the server refuses it; a locked account ends the
    // sign-in with a server error carrying the exit code.
    [Theory]
    [InlineData("kiosk.example.test -userName kiosk-lobby -domainName KIOSK -password Kiosk#1", CertificateVerifyMode.CertCheckModeNone, null, "desktop-lobby")]
    [InlineData("kiosk.example.test -userName kiosk-lobby -domainName KIOSK -password Kiosk#1", CertificateVerifyMode.CertCheckModeWarn, ExitCode.CertificateError, null)]
    [InlineData("kiosk.example.test -userName kiosk-lobby -domainName KIOSK -password Wrong#1", CertificateVerifyMode.CertCheckModeNone, ExitCode.AuthenticationFailed, null)]
    [InlineData("guest.example.test -unauthenticatedAccessAccount guest-2", CertificateVerifyMode.CertCheckModeWarn, null, "desktop-guest")]
    [InlineData("guest.example.test -unauthenticatedAccessAccount guest-9", CertificateVerifyMode.CertCheckModeWarn, ExitCode.AuthenticationFailed, null)]
    [InlineData("apps.example.test -userName fay -domainName APPS -password Fay#1", CertificateVerifyMode.CertCheckModeWarn, ExitCode.AuthenticationFailed, null)]
    public void Kiosk_logs_in_with_the_command_line_account_and_launches(string account, CertificateVerifyMode verify, ExitCode? exit, string? launched)
    {
        // Set before Run, so that the handling of the self-signed certificate sees it.
        preference.CertificateVerification = verify;
        var code = Run<KioskAppService>($"-serverURL {account} -unattended");

        // Quitting is expected exactly when an exit code is, and a launch only when there is
        // neither.
        Assert.Equal((exit, exit is not null, launched), (code, quit, session?.EntitlementId));
    }

    // Non-interactive: signs in and launches what the command line names, else quits with the reason's exit code
    // (a desktop open with another protocol cannot be logged off without a prompt: LaunchFailed).
    [Theory]
    [InlineData("apps.example.test", "Apps#1", "Editor", null, "app-editor")]
    [InlineData("apps.example.test", "Apps#1", "Nowhere", ExitCode.EntitlementNotFound, null)]
    [InlineData("apps.example.test", "Apps#1", "desktop-apps", ExitCode.LaunchFailed, null)]
    [InlineData("apps.example.test", "Wrong#1", "Editor", ExitCode.AuthenticationFailed, null)]
    [InlineData("kiosk.example.test", "Kiosk#1", "Lobby", ExitCode.CertificateError, null)]
    [InlineData("absent.example.test", "Apps#1", "Editor", ExitCode.ServerConnectionError, null)]
    [InlineData("posture.example.test", "Apps#1", "Editor", ExitCode.AuthenticationFailed, null)]
    public void Non_interactive_launches_the_named_item_or_quits_with_an_exit_code(string server, string password, string desktop, ExitCode? exit, string? launched)
    {
        // -desktopName takes a display name such as "Editor", and the assertion compares the
        // launched entitlement's id, here "app-editor".
        var code = Run<NonInteractiveAppService>($"-serverURL {server} -userName erin -password {password} -desktopName {desktop} -nonInteractive");

        Assert.Equal((exit, exit is not null, launched), (code, quit, session?.EntitlementId));
    }

    // Non-interactive: an unauthenticated-access server is signed in with the command line's account; a locked
    // account quits with the exit code of the server error.
    [Theory]
    [InlineData("guest.example.test -unauthenticatedAccessAccount guest-2 -desktopName desktop-guest", null, "desktop-guest")]
    [InlineData("apps.example.test -userName fay -password Fay#1 -desktopName Editor", ExitCode.AuthenticationFailed, null)]
    public void Non_interactive_signs_in_with_the_unauthenticated_account_or_quits_on_a_locked_account(string account, ExitCode? exit, string? launched)
    {
        var code = Run<NonInteractiveAppService>($"-serverURL {account} -nonInteractive");

        Assert.Equal((exit, exit is not null, launched), (code, quit, session?.EntitlementId));
    }

    // App management: signs in, installs the server's shortcuts (the Start menu folder of Server.UserConfirmedShortcutsInstall)
    // and quits with no error, launching nothing.
    [Fact]
    public void App_management_installs_the_shortcuts_and_quits()
    {
        // The folder is looked up before the run so that finally can remove it even when the
        // assertions fail.
        var folder = ((Server)service.Resolve(new Uri("https://apps.example.test/"))).ShortcutFolder;
        try
        {
            var code = Run<AppMgtAppService>("-serverURL apps.example.test -userName erin -password Apps#1 -installShortcutsThenQuit");

            Assert.Equal((null, true, null), (code, quit, session));
            // Ordered, because the order in which files are enumerated is not fixed.
            Assert.Equal(["Apps Desktop.url", "Editor.url"], Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        }
        finally
        {
            // The shortcuts are written outside the test's folder, so the base class's Dispose
            // would not remove them.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }
}
