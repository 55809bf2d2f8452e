using Microsoft.Extensions.Logging;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Models;

// The saved servers and the one the client works with. The connect, authenticate, launch and log-out state machine
// (through the SDK, publishing the server events) is a later issue.
public partial class ServerService : IServerService
{
    private readonly IEventAggregator eventAggregator;
    private readonly IPreference preference;
    private readonly ILogger logger;
    private readonly List<Server> servers = new();

    public ServerService(IApplication app, IEventAggregator eventAggregator, IPreference preference)
    {
        this.eventAggregator = eventAggregator;
        this.preference = preference;
        logger = app.GetLogger<ServerService>();
    }

    public IServer? Current { get; private set; }

    public bool IsBackground { get; set; }

    public void Startup()
    {
        foreach (var serverPreference in preference.Servers)
        {
            Resolve(serverPreference.Uri);
        }

        logger.For().Info("{count} saved servers.", servers.Count);
    }

    public bool Shutdown(bool force = false)
    {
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
        var server = servers.FirstOrDefault(s => Uri.Compare(s.Uri, uri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0);
        if (server is null)
        {
            server = new Server(uri, preference.GetServer(uri), preference);
            servers.Add(server);
        }

        return server;
    }

    public void DeleteServer(IServer server)
    {
        servers.Remove((Server)server);
        preference.RemoveServer(server.Uri);
    }

    public void RequestConnect(ServerConnectRequest request) => throw new NotImplementedException();

    public void RequestDisconnect(IServer server, bool signOut) => throw new NotImplementedException();

    public void CancelPendingActions() => throw new NotImplementedException();

    public void Cancelled() => throw new NotImplementedException();

    public void ConnectionFailed(IServer server, string message) => throw new NotImplementedException();

    public void AuthenticationFailed(IServer server, string message) => throw new NotImplementedException();

    public void LoggedOut(IServer server) => throw new NotImplementedException();
}
