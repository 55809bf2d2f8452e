using Microsoft.Extensions.Logging;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

// App management mode (install shortcuts then quit). Skeleton: the mode's job is a later issue's.
internal class AppMgtAppService : BaseApplicationService
{
    private readonly ILogger logger;

    public AppMgtAppService(IApplication app, IClientService clientService, IServerService serverService)
        : base(app, clientService, serverService)
    {
        logger = app.GetLogger<AppMgtAppService>();
    }

    protected override ILogger Logger => logger;

    public override void Startup() => throw new NotImplementedException("The app management mode is not written yet.");

    public override void Shutdown() => OnClientQuit();
}
