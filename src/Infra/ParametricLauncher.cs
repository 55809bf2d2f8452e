using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Infra;

// Runs a command line or a URI: connect, log in, launch. Parsing and running them is a later issue.
public class ParametricLauncher : IParametricLauncher
{
    private readonly IApplication app;
    private readonly IServerService serverService;
    private readonly IEventAggregator eventAggregator;

    public ParametricLauncher(IApplication app, IServerService serverService, IEventAggregator eventAggregator)
    {
        this.app = app;
        this.serverService = serverService;
        this.eventAggregator = eventAggregator;
    }

    public IParametricPreference Invoke(string[] args, bool initializeMode = false, bool sendImmediately = true) =>
        throw new NotImplementedException("Command-line and URI launching is not written yet.");
}
