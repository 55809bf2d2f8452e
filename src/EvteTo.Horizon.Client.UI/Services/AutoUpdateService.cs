using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.Services;

// Skeleton: the settings are live (policy over preference); checking and downloading are a later issue's.
public class AutoUpdateService : IAutoUpdateService
{
    private readonly IGroupPolicies groupPolicies;
    private readonly IPreference preference;

    public AutoUpdateService(IGroupPolicies groupPolicies, IPreference preference)
    {
        this.groupPolicies = groupPolicies;
        this.preference = preference;
    }

    public INewVersionInfo? NewVersion { get; private set; }

    public bool AutoCheckForUpdate => groupPolicies.AutoCheckForUpdate ?? preference.AutoCheckForUpdate;

    public bool AutoUpdateMessagePopUp => groupPolicies.AutoUpdateMessagePopUp ?? preference.AutoUpdateMessagePopUp;

    public void Startup(string? autoUpdateUrl)
    {
    }

    public void Shutdown()
    {
        Abort();
    }

    public string GetFormattedVersion()
    {
        return NewVersion is null ? string.Empty : $"{NewVersion.BuildVersion}-{NewVersion.BuildNumber}";
    }

    public void CheckForUpdates() => throw new NotImplementedException("Checking for updates is not written yet.");

    public void Download() => throw new NotImplementedException("Downloading updates is not written yet.");

    public void Abort()
    {
    }
}
