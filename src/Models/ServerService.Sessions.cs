using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Models;

// Launching desktops and applications and following their sessions.
public partial class ServerService
{
    public void RequestEntitlementAction(EntitlementLaunchRequest request) => throw new NotImplementedException();

    public void EntitlementLaunching(IServer server, IEntitlement entitlement) => throw new NotImplementedException();

    public void SessionConnected(IServer server) => throw new NotImplementedException();

    public void GrabLastLaunchedDesktop() => throw new NotImplementedException();
}
