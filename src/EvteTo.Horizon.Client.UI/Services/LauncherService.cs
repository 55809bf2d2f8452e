/*
 * Launches a command by passing it to the OpenUri extension with alwaysConfirmed set true.
 */
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Extensions;
namespace EvteTo.Horizon.Client.UI.Services;

public class LauncherService : ILauncherService
{
    public void Launch(string cmd)
    {
        cmd.OpenUri(alwaysConfirmed: true);
    }
}
