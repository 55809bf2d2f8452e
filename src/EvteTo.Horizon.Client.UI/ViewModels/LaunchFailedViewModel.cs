/*
 * Shows the error text passed as "message" in the navigation parameters. On OK, it publishes
 * EntitlementLaunchCancelledEvent with the server from those parameters, leaving the way back to
 * the event's subscribers.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// The launch error ("message") and back to the server's entitlements.
internal class LaunchFailedViewModel : BindableBase, INavigationAware
{
    private readonly IEventAggregator eventAggregator;
    private DelegateCommand okCommand;
    /// <summary>
    /// Set only in OnNavigatedTo, so OK pressed before any navigation publishes null.
    /// </summary>
    private IServer server;
    private string error;

    public LaunchFailedViewModel(IEventAggregator eventAggregator)
    {
        this.eventAggregator = eventAggregator;
    }

    public string Error
    {
        get => error;
        set => SetProperty(ref error, value);
    }

    public DelegateCommand OkCommand => okCommand ??= new DelegateCommand(() => eventAggregator.GetEvent<EntitlementLaunchCancelledEvent>().Publish(server));

    /// <summary>
    /// Always true, so Prism reuses this one instance for every navigation, and each new error
    /// replaces the last.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        server = navigationContext.Parameters.GetValue<IServer>(Keys.Server);
        Error = navigationContext.Parameters.GetValue<string>("message");
    }
}
