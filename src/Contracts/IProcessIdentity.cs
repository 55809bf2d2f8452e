namespace EvteTo.Horizon.Client.Contracts;

// Single instance: the first instance receives the arguments of the later ones.
public interface IProcessIdentity
{
    Task StartAsync(Action<string[]> onArguments);

    void Stop();
}
