using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Models.Requests;

// A request to connect to a server, handed to IServerService.RequestConnect.
public class ServerConnectRequest(IServer server, IServerService serverService)
{
    public IServer Server { get; } = server;
    public IServerService ServerService { get; } = serverService;
}
