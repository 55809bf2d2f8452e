using System.Windows.Interop;
using Microsoft.Extensions.Logging;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.SdkExtensions;

namespace EvteTo.Horizon.Client.UI.Services;

// Non-interactive mode (the command line's option or the policy): no main window and no prompt. The server the command
// line names is connected to by the launcher once the start is done; this signs in with the command line's account,
// launches the desktop or application it names, and quits with the exit code of whatever stops that.
internal class NonInteractiveAppService : BaseApplicationService
{
    private readonly ILogger logger;

    public NonInteractiveAppService(IApplication app, IClientService clientService, IServerService serverService)
        : base(app, clientService, serverService)
    {
        logger = app.GetLogger<NonInteractiveAppService>();
    }

    protected override ILogger Logger => logger;

    public override void Startup()
    {
        Logger.For().Debug("Starting {service} ...", GetType().Name);
        // The main window is never shown: the client gets its handle without it.
        clientService.MainWindowHandle = MainWindow is null ? IntPtr.Zero : new WindowInteropHelper(MainWindow).EnsureHandle();
        if (!clientService.Initialize())
        {
            OnClientQuit();
            return;
        }
        serverService.Startup();
    }

    public override void Shutdown() => serverService.Shutdown(true);

    public override void OnServerCertificateError(ServerCertificateErrorEventArgs args) => Quit(ExitCode.CertificateError, args.Error);

    public override void OnServerConnectionFailed(ConnectionFailedEventArgs args) => Quit(ExitCode.ServerConnectionError, args.Error);

    public override void OnServerAuthenticate(IAuthenticationScreen screen)
    {
        base.OnServerAuthenticate(screen);
        if (!screen.AutoLogin(groupPolicies, out var error, null, true))
        {
            Quit(ExitCode.AuthenticationFailed, error);
        }
    }

    public override void OnServerAuthenticationFailed(ServerAuthenticationFailedEventArgs args) => Quit(ExitCode.AuthenticationFailed, args.Error);

    // The server refuses the client (not in compliance): as a refused sign-in, with the server's message.
    public override void OnServerNotInComplianceError(NotInComplianceErrorEventArgs args) => Quit(ExitCode.AuthenticationFailed, args.ErrorMessage);

    // A server error that ends the sign-in (a locked account ...) quits with the exit code it carries.
    public override void OnServerError(ServerGeneralErrorEventArgs args) => Quit(args.ExitCode ?? ExitCode.OperationFailed, args.Message);

    // The desktop or application the command line names (by name or id); one not there is EntitlementNotFoundEvent.
    public override void OnServerLoaded(IServer server)
    {
        base.OnServerLoaded(server);
        serverService.RequestEntitlementAction(new EntitlementLaunchRequest(serverService)
        {
            Entitlement = server.ParametricPreference?.DesktopName,
            ParametricPreference = server.ParametricPreference
        });
    }

    public override void OnServerEntitlementNotFound() => Quit(ExitCode.EntitlementNotFound, Properties.Resources.EntitlementNotFound_Text);

    public override void OnSessionLaunchFailed(LaunchFailedEventArgs args) => Quit(ExitCode.LaunchFailed, args.ErrorMessage);

    // The desktop is open with another protocol: nobody is there to confirm its log-off, so the launch fails.
    public override void OnServerSwitchProtocol(SwitchProtocolEventArgs args) =>
        Quit(ExitCode.LaunchFailed, $"{args.Server.LookupEntitlement(args.EntitlementId)?.Name} is open with {args.ExistingProtocol}.");

    // A session ended by an error quits with LaunchFailed; otherwise the client quits once no session is left.
    public override void OnSessionDisconnected(SessionDisconnectedEventArgs args)
    {
        base.OnSessionDisconnected(args);
        if (!string.IsNullOrEmpty(args.Error))
        {
            Quit(ExitCode.LaunchFailed, args.Error);
        }
        else
        {
            serverService.Shutdown(false);
        }
    }

    protected void Quit(ExitCode code, string error)
    {
        Logger.For().Error("The client quits ({code}): {error}", code, error);
        exitCode = code;
        Shutdown();
    }
}
