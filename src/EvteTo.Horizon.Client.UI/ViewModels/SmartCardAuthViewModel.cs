/*
 * Collects the smart card PIN for an authentication or re-authentication screen. The base class's
 * login flow then hands the PIN to the server together with the user name.
 */
using System.Security;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// Screens "SmartCardAuth" and "SmartCardReAuth": the smart card PIN.
public class SmartCardAuthViewModel : AuthenticationScreenViewModel
{
    private SecureString pin;

    public SmartCardAuthViewModel(IEventAggregator eventAggregator, IGroupPolicies groupPolicies)
        : base(eventAggregator, groupPolicies)
    {
    }

    public SecureString Pin
    {
        get => pin;
        set
        {
            SetProperty(ref pin, value);
            // Login is enabled only while the PIN has at least one character, and a null PIN
            // counts as empty, so every new PIN re-evaluates the command.
            LoginCommand.RaiseCanExecuteChanged();
        }
    }

    protected override bool CanLogin() => Pin?.Length > 0;

    protected override void Submit(IServer server) => server.SubmitSmartCardPin(Username, Pin);

    protected override void ClearSecrets()
    {
        Clear(ref pin);
        RaisePropertyChanged(nameof(Pin));
    }
}
