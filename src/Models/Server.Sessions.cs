using System.IO;
using Microsoft.Extensions.Logging;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.Models;

// A server's desktops and applications, favourites, sessions and the actions on them, through the SDK connection; and
// the broker session and idle timeouts counted from the minutes the server gives (idle: since the user's last request).
public partial class Server
{
    // How long before a timeout its warning comes.
    internal static readonly TimeSpan TimeoutWarning = TimeSpan.FromMinutes(1);

    private readonly List<Session> sessions = new();

    private readonly List<Entitlement> entitlements = new();

    // The applications the idle timeout disconnected, reopened by GetStuffBack.
    private readonly List<string> idleDropped = new();

    private Timer? timeoutTimer;
    private DateTime loggedInAt;
    private DateTime lastActivity;
    private bool brokerWarned;
    private bool idleWarned;
    private bool idleTimedOut;
    private bool subscribed;
    private bool resumptionDeclined;

    public IEnumerable<ISession> Sessions => sessions;

    /// <summary>
    /// Sessions still in prelaunch mode do not count as meaningful.
    /// </summary>
    public IEnumerable<ISession> MeaningfulSessions => sessions.Where(s => !s.InPrelaunchMode);

    public IEnumerable<ISession> SessionsToForceLogoffAfterDisconnection =>
        sessions.Where(s => s.Remote.LogoffAfterDisconnect);

    public bool HasDesktopSession => sessions.Any(s => s.IsDesktop);

    public bool HasMeaningfulForeverSession => MeaningfulSessions.Any();

    // The Start menu folder of this server's shortcuts.
    internal string ShortcutFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), Name);

    public IEnumerable<IEntitlement> GetEntitlements() => entitlements;

    // By id, else by name (the command line names desktops).
    public IEntitlement LookupEntitlement(string entitlementId) =>
        entitlements.FirstOrDefault(e => e.Id == entitlementId) ?? entitlements.FirstOrDefault(e => string.Equals(e.Name, entitlementId, StringComparison.OrdinalIgnoreCase));

    public ISession? LookupSession(string entitlementId) => sessions.FirstOrDefault(s => s.EntitlementId == entitlementId);

    // The favourites in their order, kept in the server's preference.
    public IList<string> GetFavoriteList() => ServerPreference.Favorites;

    public void SetFavoriteList(List<string> entitlementIds) => ServerPreference.Favorites = entitlementIds;

    internal void SetFavorite(string entitlementId, bool favorite)
    {
        var favorites = ServerPreference.Favorites;
        // Remove then Add moves an existing favourite to the end. Writing the property back saves
        // the list.
        favorites.Remove(entitlementId);
        if (favorite)
        {
            favorites.Add(entitlementId);
        }
        ServerPreference.Favorites = favorites;
    }

    // Applications still open on the server from an earlier visit, unless declined ("Not now") since signing in.
    public bool ShouldShowResumptionPrompt() =>
        Preference.AppReconnectBehavior == ApplicationReconnectBehavior.ShowPrompt && !resumptionDeclined && ApplicationsLeftOpen().Any();

    public IList<IInstallationFileInfo> GetInstallationFileInfo() =>
        Connection?.IsLoggedIn == true
            ? Connection.Files.Select(f => new InstallationFile(f.Id, f.Name, f.UpToDate)).ToList<IInstallationFileInfo>()
            : new List<IInstallationFileInfo>();

    // Signs in again after the idle timeout (as a re-authentication) and then reopens the applications it disconnected.
    public void GetStuffBack()
    {
        // Set before Connect, so OnLoggedIn reopens the applications that the idle timeout
        // dropped.
        GetStuffBackConfirmed = true;
        EventAggregator.GetEvent<ServerUnlockingEvent>().Publish(this);
        Connect();
    }

    public void RequestRefreshLaunchItemList(bool silent)
    {
        // Any request restarts the idle countdown.
        lastActivity = DateTime.UtcNow;
        if (!silent)
        {
            EventAggregator.GetEvent<EntitlementRefreshEvent>().Publish(this);
        }

        LoadEntitlements();
        EventAggregator.GetEvent<EntitlementLoadedEvent>().Publish(this);
    }

    public void RequestEntitlementAction(EntitlementLaunchRequest request)
    {
        lastActivity = DateTime.UtcNow;
        if (LookupEntitlement(request.Entitlement) is not Entitlement entitlement)
        {
            logger.For().Error("{server} offers no '{entitlement}'.", Uri, request.Entitlement);
            EventAggregator.GetEvent<EntitlementNotFoundEvent>().Publish();
            return;
        }

        Launch(entitlement, request.ParametricPreference);
    }

    public void LogoffDesktop(string entitlementId) => EndSession(entitlementId, id => Connection!.Logoff(id));

    public void ResetDesktop(string entitlementId) => EndSession(entitlementId, id => Connection!.Reset(id));

    public void RestartDesktop(string entitlementId) => EndSession(entitlementId, id => Connection!.Restart(id));

    // Application sessions are ended by logging them off.
    public void ResetAllApplicationSessions()
    {
        // The ids are copied first, so the logoffs do not run while the server's session list is
        // being enumerated.
        foreach (var id in Connection!.Sessions.Select(s => s.EntitlementId).Where(id => LookupEntitlement(id)?.IsApplication == true).ToList())
        {
            EndSession(id, sessionId => Connection.Logoff(sessionId));
        }
    }

    public void UserConfirmedShortcutsInstall(bool confirmed)
    {
        ServerPreference.InstallShortcutEnabled = confirmed;
        if (confirmed)
        {
            // Shortcuts are made only for the entitlements loaded at this moment.
            entitlements.ForEach(e => e.CreateStartMenuShortcut());
        }
    }

    // The file types of the applications open with this client (through the SDK), or no longer.
    // Not signed in (logged out, re-authenticating), the choice is only saved (ApplicationSettingViewModel).
    public Task RegisterAppAssociationsAsync()
    {
        if (Connection?.IsLoggedIn == true)
        {
            Connection.RegisterFileTypes(true);
        }
        return Task.CompletedTask;
    }

    public Task UnregisterAppAssociationsAsync()
    {
        if (Connection?.IsLoggedIn == true)
        {
            Connection.RegisterFileTypes(false);
        }
        return Task.CompletedTask;
    }

    // False when the server offers none of the files, or is not signed in.
    public bool StartFileInstallation(IList<string> installationIds)
    {
        if (Connection?.IsLoggedIn != true || !Connection.InstallFiles(installationIds))
        {
            return false;
        }

        EventAggregator.GetEvent<FileInstallAllDoneEvent>().Publish(this);
        return true;
    }

    // Called by Server.cs once logged in, before EntitlementLoadedEvent.
    partial void OnLoggedIn()
    {
        IsReauthAvailable = true;
        LoadEntitlements();
        // Local sessions that the server no longer lists are dropped.
        sessions.RemoveAll(s => Connection!.Sessions.All(b => b.Id != s.Id));
        if (GetStuffBackConfirmed)
        {
            // Reopened only after GetStuffBack. Otherwise the dropped list is cleared and
            // forgotten.
            idleDropped.Select(LookupEntitlement).OfType<Entitlement>().ToList().ForEach(e => Launch(e, null));
        }
        idleDropped.Clear();

        // The handlers are added once per Server and stay through later logouts and logins.
        if (!subscribed)
        {
            subscribed = true;
            EventAggregator.GetEvent<OpenApplicationsEvent>().Subscribe(server =>
            {
                if (server == this)
                {
                    // The cast holds because ApplicationsLeftOpen yields only sessions whose
                    // entitlement LookupEntitlement finds.
                    ApplicationsLeftOpen().Select(s => (Entitlement)LookupEntitlement(s.EntitlementId)).ToList().ForEach(e => Launch(e, null));
                }
            });
            // Once declined, the prompt stays off until OnLoggedOut clears the flag.
            EventAggregator.GetEvent<CancelAppResumptionEvent>().Subscribe(server => resumptionDeclined |= server == this);

            // The display settings applied on the settings pages reach the open sessions.
            EventAggregator.GetEvent<DesktopLayoutChangedEvent>().Subscribe(args => Display(args.Entitlement, d =>
                (d.Layout, d.Width, d.Height, d.Monitors) = (args.DesktopLayout.ToString(), args.CustomWidth, args.CustomHeight,
                    ServerPreference.GetDesktop(args.Entitlement.Id).SelectedMonitors?.ToList() ?? new())));
            EventAggregator.GetEvent<RemoteResolutionChangedEvent>().Subscribe(args => Display(args.Entitlement, d =>
                (d.ResolutionWidth, d.ResolutionHeight) = (args.Width, args.Height)));
            EventAggregator.GetEvent<RemoteDpiScalingChangedEvent>().Subscribe(args => Display(args.Entitlement, d => d.Dpi = args.DPI));
            EventAggregator.GetEvent<ApplicationDisplayChangedEvent>().Subscribe(() => sessions.Where(s => s.IsApplication).ToList()
                .ForEach(s => s.Remote.Display.Monitors = Preference.AppSelectedMonitors?.ToList() ?? new()));
        }

        // The desktop set to connect at start.
        if (entitlements.FirstOrDefault(e => e.IsDesktop && e.IsAutoConnect) is { } autoConnect && LookupSession(autoConnect.Id) == null)
        {
            // Only the first desktop marked auto-connect is launched, and only when no session for
            // it is open here.
            EventAggregator.GetEvent<SessionLaunchingEvent>().Publish(new SessionLaunchingEventArgs { Server = this, Entitlement = autoConnect });
            Launch(autoConnect, null);
        }

        // Both countdowns start from this login, and both warnings are armed again.
        loggedInAt = lastActivity = DateTime.UtcNow;
        brokerWarned = idleWarned = idleTimedOut = false;
        // The context is captured on the login's thread. Timer callbacks are posted back to it, or
        // run on the timer's own thread when there is none.
        var context = SynchronizationContext.Current;
        void OnContext(Action action)
        {
            if (context is null)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }

        // There is one timer per server, ticking each second after a 1 s delay. CheckTimeouts
        // drops it on logout or on the broker timeout, and the next login makes a new one.
        timeoutTimer ??= new Timer(_ => OnContext(() => CheckTimeouts(DateTime.UtcNow)), null, 1000, 1000);

        if (ServerPreference.InstallShortcutEnabled)
        {
            // An existing Start menu folder means the user agreed before, so the shortcuts are
            // remade without asking.
            if (Directory.Exists(ShortcutFolder))
            {
                UserConfirmedShortcutsInstall(true);
            }
            else
            {
                EventAggregator.GetEvent<ShortcutsInstallConfirmEvent>().Publish(this);
            }
        }

        // The plug-in list is ready once the posted handlers of the login have run (FileInstallationService starts in one).
        OnContext(() => EventAggregator.GetEvent<FileInstallInfoAllReadyEvent>().Publish(new FileInstallInfoAllReadyEventArgs()));
    }

    // Logging out disconnects the sessions here (they stay open on the server).
    partial void OnLoggedOut()
    {
        resumptionDeclined = false;
        // The list is copied because Disconnected removes from it.
        sessions.ToList().ForEach(Disconnected);
    }

    // The countdowns (the timer calls this each second): a warning once, then the timeout. They wait while a
    // re-authentication is pending, and go on after it signs in or is cancelled.
    internal void CheckTimeouts(DateTime now)
    {
        // Once logged out the timer stops, and a later login starts another.
        if (!IsLoggedIn)
        {
            timeoutTimer?.Dispose();
            timeoutTimer = null;
            return;
        }

        // During a re-authentication the counts wait. The sign-in that follows restarts them from
        // OnLoggedIn.
        if (Connection?.IsLoggedIn != true)
        {
            return;
        }

        if (Connection.BrokerTimeoutMinutes is int brokerMinutes)
        {
            // With 60 minutes and a login at 9:00, the session ends at 10:00 and the warning comes
            // at 9:59.
            var left = loggedInAt.AddMinutes(brokerMinutes) - now;
            if (left <= TimeSpan.Zero)
            {
                // No more checks until the next login.
                timeoutTimer?.Dispose();
                timeoutTimer = null;
                EventAggregator.GetEvent<BrokerTimeoutEvent>().Publish(new BrokerTimeoutEventArgs { Server = this });
                return;
            }

            if (left <= TimeoutWarning && !brokerWarned)
            {
                brokerWarned = true;
                // Seconds left are truncated. They are at most 60, given the one-minute warning.
                EventAggregator.GetEvent<BrokerSessionTimeoutWarningEvent>().Publish(new BrokerSessionTimeoutWarningEventArgs
                {
                    WarningTime = (int)left.TotalSeconds,
                    WarningMessage = $"Your session on {Name} is about to end.",
                });
            }
        }

        // idleTimedOut keeps the timeout from firing again until the next login resets it.
        if (Connection.IdleTimeoutMinutes is int idleMinutes && !idleTimedOut)
        {
            var left = lastActivity.AddMinutes(idleMinutes) - now;
            if (left <= TimeSpan.Zero)
            {
                idleTimedOut = true;
                // Only application sessions are dropped, and desktops stay. The list is copied
                // because Disconnected removes from it.
                foreach (var session in sessions.Where(s => s.IsApplication).ToList())
                {
                    idleDropped.Add(session.EntitlementId);
                    Disconnected(session);
                }
                EventAggregator.GetEvent<IdleTimeoutEvent>().Publish(this);
            }
            else if (left <= TimeoutWarning && !idleWarned)
            {
                idleWarned = true;
                EventAggregator.GetEvent<IdleTimeoutWarningEvent>().Publish(new IdleTimeoutWarningEventArgs { PromptTimeBeforeIdleTimeout = (int)left.TotalSeconds });
            }
            else if (left > TimeoutWarning)
            {
                // A request has restarted the countdown: its next minute warns again.
                idleWarned = false;
            }
        }
    }

    private void LoadEntitlements()
    {
        entitlements.Clear();
        foreach (var item in Connection!.Entitlements)
        {
            var entitlement = new Entitlement(item.Id, item.Name, this)
            {
                IsApplication = item.Type == EntitlementKind.Application,
                CanReset = item.CanReset,
                CanRestart = item.CanRestart,
                CanMultiLaunch = item.MultiLaunch,
                OriginId = item.FarmId,
                Icon = Connection.IconFile(item.Id),
            };
            item.Protocols.ForEach(p => entitlement.SupportedProtocols.Add(Enum.Parse<RemoteProtocol>(p, true)));
            // Protocols keep the server's order, and the first is the default. With none, the
            // default is the enum's zero value.
            entitlement.DefaultProtocol = entitlement.SupportedProtocols.FirstOrDefault();
            entitlements.Add(entitlement);
        }

        EventAggregator.GetEvent<EntitlementIconsReadyEvent>().Publish(this);
    }

    /// <summary>
    /// Left open means application sessions the server lists but that this client does not track.
    /// </summary>
    private IEnumerable<BrokerSession> ApplicationsLeftOpen() =>
        Connection?.IsLoggedIn == true
            ? Connection.Sessions.Where(b => LookupEntitlement(b.EntitlementId)?.IsApplication == true && sessions.All(s => s.Id != b.Id))
            : Enumerable.Empty<BrokerSession>();

    // With the protocol chosen for the desktop (as its menu shows) or the applications when the item offers it, else its
    // default, and the saved display settings; a desktop open with another protocol asks to be logged off first
    // (SwitchProtocolEvent), which ends this launch (normal mode returns to the list, the kiosk keeps its prompt).
    private void Launch(Entitlement entitlement, IParametricPreference? parametric)
    {
        var desktop = entitlement.IsDesktop ? ServerPreference.GetDesktop(entitlement.Id) : null;
        // A desktop uses its own saved protocol, else its default. An application uses the command
        // line's protocol, else the preferred one.
        var chosen = desktop != null ? desktop.Protocol ?? entitlement.DefaultProtocol : parametric?.AppProtocol ?? ServerPreference.AppPreferredProtocol;
        // A chosen protocol the item does not support falls back to its default.
        var protocol = chosen is { } p && entitlement.SupportedProtocols.Contains(p) ? p : entitlement.DefaultProtocol;
        try
        {
            var open = Connection!.Sessions.FirstOrDefault(s => s.EntitlementId == entitlement.Id);
            // The protocol names are compared case-insensitively.
            if (open != null && !string.Equals(open.Protocol, protocol.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                EventAggregator.GetEvent<SwitchProtocolEvent>().Publish(new SwitchProtocolEventArgs
                {
                    Server = this,
                    EntitlementId = entitlement.Id,
                    ExistingProtocol = Enum.Parse<RemoteProtocol>(open.Protocol, true),
                });
                return;
            }

            // Applications get an empty layout and zero sizes, and take the application monitor
            // and scaling settings.
            var launched = Connection.Launch(entitlement.Id, protocol.ToString(), new DisplaySettings
            {
                Layout = desktop?.DesktopLayout.ToString() ?? "",
                Width = desktop?.CustomWidth ?? 0,
                Height = desktop?.CustomHeight ?? 0,
                ResolutionWidth = desktop?.ResolutionWidth ?? 0,
                ResolutionHeight = desktop?.ResolutionHeight ?? 0,
                Dpi = desktop?.RemoteSystemDPI ?? 0,
                Monitors = (desktop != null ? desktop.SelectedMonitors : Preference.AppSelectedMonitors)?.ToList() ?? new(),
                Scaling = desktop?.AllowDisplayScaling ?? ServerPreference.IsAppScalingEnabled,
            });
            // A relaunch that returns a known session id replaces that session instead of adding a
            // second one.
            sessions.RemoveAll(s => s.Id == launched.Id);
            var session = new Session(this, launched) { IsDesktop = entitlement.IsDesktop, IsApplication = entitlement.IsApplication };
            sessions.Add(session);
            if (entitlement.IsDesktop)
            {
                LastUsedDesktop = entitlement.Id;
            }

            logger.For().Info("{entitlement} is connected with {protocol}.", entitlement.Name, protocol);
            EventAggregator.GetEvent<SessionConnectedEvent>().Publish(session);
        }
        catch (HorizonException e)
        {
            logger.For().Error("Launching {entitlement} failed: {error}", entitlement.Name, e.Message);
            EventAggregator.GetEvent<LaunchFailedEvent>().Publish(new LaunchFailedEventArgs { Server = this, ErrorMessage = e.Message });
        }
    }

    // Ends the session of a desktop on the server; the session here follows the server's (gone once the server has no
    // such session), and a refused or unknown one is a session error.
    private void EndSession(string entitlementId, Action<string> end)
    {
        lastActivity = DateTime.UtcNow;
        var session = LookupSession(entitlementId) as Session;
        try
        {
            // Ends the local session, else the server's session for the entitlement, else passes
            // the entitlement id itself.
            end(session?.Id ?? Connection!.Sessions.FirstOrDefault(s => s.EntitlementId == entitlementId)?.Id ?? entitlementId);
        }
        catch (HorizonException e)
        {
            logger.For().Error("{entitlement}: {error}", entitlementId, e.Message);
            EventAggregator.GetEvent<ServerGeneralErrorEvent>().Publish(new ServerGeneralErrorEventArgs { Message = e.Message, Kind = ErrorTypes.KillSession });
        }

        // The local session goes only once the server no longer lists it, so a refused end keeps
        // it.
        if (session != null && Connection!.Sessions.All(s => s.Id != session.Id))
        {
            Disconnected(session);
        }
    }

    // Applies a display setting to the open session of the entitlement.
    private void Display(IEntitlement entitlement, Action<DisplaySettings> apply)
    {
        if (LookupSession(entitlement.Id) is Session session)
        {
            apply(session.Remote.Display);
        }
    }

    private void Disconnected(Session session)
    {
        // Removed before publishing, so handlers already see the list without it.
        sessions.Remove(session);
        EventAggregator.GetEvent<SessionDisconnectedEvent>().Publish(new SessionDisconnectedEventArgs { Session = session });
    }

    // A plug-in file as GetInstallationFileInfo lists it.
    private sealed record InstallationFile(string Id, string Name, bool? UpToDate) : IInstallationFileInfo;
}
