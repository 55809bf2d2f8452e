/*
 * Collects the user name, password and domain for a Windows password screen. On navigation the
 * domain is prefilled from the group policy, else the server's parametric preference, else the
 * last domain used on that server. Submit saves a non-empty domain as that last domain, then sends
 * all three values. Login is gated by the user name alone; the password is not checked here.
 */
using System.Security;
using Prism.Events;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// Screen "WindowsPassword": user name, password and domain.
public class WindowsPasswordAuthViewModel : AuthenticationScreenViewModel
{
    private SecureString password;
    private string domain;

    public WindowsPasswordAuthViewModel(IEventAggregator eventAggregator, IGroupPolicies groupPolicies)
        : base(eventAggregator, groupPolicies)
    {
    }

    public SecureString Password
    {
        get => password;
        set => SetProperty(ref password, value);
    }

    public IList<string> Domains => screen?.GetValue<IList<string>>("@domains");

    public string Domain
    {
        get => domain;
        set => SetProperty(ref domain, value);
    }

    protected override bool CanLogin() => !string.IsNullOrEmpty(Username);

    protected override void Submit(IServer server)
    {
        if (!string.IsNullOrEmpty(Domain))
        {
            server.ServerPreference.LastDomain = Domain;
        }

        server.SubmitWindowsPassword(Username, Password, Domain);
    }

    protected override void ClearSecrets()
    {
        Clear(ref password);
        RaisePropertyChanged(nameof(Password));
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
        base.OnNavigatedTo(navigationContext);

        Domain = groupPolicies.DomainName ?? screen.Server.ParametricPreference?.DomainName ?? screen.Server.ServerPreference.LastDomain;
        // Domains has no backing field or setter, so views must be told by hand to re-read it for
        // the new screen.
        RaisePropertyChanged(nameof(Domains));
    }
}
