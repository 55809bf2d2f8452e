/*
 * Derived screens supply CanLogin, Submit and ClearSecrets. This base reads the authentication
 * screen from the navigation parameters and fills the user name, lock and error from it. The login
 * command publishes ServerConnectingEvent before calling Submit with the screen's server, and then
 * clears the secrets either way.
 */
using System.Security;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// What the smart card and Windows password screens share: the screen from the navigation, the server shown,
// the user name, the error, submit (ServerConnectingEvent, then the screen's Submit call) and cancel.
public abstract class AuthenticationScreenViewModel : BindableBase, INavigationAware
{
    protected readonly IEventAggregator eventAggregator;
    protected readonly IGroupPolicies groupPolicies;
    /// <summary>
    /// Null until OnNavigatedTo. Members that can run before then check for null.
    /// </summary>
    protected IAuthenticationScreen screen;
    private DelegateCommand loginCommand;
    private DelegateCommand cancelCommand;
    private string username;
    private string error;
    private bool isUserLocked;

    protected AuthenticationScreenViewModel(IEventAggregator eventAggregator, IGroupPolicies groupPolicies)
    {
        this.eventAggregator = eventAggregator;
        this.groupPolicies = groupPolicies;
    }

    /// <summary>
    /// Null while no screen has been set.
    /// </summary>
    public string ServerUrl => screen?.Server.Uri.ToString();

    public bool IsHideServerInfo => screen?.Server?.IsHideServerInfo == true;

    public string ErrorFooterText => groupPolicies.ErrorFooterText;

    public string Error
    {
        get => error;
        set => SetProperty(ref error, value);
    }

    public string Username
    {
        get => username;
        set
        {
            SetProperty(ref username, value);
            // Re-evaluates CanLogin, whose result in a derived screen can depend on the user name.
            LoginCommand.RaiseCanExecuteChanged();
        }
    }

    public bool IsUserLocked
    {
        get => isUserLocked;
        set => SetProperty(ref isUserLocked, value);
    }

    public DelegateCommand LoginCommand => loginCommand ??= new DelegateCommand(Login, CanLogin);

    /// <summary>
    /// Passes the screen's re-authentication flag to CancelLogin. It does nothing before a screen
    /// arrives.
    /// </summary>
    public DelegateCommand CancelCommand => cancelCommand ??= new DelegateCommand(() => screen?.Server.CancelLogin(screen.IsReAuthentication));

    protected abstract bool CanLogin();

    protected abstract void Submit(IServer server);

    protected abstract void ClearSecrets();

    private void Login()
    {
        if (screen != null)
        {
            eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
            Submit(screen.Server);
        }

        // Runs even with no screen, so secrets are cleared after every login attempt.
        ResetSecrets();
    }

    private void ResetSecrets()
    {
        ClearSecrets();
        LoginCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Clears the secret's contents before dropping the reference, so the caller's field ends null.
    /// A null secret stays null.
    /// </summary>
    protected static void Clear(ref SecureString secret)
    {
        secret?.Clear();
        secret = null;
    }

    public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public virtual void OnNavigatedTo(NavigationContext navigationContext)
    {
        screen = navigationContext.Parameters.GetValue<IAuthenticationScreen>(Keys.Screen);
        // The screen values "@userreadonly" and "@user" give the lock and the default name. A user
        // name from the server's parametric preference takes precedence over "@user".
        IsUserLocked = screen.GetValue<bool>("@userreadonly");
        Username = screen.Server.ParametricPreference?.UserName ?? screen.GetValue<string>("@user");
        Error = screen.Error;
        // Drops secrets left from an earlier screen and refreshes the login command's enabled
        // state.
        ResetSecrets();

        // These two are computed from the screen and raise no change themselves, so they are
        // raised by hand after it changes.
        RaisePropertyChanged(nameof(ServerUrl));
        RaisePropertyChanged(nameof(IsHideServerInfo));
    }
}
