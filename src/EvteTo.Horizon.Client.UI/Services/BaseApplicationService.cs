/*
 * Abstract base for the service that reacts to client, server and session lifecycle callbacks. The
 * constructor captures the application, its policies and preferences, and the client and server
 * services for subclasses to use. Each callback here only writes a log entry at a level that fits
 * its event. The two exceptions are OnExit, which also uninitializes the client service, and
 * OnClientQuit, which shuts the application down with the stored exit code. Subclasses override
 * the callbacks to add behaviour and must supply Logger, Startup and Shutdown.
 */
using System;

using Prism.Mvvm;
using Microsoft.Extensions.Logging;
using System.Windows;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.Services;

internal abstract class BaseApplicationService : BindableBase, IApplicationService
{
    /// <summary>
    /// Shared with subclasses; all are assigned once in the constructor and never replaced, because
    /// they are readonly.
    /// </summary>
    protected readonly IApplication app;
    protected readonly IPreference preference;
    protected readonly IGroupPolicies groupPolicies;
    protected readonly IClientService clientService;
    protected readonly IServerService serverService;
    /// <summary>
    /// Stays null until a subclass stores a value; OnClientQuit passes it to app.Shutdown as it is,
    /// so the application shuts down with null when nothing was set.
    /// </summary>
    protected ExitCode? exitCode = null;
    /// <summary>
    /// Every handler logs through this property, so a subclass must return a usable logger before
    /// any callback can run.
    /// </summary>
    protected abstract ILogger Logger { get; }

    public BaseApplicationService(
        IApplication app,
        IClientService clientService,
        IServerService serverService)
    {
        this.app = app;
        // Policies and preference are read from app once, here, so app must be non-null and the
        // fields keep the references returned at construction time.
        this.groupPolicies = app.Policies;
        this.preference = app.Preference;
        this.clientService = clientService;
        this.serverService = serverService;
    }

    /// <summary>
    /// Yields null when app is null or has no main window; it is virtual so a subclass can direct
    /// dialogs to a different window.
    /// </summary>
    protected virtual Window? MainWindow => app?.MainWindow;

    /// <summary>
    /// Maps an error type to its localized title, for example ErrorTypes.Tunnel gives
    /// TunnelError_Title; any value not listed falls back to GeneralError_Title, so a title is
    /// returned for every input.
    /// </summary>
    protected string GetErrorTitle(ErrorTypes errorType)
    {
        switch (errorType)
        {
            case ErrorTypes.General:
                return Properties.Resources.GeneralError_Title;
            case ErrorTypes.NotAuthenticated:
                return Properties.Resources.NotAuthenticatedError_Title;
            case ErrorTypes.NotEntitled:
                return Properties.Resources.NotEntitledError_Title;
            case ErrorTypes.KillSession:
                return Properties.Resources.KillSessionError_Title;
            case ErrorTypes.BrokerConfiguration:
                return Properties.Resources.BrokerConfigurationError_Title;
            case ErrorTypes.Tunnel:
                return Properties.Resources.TunnelError_Title;
            default:
                return Properties.Resources.GeneralError_Title;
        }
    }

    /// <summary>
    /// Defaults to false; a subclass overrides it to allow the main window to be shown.
    /// </summary>
    public virtual bool CanShowMainWindow => false;

    public virtual void OnExit()
    {
        Logger.For().Info("The client is about to exit.");
        // The null-conditional call skips uninitialization when no client service was supplied.
        this.clientService?.Uninitialize();
    }

    public virtual void OnClientShow()
    {
        Logger.For().Info("The main window is about to be shown.");
    }

    public virtual void OnClientHide()
    {
        Logger.For().Info("The main window is about to be hidden.");
    }

    public virtual void OnClientQuit()
    {
        Logger.For().Info("The client is about to quit.");
        // Uses whatever exit code a subclass stored earlier, or null if none was stored.
        this.app.Shutdown(this.exitCode);
    }

    public virtual void OnClientAbout()
    {
        Logger.For().Info("Show client About.");
    }

    public virtual void OnClientSettings()
    {
        Logger.For().Info("Show client Settings.");
    }

    public virtual void OnNewServerAdding()
    {
        Logger.For().Info("Add new server.");
    }

    public virtual void OnNewServerCancelled()
    {
        Logger.For().Info("Adding new server is cancelled.");
    }

    public virtual void OnServerAuthenticate(IAuthenticationScreen screen)
    {
        // screen is dereferenced directly, so a null screen throws here.
        Logger.For().Info("{server}", screen.Name);
    }

    public virtual void OnServerAuthenticating(ServerAuthenticatingEventArgs args)
    {
        // A null args.Server only makes the logged value null; args itself must be non-null.
        Logger.For().Debug("{server}", args.Server?.Uri);
    }

    public virtual void OnServerAuthenticationFailed(ServerAuthenticationFailedEventArgs args)
    {
        Logger.For().Warn("{server}", args.Server?.Uri);
    }

    public virtual void OnServerCertificateError(ServerCertificateErrorEventArgs args)
    {
        Logger.For().Error("{server}", args.Server?.Uri);
    }

    public virtual void OnServerConnected(IServer server)
    {
        Logger.For().Info("{server}", server?.Uri);
    }

    public virtual void OnServerConnecting(IServer server)
    {
        Logger.For().Debug("{server}", server?.Uri);
    }

    public virtual void OnServerConnectionFailed(ConnectionFailedEventArgs args)
    {
        Logger.For().Error("{server}", args.Server?.Uri);
    }

    public virtual void OnServerDisconnectRequest(ServerDisconnectRequestEventArgs args)
    {
        Logger.For().Info("{server}", args.Server?.Uri);
    }

    public virtual void OnServerEntitlementNotFound()
    {
        Logger.For().Error("An entitlement not found.");
    }

    public virtual void OnServerEntitlements(IServer server)
    {
        Logger.For().Debug("{server}", server?.Uri);
    }

    public virtual void OnServerError(ServerGeneralErrorEventArgs args)
    {
        Logger.For().Error("{Message}", args.Message);
    }

    public virtual void OnServerIdleTimeout(IServer server)
    {
        Logger.For().Info("The server is locked due to idle timeout.");
    }

    public virtual void OnServerIdleTimeoutWarn(IdleTimeoutWarningEventArgs args)
    {
        Logger.For().Info("The server is about to lock due to idle timeout.");
    }

    public virtual void OnServerLoaded(IServer server)
    {
        Logger.For().Debug("{server}", server?.Uri);
    }

    public virtual void OnServerLoggedIn(IServer server)
    {
        Logger.For().Debug("{server}", server?.Uri);
    }

    public virtual void OnServerLoggedOut(IServer server)
    {
        Logger.For().Info("{server}", server?.Uri);
    }

    public virtual void OnServerLoggingOffDesktop(LogoffDesktopRequestEventArgs args)
    {
        Logger.For().Info("{entitlement}", args.EntitlementId);
    }

    public virtual void OnServerLoggingOut(IServer server)
    {
        Logger.For().Debug("{server}", server?.Uri);
    }

    public virtual void OnServerNotInComplianceError(NotInComplianceErrorEventArgs args)
    {
        Logger.For().Error("{error}", args.ErrorMessage);
    }

    public virtual void OnServerReAuthCanceled(IServer server)
    {
        Logger.For().Info("{server}", server?.Uri);
    }

    public virtual void OnServerRefreshed(IServer server)
    {
        Logger.For().Debug("{server}", server?.Uri);
    }

    public virtual void OnServerResetingDesktop(ResetDesktopRequestEventArgs args)
    {
        Logger.For().Info("{entitlement}", args.EntitlementId);
    }

    public virtual void OnServerRestartingDesktop(RestartDesktopRequestEventArgs args)
    {
        Logger.For().Info("{entitlement}", args.EntitlementId);
    }

    public virtual void OnServerRestrictClientVersionWarn(ClientVersionWarningEventArgs args)
    {
        Logger.For().Info("{warning}", args.Warning);
    }

    public virtual void OnServerSettings(Prism.Regions.NavigationParameters? parameters)
    {
        Logger.For().Debug("{parameters}", parameters);
    }

    public virtual void OnServerShortcutsConfirm(IServer server)
    {
        // Unlike most handlers, which use server?.Uri, this one requires a non-null server.
        Logger.For().Info("{server}", server.Uri);
    }

    public virtual void OnServerSwitchProtocol(SwitchProtocolEventArgs args)
    {
        Logger.For().Info("The current protocol for {entitlement}: {protocol}", args.EntitlementId, args.ExistingProtocol);
    }

    public virtual void OnServerTimeout(BrokerTimeoutEventArgs args)
    {
        // Both args and args.Server must be non-null here.
        Logger.For().Info("{server}", args.Server.Uri);
    }

    public virtual void OnServerTimeoutWarn(BrokerSessionTimeoutWarningEventArgs args)
    {
        Logger.For().Info("{message}", args.WarningMessage);
    }

    public virtual void OnServerUnlocking(IServer server)
    {
        Logger.For().Info("{server}", server.Uri);
    }

    public virtual void OnServerWarning(ServerGeneralWarningEventArgs args)
    {
        Logger.For().Warn("{Message}", args.Message);
    }

    public virtual void OnSessionConnected(ISession session)
    {
        Logger.For().Info("{id}", session?.Id);
    }

    public virtual void OnSessionDisconnected(SessionDisconnectedEventArgs args)
    {
        // A null session logs a null id, but the error is still recorded.
        Logger.For().Info("{id}: {error}", args.Session?.Id, args.Error);
    }

    public virtual void OnSessionLaunchCancelled(IServer server)
    {
        Logger.For().Info("{server}", server.Uri);
    }

    public virtual void OnSessionLaunchFailed(LaunchFailedEventArgs args)
    {
        Logger.For().Error("{error}", args.ErrorMessage);
    }

    public virtual void OnSessionLaunching(SessionLaunchingEventArgs args)
    {
        // args.Entitlement is dereferenced directly and must be non-null.
        Logger.For().Debug("{entitlement}", args.Entitlement.Name);
    }

    public virtual void OnSmartCardRemoved(IServer server)
    {
        Logger.For().Info("{server}", server.Uri);
    }
    #region IApplicationService

    /// <summary>
    /// Startup and Shutdown have no default behaviour; each concrete service defines its own
    /// lifecycle.
    /// </summary>
    public abstract void Startup();

    public abstract void Shutdown();

    #endregion
}
