/*
 * Navigation in Prism regions by view name. SetReady reports that a region now exists and names
 * the view to show there by default.
 */
using Prism.Regions;

namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IRegionService
{
    void SetReady(string regionName, string viewName);

    bool IsActiveView(string regionName, string viewName);

    void NavigateTo(string viewName, string regionName, NavigationParameters? parameters = null);
}
