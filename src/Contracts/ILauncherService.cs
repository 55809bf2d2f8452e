namespace EvteTo.Horizon.Client.Contracts;

// Declared in Contracts (not UI.Contracts): LauncherService.cs imports only this one.
public interface ILauncherService
{
    void Launch(string cmd);
}
