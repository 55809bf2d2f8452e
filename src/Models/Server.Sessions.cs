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

    // The stand-in offers no plug-in files.
    private readonly List<IInstallationFileInfo> installationFiles = new();

    // The applications the idle timeout disconnected, reopened by GetStuffBack.
    private readonly List<string> idleDropped = new();

    private Timer? timeoutTimer;
    private DateTime loggedInAt;
    private DateTime lastActivity;
    private bool brokerWarned;
    private bool idleWarned;
    private bool idleTimedOut;
    private bool subscribed;

    public IEnumerable<ISession> Sessions => sessions;

    public IEnumerable<ISession> MeaningfulSessions => sessions.Where(s => !s.InPrelaunchMode);

    public IEnumerable<ISession> SessionsToForceLogoffAfterDisconnection => Enumerable.Empty<ISession>();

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
        favorites.Remove(entitlementId);
        if (favorite)
        {
            favorites.Add(entitlementId);
        }
        ServerPreference.Favorites = favorites;
    }

    // Applications still open on the server from an earlier visit.
    public bool ShouldShowResumptionPrompt() =>
        Preference.AppReconnectBehavior == ApplicationReconnectBehavior.ShowPrompt && ApplicationsLeftOpen().Any();

    public IList<IInstallationFileInfo> GetInstallationFileInfo() => installationFiles;

    // Signs in again after the idle timeout (as a re-authentication) and then reopens the applications it disconnected.
    public void GetStuffBack()
    {
        GetStuffBackConfirmed = true;
        EventAggregator.GetEvent<ServerUnlockingEvent>().Publish(this);
        Connect();
    }

    public void RequestRefreshLaunchItemList(bool silent)
    {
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
            entitlements.ForEach(e => e.CreateStartMenuShortcut());
        }
    }

    // The stand-in's applications have no file types to associate.
    public Task RegisterAppAssociationsAsync() => Task.CompletedTask;

    public Task UnregisterAppAssociationsAsync() => Task.CompletedTask;

    public bool StartFileInstallation(IList<string> installationIds)
    {
        if (!installationFiles.Any(f => installationIds.Contains(f.Id)))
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
        sessions.RemoveAll(s => Connection!.Sessions.All(b => b.Id != s.Id));
        if (GetStuffBackConfirmed)
        {
            idleDropped.Select(LookupEntitlement).OfType<Entitlement>().ToList().ForEach(e => Launch(e, null));
        }
        idleDropped.Clear();

        if (!subscribed)
        {
            subscribed = true;
            EventAggregator.GetEvent<OpenApplicationsEvent>().Subscribe(server =>
            {
                if (server == this)
                {
                    ApplicationsLeftOpen().Select(s => (Entitlement)LookupEntitlement(s.EntitlementId)).ToList().ForEach(e => Launch(e, null));
                }
            });
        }

        loggedInAt = lastActivity = DateTime.UtcNow;
        brokerWarned = idleWarned = idleTimedOut = false;
        var context = SynchronizationContext.Current;
        timeoutTimer ??= new Timer(_ =>
        {
            if (context is null)
            {
                CheckTimeouts(DateTime.UtcNow);
            }
            else
            {
                context.Post(_ => CheckTimeouts(DateTime.UtcNow), null);
            }
        }, null, 1000, 1000);

        if (ServerPreference.InstallShortcutEnabled)
        {
            if (Directory.Exists(ShortcutFolder))
            {
                UserConfirmedShortcutsInstall(true);
            }
            else
            {
                EventAggregator.GetEvent<ShortcutsInstallConfirmEvent>().Publish(this);
            }
        }

        EventAggregator.GetEvent<FileInstallInfoAllReadyEvent>().Publish(new FileInstallInfoAllReadyEventArgs());
    }

    // Logging out disconnects the sessions here (they stay open on the server).
    partial void OnLoggedOut() => sessions.ToList().ForEach(Disconnected);

    // The countdowns (the timer calls this each second): a warning once, then the timeout.
    internal void CheckTimeouts(DateTime now)
    {
        if (Connection?.IsLoggedIn != true)
        {
            timeoutTimer?.Dispose();
            timeoutTimer = null;
            return;
        }

        if (Connection.BrokerTimeoutMinutes is int brokerMinutes)
        {
            var left = loggedInAt.AddMinutes(brokerMinutes) - now;
            if (left <= TimeSpan.Zero)
            {
                timeoutTimer?.Dispose();
                timeoutTimer = null;
                EventAggregator.GetEvent<BrokerTimeoutEvent>().Publish(new BrokerTimeoutEventArgs { Server = this });
                return;
            }

            if (left <= TimeoutWarning && !brokerWarned)
            {
                brokerWarned = true;
                EventAggregator.GetEvent<BrokerSessionTimeoutWarningEvent>().Publish(new BrokerSessionTimeoutWarningEventArgs
                {
                    WarningTime = (int)left.TotalSeconds,
                    WarningMessage = $"Your session on {Name} is about to end.",
                });
            }
        }

        if (Connection.IdleTimeoutMinutes is int idleMinutes && !idleTimedOut)
        {
            var left = lastActivity.AddMinutes(idleMinutes) - now;
            if (left <= TimeSpan.Zero)
            {
                idleTimedOut = true;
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
            };
            item.Protocols.ForEach(p => entitlement.SupportedProtocols.Add(Enum.Parse<RemoteProtocol>(p, true)));
            entitlement.DefaultProtocol = entitlement.SupportedProtocols.FirstOrDefault();
            entitlements.Add(entitlement);
        }

        EventAggregator.GetEvent<EntitlementIconsReadyEvent>().Publish(this);
    }

    private IEnumerable<BrokerSession> ApplicationsLeftOpen() =>
        Connection?.IsLoggedIn == true
            ? Connection.Sessions.Where(b => LookupEntitlement(b.EntitlementId)?.IsApplication == true && sessions.All(s => s.Id != b.Id))
            : Enumerable.Empty<BrokerSession>();

    // With the protocol chosen for the desktop (or the applications) when the item offers it, else its default; a desktop
    // open with another protocol asks to be logged off first (SwitchProtocolEvent).
    private void Launch(Entitlement entitlement, IParametricPreference? parametric)
    {
        var desktop = entitlement.IsDesktop ? ServerPreference.GetDesktop(entitlement.Id) : null;
        var chosen = desktop != null ? desktop.Protocol ?? GlobalPreferredProtocol : parametric?.AppProtocol ?? ServerPreference.AppPreferredProtocol;
        var protocol = chosen is { } p && entitlement.SupportedProtocols.Contains(p) ? p : entitlement.DefaultProtocol;
        try
        {
            var open = Connection!.Sessions.FirstOrDefault(s => s.EntitlementId == entitlement.Id);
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

            var launched = Connection.Launch(entitlement.Id, protocol.ToString());
            sessions.RemoveAll(s => s.Id == launched.Id);
            var session = new Session(this, launched.Id, entitlement.Id)
            {
                IsDesktop = entitlement.IsDesktop,
                IsApplication = entitlement.IsApplication,
                IsFullscreen = desktop?.DesktopLayout <= DesktopLayout.FullScreen,
                AllowDisplayScaling = desktop?.AllowDisplayScaling == true,
            };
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
            end(session?.Id ?? Connection!.Sessions.FirstOrDefault(s => s.EntitlementId == entitlementId)?.Id ?? entitlementId);
        }
        catch (HorizonException e)
        {
            logger.For().Error("{entitlement}: {error}", entitlementId, e.Message);
            EventAggregator.GetEvent<ServerGeneralErrorEvent>().Publish(new ServerGeneralErrorEventArgs { Message = e.Message, Kind = ErrorTypes.KillSession });
        }

        if (session != null && Connection!.Sessions.All(s => s.Id != session.Id))
        {
            Disconnected(session);
        }
    }

    private void Disconnected(Session session)
    {
        sessions.Remove(session);
        EventAggregator.GetEvent<SessionDisconnectedEvent>().Publish(new SessionDisconnectedEventArgs { Session = session });
    }
}
