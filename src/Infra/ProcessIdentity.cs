using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.Infra;

// Hands the arguments of a later instance to the running one. Listening for them is a later issue: the task fails.
public class ProcessIdentity : IProcessIdentity
{
    public Task StartAsync(Action<string[]> onArguments) =>
        Task.FromException(new NotImplementedException("Receiving arguments from another instance is not written yet."));

    public void Stop()
    {
    }
}
