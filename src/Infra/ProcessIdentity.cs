using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// Would hand the arguments of a later instance to the running one. Nothing in this program sends them (a later
// instance starts on its own unless the single-instance policy stops it), so there is nothing to receive.
public class ProcessIdentity : IProcessIdentity
{
    public Task StartAsync(Action<string[]> onArguments) => Task.CompletedTask;

    public void Stop()
    {
    }
}
