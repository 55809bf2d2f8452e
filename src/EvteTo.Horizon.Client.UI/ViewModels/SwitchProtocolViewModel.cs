using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// The desktop is open with another protocol: it must be logged off before connecting with the chosen one.
public class SwitchProtocolViewModel : BindableBase
{
    private readonly string entitlementId;
    private readonly IServer server;
    private DelegateCommand logoffCommand;

    public SwitchProtocolViewModel(string entitlementId, RemoteProtocol existingProtocol, IServer server)
    {
        this.entitlementId = entitlementId;
        this.server = server;
        ExistingProtocol = existingProtocol;
    }

    public RemoteProtocol ExistingProtocol { get; }

    public ICommand LogoffCommand => logoffCommand ??= new DelegateCommand(() => server.LogoffDesktop(entitlementId));
}
