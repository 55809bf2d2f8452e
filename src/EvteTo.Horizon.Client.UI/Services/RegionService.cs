using Prism.Regions;
using EvteTo.Horizon.Client.UI.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

// Navigation in the named regions through Prism. A navigation asked for before its region exists waits
// until SetReady, which then shows it (or the given view when nothing is shown yet).
public class RegionService : IRegionService
{
    private readonly IRegionManager regionManager;
    private readonly Dictionary<string, (string View, NavigationParameters? Parameters)> pending = new();

    public RegionService(IRegionManager regionManager)
    {
        this.regionManager = regionManager;
    }

    public void SetReady(string regionName, string viewName)
    {
        if (pending.Remove(regionName, out var request))
        {
            NavigateTo(request.View, regionName, request.Parameters);
        }
        else if (!IsRegionReady(regionName) || !regionManager.Regions[regionName].ActiveViews.Any())
        {
            NavigateTo(viewName, regionName);
        }
    }

    public bool IsActiveView(string regionName, string viewName)
    {
        return IsRegionReady(regionName)
            && regionManager.Regions[regionName].ActiveViews.Any(v => v.GetType().Name == viewName);
    }

    public void NavigateTo(string viewName, string regionName, NavigationParameters? parameters = null)
    {
        if (!IsRegionReady(regionName))
        {
            pending[regionName] = (viewName, parameters);
            return;
        }

        // A newer navigation supersedes one still waiting for SetReady.
        pending.Remove(regionName);
        regionManager.RequestNavigate(regionName, viewName, parameters ?? new NavigationParameters());
    }

    private bool IsRegionReady(string regionName) => regionManager.Regions.ContainsRegionWithName(regionName);
}
