using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Contracts;

// The known servers and the one the client works with.
public interface IServerService
{
    IServer? Current { get; }

    bool IsBackground { get; set; }

    void Startup();

    // False while sessions remain and force is not set.
    bool Shutdown(bool force = false);

    IServer Resolve(Uri uri);

    void DeleteServer(IServer server);

    void RequestConnect(ServerConnectRequest request);

    void RequestDisconnect(IServer server, bool signOut);

    void RequestEntitlementAction(EntitlementLaunchRequest request);

    void CancelPendingActions();

    void Cancelled();

    void ConnectionFailed(IServer server, string message);

    void AuthenticationFailed(IServer server, string message);

    void LoggedOut(IServer server);

    void EntitlementLaunching(IServer server, IEntitlement entitlement);

    void SessionConnected(IServer server);

    void GrabLastLaunchedDesktop();
}
