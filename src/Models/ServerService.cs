/*
 * Startup sends the SDK-wide certificate and codec settings, using a group policy when it is set
 * and the user's preference otherwise, then builds a Server for each saved server URI. Resolve is
 * the only place here that creates Server objects, and it reuses one per scheme and host. Connects
 * and disconnects are passed on as aggregator events. The logged-out subscription in the
 * constructor clears Current and replays the waiting connect. Failures and log-outs reported from
 * outside are forwarded to the Server they name.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.SDK;
using EvteTo.Horizon.Client.SdkExtensions;

namespace EvteTo.Horizon.Client.Models;

// The saved servers and the one the client works with (Current: the server being connected to or logged in). A
// connect request while another server is logged in waits for its log-out (asked first; CancelPendingActions drops it),
// and is made after the UI has handled the log-out (it goes to the server list; the new server's screens come next).
public partial class ServerService : IServerService
{
    private readonly IEventAggregator eventAggregator;
    private readonly IPreference preference;
    private readonly IGroupPolicies groupPolicies;
    private readonly ILogger logger;
    private readonly List<Server> servers = new();
    /// <summary>
    /// At most one connect can wait: a second request made while another server is still logged in
    /// replaces the first.
    /// </summary>
    private ServerConnectRequest? pendingConnect;

    public ServerService(ILogger logger, IEventAggregator eventAggregator, IPreference preference, IGroupPolicies groupPolicies)
    {
        this.eventAggregator = eventAggregator;
        this.preference = preference;
        this.groupPolicies = groupPolicies;
        this.logger = logger;
        // The waiting request is replayed whichever server logged out. It is cleared before
        // RequestConnect because that call can store it again if another server is still logged
        // in.
        eventAggregator.GetEvent<ServerLoggedOutEvent>().Subscribe(server =>
        {
            if (Current == server)
            {
                Current = null;
            }

            if (pendingConnect is { } request)
            {
                pendingConnect = null;
                RequestConnect(request);
            }
        }, ThreadOption.UIThread);
    }

    public IServer? Current { get; private set; }

    public bool IsBackground { get; set; }

    public void Startup()
    {
        var sdk = HorizonClient.Current();
        // Each setting uses the policy value when one is set (non-null) and the preference
        // otherwise; for example, with no AllowClientH264 policy, preference.BlastAllowH264 is
        // used.
        sdk.CertificateMode = (groupPolicies.CertificateVerification ?? preference.CertificateVerification).ToSdkCertificateMode();
        sdk.ProtocolCertificateMode = (groupPolicies.ProtocolCertCheckMode ?? preference.ProtocolCertCheckMode).ToSdkProtocolCertMode();
        sdk.AllowClientBlastCodec = groupPolicies.AllowClientBlastCodec ?? preference.BlastAllowBlastCodec;
        sdk.AllowClientH264 = groupPolicies.AllowClientH264 ?? preference.BlastAllowH264;
        sdk.AllowClientH264YUV444 = groupPolicies.AllowClientH264YUV444 ?? preference.BlastAllowH264YUV444;
        sdk.AllowClientHEVC = groupPolicies.AllowClientHEVC ?? preference.BlastAllowHEVC;
        sdk.AllowClientHEVCYUV444 = groupPolicies.AllowClientHEVCYUV444 ?? preference.BlastAllowHEVCYUV444;
        sdk.AllowClientHDR = groupPolicies.AllowClientHDR ?? preference.BlastAllowHDR;
        sdk.AllowClientAV1 = groupPolicies.AllowClientAV1 ?? preference.BlastAllowAV1;
        sdk.BlastAllowProxy = groupPolicies.BlastConnectThroughProxy ?? preference.BlastThroughProxy;
        // Resolve creates and registers each saved server, so saved URIs that match by scheme and
        // host end up as one Server.
        foreach (var serverPreference in preference.Servers)
        {
            Resolve(serverPreference.Uri);
        }

        logger.For().Info("{count} saved servers.", servers.Count);
    }

    public bool Shutdown(bool force = false)
    {
        // Only Current's sessions are checked, and a null Current counts as none. False means the
        // window is hidden and the process keeps running, while force always quits.
        if (!force && Current?.MeaningfulSessions.Any() == true)
        {
            logger.For().Info("Sessions remain, the client keeps running in the background.");
            IsBackground = true;
            eventAggregator.GetEvent<ClientHideEvent>().Publish();
            return false;
        }

        eventAggregator.GetEvent<ClientQuitEvent>().Publish();
        return true;
    }

    public IServer Resolve(Uri uri)
    {
        // Scheme, host and port are compared ignoring case, so two URIs that differ only in path
        // or letter case resolve to the same Server.
        var server = servers.FirstOrDefault(s => Uri.Compare(s.Uri, uri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0);
        if (server is null)
        {
            // The new server is given its saved preference object; nothing is written to the
            // preferences here.
            server = new Server(uri, preference.GetServer(uri), preference, eventAggregator, logger);
            servers.Add(server);
        }

        return server;
    }

    public void DeleteServer(IServer server)
    {
        // The cast assumes a Server made by Resolve. Both the list entry and the saved preference
        // are removed.
        servers.Remove((Server)server);
        preference.RemoveServer(server.Uri);
    }

    public void RequestConnect(ServerConnectRequest request)
    {
        var server = (Server)request.Server;
        // There are three cases. If another server is logged in, the request waits for its
        // log-out. If the requested server is already logged in, its entitlement list is shown.
        // Otherwise the requested server becomes Current and connects.
        if (Current is { IsLoggedIn: true } current && current != server)
        {
            pendingConnect = request;
            RequestDisconnect(current, false);
        }
        else if (server.IsLoggedIn)
        {
            eventAggregator.GetEvent<ShowEntitlementsEvent>().Publish(server);
        }
        else
        {
            // Current is set before Connect, so the events raised while connecting and the later
            // Cancelled call find this server.
            Current = server;
            eventAggregator.GetEvent<ServerConnectingEvent>().Publish(server);
            server.Connect();
        }
    }

    /// <summary>
    /// The log-out is only requested here; it is completed when the logged-out event arrives. A
    /// server switch passes false for signOut.
    /// </summary>
    public void RequestDisconnect(IServer server, bool signOut) =>
        eventAggregator.GetEvent<ServerDisconnectRequestEvent>().Publish(new ServerDisconnectRequestEventArgs { Server = server, SignOut = signOut });

    public void CancelPendingActions() => pendingConnect = null;

    /// <summary>
    /// This does nothing when no server is current.
    /// </summary>
    public void Cancelled() => Current?.Disconnect();

    public void ConnectionFailed(IServer server, string message) => ((Server)server).ConnectionFailed(message);

    public void AuthenticationFailed(IServer server, string message) => ((Server)server).AuthenticationFailed(message);

    public void LoggedOut(IServer server) => ((Server)server).LoggedOut();
}
