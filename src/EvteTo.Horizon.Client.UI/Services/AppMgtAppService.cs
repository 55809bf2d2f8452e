using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.UI.Services;

// App management mode (the command line's install-shortcuts-then-quit option): connects and signs in as the
// non-interactive mode does, installs the server's shortcuts (the command line stands for the user's yes) and quits.
internal class AppMgtAppService : NonInteractiveAppService
{
    public AppMgtAppService(IApplication app, IClientService clientService, IServerService serverService)
        : base(app, clientService, serverService)
    {
    }

    public override void OnServerLoaded(IServer server)
    {
        Logger.For().Info("Installing the shortcuts of {server}.", server.Uri);
        server.UserConfirmedShortcutsInstall(true);
        Shutdown();
    }
}
