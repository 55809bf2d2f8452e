/*
 * The connect command is enabled once the typed address is not blank. Connecting turns the address
 * into an https URI, resolves the server for it through the server service, and asks that service
 * to connect. Cancel only publishes NewServerCancelledEvent, and each navigation here empties the
 * address.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// Enter a server address and connect to it, or cancel back to the server list.
internal class NewServerViewModel : BindableBase, INavigationAware
{
    private readonly IServerService serverService;
    private readonly IEventAggregator eventAggregator;
    private DelegateCommand connectCommand;
    private DelegateCommand cancelCommand;
    private string address;

    public NewServerViewModel(IServerService serverService, IEventAggregator eventAggregator)
    {
        this.serverService = serverService;
        this.eventAggregator = eventAggregator;
    }

    public string Address
    {
        get => address;
        set
        {
            SetProperty(ref address, value);
            ConnectCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// An address of only whitespace, such as "  ", keeps the command disabled.
    /// </summary>
    public DelegateCommand ConnectCommand => connectCommand ??= new DelegateCommand(Connect, () => !string.IsNullOrWhiteSpace(Address));

    public DelegateCommand CancelCommand => cancelCommand ??= new DelegateCommand(() => eventAggregator.GetEvent<NewServerCancelledEvent>().Publish());

    private void Connect()
    {
        var uri = Address.BuildHttpsUri();
        // An address BuildHttpsUri cannot turn into a URI is dropped silently: no error is shown
        // and the text stays as typed.
        if (uri == null)
        {
            return;
        }

        var server = serverService.Resolve(uri);
        serverService.RequestConnect(new ServerConnectRequest(server, serverService));
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Going through the setter also disables the connect command again.
        Address = null;
    }
}
