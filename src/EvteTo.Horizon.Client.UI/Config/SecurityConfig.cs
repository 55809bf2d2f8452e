using EvteTo.Horizon.Client.SDK;
using Microsoft.Extensions.Logging;

namespace EvteTo.Horizon.Client.UI.Config;

public class SecurityConfig
{
    private readonly ILogger logger;

    public SecurityConfig(ILogger logger)
    {
        this.logger = logger;
    }

    public void InstallFIPSModule(bool enable)
    {
        HorizonClient.Current().EnableFIPSMode = enable;
        logger.LogInformation("FIPS mode is {state}.", enable ? "enabled" : "disabled");
    }

    // The process protection hooks belong to the native client; this build only records the call.
    public void InstallProtectionHooks()
    {
        logger.LogInformation("Protection hooks are not installed by this build.");
    }
}
