namespace EvteTo.Horizon.Client.Contracts;

// Checks for, downloads and installs new client versions.
public interface IAutoUpdateService
{
    bool AutoCheckForUpdate { get; }

    bool AutoUpdateMessagePopUp { get; }

    INewVersionInfo? NewVersion { get; }

    void Startup(string? autoUpdateUrl);

    void Shutdown();

    void CheckForUpdates();

    string GetFormattedVersion();

    void Download();

    void Abort();
}
