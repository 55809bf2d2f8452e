// Stand-in for Prism.Wpf (not served here): regions are ContentControls marked with RegionManager.RegionName;
// navigation shows the view registered under the target name, reusing one of the region's views when it agrees.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions;

public class RegionManager : IRegionManager, IRegionCollection
{
    /// <summary>
    /// One static set of regions serves every RegionManager instance here, whereas Prism keeps a
    /// region collection per manager.
    /// </summary>
    private static readonly Dictionary<string, Region> regions = new();

    public static readonly DependencyProperty RegionNameProperty =
        DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                                            new PropertyMetadata(null, OnRegionNameChanged));

    public static string GetRegionName(DependencyObject regionTarget) => regionTarget?.GetValue(RegionNameProperty) as string;

    public static void SetRegionName(DependencyObject regionTarget, string regionName) =>
        regionTarget.SetValue(RegionNameProperty, regionName);

    private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a ContentControl becomes a region here, while Prism's default adapters also take
        // ItemsControl and Selector hosts.
        if (d is ContentControl host && e.NewValue is string name)
        {
            // A repeated name silently replaces the earlier region, whereas Prism throws when a
            // region name is already registered.
            regions[name] = new Region(name, host);
        }
    }

    public IRegionCollection Regions => this;

    IRegion IRegionCollection.this[string regionName] =>
        regions.TryGetValue(regionName, out var region) ? region : throw new KeyNotFoundException(regionName);

    bool IRegionCollection.ContainsRegionWithName(string regionName) => regions.ContainsKey(regionName);

    public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null)
    {
        if (regions.TryGetValue(regionName, out var region))
        {
            region.Navigate(source, navigationParameters ?? new NavigationParameters(), true);
        }
    }

    private class Region : IRegion, IRegionNavigationService
    {
        private readonly ContentControl host;
        private readonly List<object> views = new();
        private readonly RegionNavigationJournal journal;

        public Region(string name, ContentControl host)
        {
            Name = name;
            this.host = host;
            journal = new RegionNavigationJournal((target, parameters) => Navigate(target, parameters, false));
        }

        public string Name { get; }

        public IEnumerable<object> ActiveViews => host.Content is { } view ? new[] { view } : Array.Empty<object>();

        public IRegionNavigationJournal Journal => journal;

        public bool Navigate(string target, NavigationParameters parameters, bool record)
        {
            var context = new NavigationContext(this, new Uri(target, UriKind.RelativeOrAbsolute), parameters);
            try
            {
                if (host.Content is { } oldView)
                {
                    MvvmHelpers.ViewAndViewModelAction<INavigationAware>(oldView, n => n.OnNavigatedFrom(context));
                }

                var view = LoadView(target, context);
                host.Content = view;
                if (record)
                {
                    journal.RecordNavigation(target, parameters);
                }

                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, n => n.OnNavigatedTo(context));
                return true;
            }
            catch (Exception e)
            {
                // Prism reports a failed navigation to the (absent) callback and keeps the region as it is.
                Trace.TraceError($"Navigation of region {Name} to {target} failed: {e}");
                return false;
            }
        }

        private object LoadView(string target, NavigationContext context)
        {
            var container = ContainerLocator.Container;
            var viewType = (container as IContainerInfo)?.GetRegistrationType(target);
            foreach (var candidate in views.Where(v => v.GetType() == viewType || v.GetType().Name == target))
            {
                var isTarget = true;
                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(candidate, n => isTarget &= n.IsNavigationTarget(context));
                if (isTarget)
                {
                    return candidate;
                }
            }

            var view = container.Resolve(typeof(object), target);
            ViewModelLocator.AutoWireViewModel(view);
            views.Add(view);
            return view;
        }
    }
}
