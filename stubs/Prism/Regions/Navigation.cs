// Stand-in for Prism.Wpf (not served here): the WPF-free navigation types this project calls, written from its callers.
using Prism.Common;

namespace Prism.Regions;

public class NavigationParameters : ParametersBase
{
}

public class NavigationContext
{
    public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters = null)
    {
        NavigationService = navigationService;
        // The uri is dropped here, while Prism keeps it as Uri and adds its query-string pairs to
        // Parameters.
        Parameters = navigationParameters ?? new NavigationParameters();
    }

    public IRegionNavigationService NavigationService { get; }

    public NavigationParameters Parameters { get; }
}

public interface INavigationAware
{
    bool IsNavigationTarget(NavigationContext navigationContext);

    void OnNavigatedTo(NavigationContext navigationContext);

    void OnNavigatedFrom(NavigationContext navigationContext);
}

public interface IRegionNavigationService
{
    IRegionNavigationJournal Journal { get; }
}

public interface IRegionNavigationJournal
{
    void GoBack();
}

public interface IRegion
{
    IEnumerable<object> ActiveViews { get; }
}

public interface IRegionCollection
{
    IRegion this[string regionName] { get; }

    bool ContainsRegionWithName(string regionName);
}

public interface IRegionManager
{
    IRegionCollection Regions { get; }

    void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null);
}

// Back history of a region: each entry is a target name and its parameters; going back navigates without recording.
public class RegionNavigationJournal : IRegionNavigationJournal
{
    private readonly Stack<(string Target, NavigationParameters Parameters)> backStack = new();
    private readonly Func<string, NavigationParameters, bool> navigate;
    private (string Target, NavigationParameters Parameters)? current;

    public RegionNavigationJournal(Func<string, NavigationParameters, bool> navigate)
    {
        this.navigate = navigate;
    }

    public void RecordNavigation(string target, NavigationParameters parameters)
    {
        if (current is { } entry)
        {
            backStack.Push(entry);
        }

        current = (target, parameters);
    }

    public void GoBack()
    {
        if (backStack.Count > 0 && navigate(backStack.Peek().Target, backStack.Peek().Parameters))
        {
            // Prism would also push the entry being left onto a forward stack, and no forward
            // history is kept here.
            current = backStack.Pop();
        }
    }
}
