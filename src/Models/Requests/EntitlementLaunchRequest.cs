using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Models.Requests;

// A request to launch a desktop or application (Entitlement is its id), handed to RequestEntitlementAction.
public class EntitlementLaunchRequest(IServerService serverService)
{
    public IServerService ServerService { get; } = serverService;
    public string Entitlement { get; set; }
    public IParametricPreference? ParametricPreference { get; set; }
}
