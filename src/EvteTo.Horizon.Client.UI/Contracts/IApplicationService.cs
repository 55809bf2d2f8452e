/*
 * The contract for an application mode. Startup and Shutdown bracket the mode's life, and each On…
 * member handles one client, server or session event, receiving the server, session, screen or
 * event arguments involved. NonInteractiveAppService overrides members with these same names, for
 * example to sign in automatically or to quit with an exit code.
 */
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IApplicationService
{
    /// <summary>
    /// Tells whether this mode may present the main window at all.
    /// </summary>
    bool CanShowMainWindow { get; }

    void Startup();
    void Shutdown();
    void OnExit();

    void OnClientQuit();
    void OnClientShow();
    void OnClientHide();
    void OnClientAbout();
    void OnClientSettings();
    void OnNewServerAdding();
    void OnNewServerCancelled();
    /// <summary>
    /// The non-interactive override calls screen.AutoLogin, then quits with AuthenticationFailed if
    /// that fails.
    /// </summary>
    void OnServerAuthenticate(IAuthenticationScreen screen);
    void OnServerAuthenticating(ServerAuthenticatingEventArgs args);
    void OnServerAuthenticationFailed(ServerAuthenticationFailedEventArgs args);
    void OnServerCertificateError(ServerCertificateErrorEventArgs args);
    void OnServerConnected(IServer server);
    void OnServerConnecting(IServer server);
    void OnServerConnectionFailed(ConnectionFailedEventArgs args);
    void OnServerDisconnectRequest(ServerDisconnectRequestEventArgs args);
    void OnServerEntitlementNotFound();
    void OnServerEntitlements(IServer server);
    void OnServerError(ServerGeneralErrorEventArgs args);
    void OnServerIdleTimeout(IServer server);
    void OnServerIdleTimeoutWarn(IdleTimeoutWarningEventArgs args);
    /// <summary>
    /// The non-interactive override requests the launch of the named entitlement here.
    /// AppMgtAppService instead confirms the shortcuts install and shuts down.
    /// </summary>
    void OnServerLoaded(IServer server);
    void OnServerLoggedIn(IServer server);
    void OnServerLoggedOut(IServer server);
    void OnServerLoggingOffDesktop(LogoffDesktopRequestEventArgs args);
    void OnServerLoggingOut(IServer server);
    void OnServerNotInComplianceError(NotInComplianceErrorEventArgs args);
    void OnServerReAuthCanceled(IServer server);
    void OnServerRefreshed(IServer server);
    void OnServerResetingDesktop(ResetDesktopRequestEventArgs args);
    void OnServerRestartingDesktop(RestartDesktopRequestEventArgs args);
    void OnServerRestrictClientVersionWarn(ClientVersionWarningEventArgs args);
    /// <summary>
    /// The parameters are nullable Prism navigation parameters, so callers may pass none.
    /// </summary>
    void OnServerSettings(Prism.Regions.NavigationParameters? parameters);
    void OnServerShortcutsConfirm(IServer server);
    void OnServerSwitchProtocol(SwitchProtocolEventArgs args);
    void OnServerTimeout(BrokerTimeoutEventArgs args);
    void OnServerTimeoutWarn(BrokerSessionTimeoutWarningEventArgs args);
    void OnServerUnlocking(IServer server);
    void OnServerWarning(ServerGeneralWarningEventArgs args);
    void OnSessionConnected(ISession session);
    /// <summary>
    /// The non-interactive override quits with LaunchFailed when args.Error is set, and otherwise
    /// shuts the server service down without forcing it.
    /// </summary>
    void OnSessionDisconnected(SessionDisconnectedEventArgs args);
    void OnSessionLaunchCancelled(IServer server);
    void OnSessionLaunchFailed(LaunchFailedEventArgs args);
    void OnSessionLaunching(SessionLaunchingEventArgs args);
    void OnSmartCardRemoved(IServer server);
}
