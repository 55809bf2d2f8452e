using Microsoft.Extensions.Logging;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

// Non-interactive mode. Skeleton: the mode's job is a later issue's.
internal class NonInteractiveAppService : BaseApplicationService
{
    private readonly ILogger logger;

    public NonInteractiveAppService(IApplication app, IClientService clientService, IServerService serverService)
        : base(app, clientService, serverService)
    {
        logger = app.GetLogger<NonInteractiveAppService>();
    }

    protected override ILogger Logger => logger;

    public override void Startup() => throw new NotImplementedException("The non-interactive mode is not written yet.");

    public override void Shutdown() => OnClientQuit();
}
