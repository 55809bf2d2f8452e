/*
 * Runs the RSA SecurID passcode sign-in screen. OnNavigatedTo copies the screen's data into
 * bindable properties in a fixed order: the username from several sources, a cleared passcode, the
 * error, the logo flag, and then the header and labels through SetAuthHeadAndLabels. Login
 * publishes a connecting event, submits the username and passcode to the server, and wipes the
 * passcode. Group policies supply the error footer text, fallback labels and whether the last RSA
 * user may be prefilled.
 */
using System;
using System.Security;
using System.Windows.Media;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.SDK;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class SecurIdPasscodeAuthViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator eventAggregator;

        private IApplicationResources applicationResources;

        private DelegateCommand loginCommand;
        private IAuthenticationScreen screen;
        private string username;
        private string authHeader;
        private string usernameLabel;
        private string passcodeLabel;
        private IGroupPolicies groupPolicies;

        private DelegateCommand cancelCommand;

        private SecureString passcode;
        private string error;
        private bool isRsaLogoVisible;

        private bool isUserLocked;

        private bool isErrorFooterVisible;

        public string ServerUrl => screen?.Server.Uri.ToString();

        public bool IsHideServerInfo => screen?.Server?.IsHideServerInfo == true;

        public CertificateState ServerTrustState => screen?.Server.ServerTrustState ?? default;

        /// <summary>
        /// The footer shows only when both the policy footer text and the new error are non-empty.
        /// The flag is computed from the incoming value before that value is stored, so both change
        /// together.
        /// </summary>
        public string Error
        {
            get => error;
            set
            {
                IsErrorFooterVisible = !string.IsNullOrEmpty(ErrorFooterText) && !string.IsNullOrEmpty(value);
                SetProperty(ref error, value);
            }
        }

        public string ErrorFooterText => groupPolicies.ErrorFooterText;

        public bool IsErrorFooterVisible
        {
            get => isErrorFooterVisible;
            set => SetProperty(ref isErrorFooterVisible, value);
        }

        /// <summary>
        /// Setting the name re-evaluates LoginCommand, because CanLogin depends only on it.
        /// </summary>
        public string Username
        {
            get => username;
            set
            {
                SetProperty(ref username, value);
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsUserLocked
        {
            get => isUserLocked;
            set => SetProperty(ref isUserLocked, value);
        }

        /// <summary>
        /// Passcode changes do not touch LoginCommand; the username alone enables the command.
        /// </summary>
        public SecureString Passcode
        {
            get => passcode;
            set => SetProperty(ref passcode, value);
        }

        public string AuthHeader
        {
            get => authHeader;
            private set => SetProperty(ref authHeader, value);
        }

        public string UsernameLabel
        {
            get => usernameLabel;
            private set => SetProperty(ref usernameLabel, value);
        }

        public string PasscodeLabel
        {
            get => passcodeLabel;
            set => SetProperty(ref passcodeLabel, value);
        }

        public bool IsRsaLogoVisible
        {
            get => isRsaLogoVisible;
            set => SetProperty(ref isRsaLogoVisible, value);
        }

        public Geometry Image => applicationResources.Lookup<Geometry>("RsaLogo/2px");

        public DelegateCommand LoginCommand => loginCommand ?? (loginCommand = new DelegateCommand(Login, CanLogin));

        public DelegateCommand CancelCommand => cancelCommand ?? (cancelCommand = new DelegateCommand(() => { screen.Server.CancelLogin(screen.IsReAuthentication); }));

        private void Login()
        {
            if (screen != null)
            {
                eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
                screen.Server.SubmitSecurIdPasscode(Username, Passcode);
            }

            // The wipe runs after the submit call and also when no screen is set, so the passcode
            // does not stay in the field after a login attempt.
            Passcode?.Clear();
            Passcode = null;
        }

        private bool CanLogin()
        {
            return !string.IsNullOrEmpty(Username);
        }

        /// <summary>
        /// Screen labels take priority, but only as a pair: if either screen label is set, the
        /// group policy labels and header are ignored. Example: with both screen labels empty and
        /// an empty policy header, the result is the policy labels, the screen header as fallback,
        /// and built-in resource text for any label still empty.
        /// </summary>
        private void SetAuthHeadAndLabels()
        {
            var usernameLabel = screen.GetValue<string>("@usernameLabel");
            var passcodeLabel = screen.GetValue<string>("@passcodeLabel");
            var authHeader = screen.GetValue<string>("@authHeader");

            if (string.IsNullOrEmpty(usernameLabel) && string.IsNullOrEmpty(passcodeLabel))
            {
                usernameLabel = groupPolicies.UsernameLabel;
                passcodeLabel = groupPolicies.PasscodeLabel;
                authHeader = groupPolicies.AuthHeader;
            }

            if (string.IsNullOrEmpty(authHeader))
            {
                authHeader = screen.GetValue<string>("@authHeader");
            }

            if (string.IsNullOrEmpty(usernameLabel))
            {
                usernameLabel = Resources.UsernameLabel_Text;
            }

            if (string.IsNullOrEmpty(passcodeLabel))
            {
                passcodeLabel = Resources.PasscodeLabel_Text;
            }

            UsernameLabel = usernameLabel;
            PasscodeLabel = passcodeLabel;
            AuthHeader = authHeader;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Only screens named SecurIdPasscode reuse this instance; any other name gets a new
            // view.
            return navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen")?.Name == "SecurIdPasscode";
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            screen = navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen");
            IsUserLocked = screen.GetValue<bool>("@userreadonly");
            // Username precedence runs as follows: the parametric token user name, then the
            // parametric user name, then the screen's @user value when the field is locked.
            // Otherwise it is the last RSA user, unless the DontDisplayLastUserName policy is
            // true, in which case it stays null.
            var username = screen.Server.ParametricPreference?.TokenUserName ?? screen.Server.ParametricPreference?.UserName;

            if (!string.IsNullOrEmpty(username))
            {
                Username = username;
            }
            else if (IsUserLocked)
            {
                Username = screen.GetValue<string>("@user");
            }
            else
            {
                Username = groupPolicies.DontDisplayLastUserName != true ? screen.Server?.ServerPreference.LastRSAUser : null;
            }

            Passcode = null;
            Error = screen.Error;
            // The logo appears only for the RsaDisplayPasscodeAuth type stored on the screen.
            IsRsaLogoVisible = screen.GetValue<HorizonPasscodeAuthType>("@SecurIdPasscodeAuthType") == HorizonPasscodeAuthType.RsaDisplayPasscodeAuth;

            // Labels are set after the new screen is stored because they read from it. The raises
            // that follow cover properties read from the screen on demand.
            SetAuthHeadAndLabels();
            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(IsHideServerInfo));
            RaisePropertyChanged(nameof(Error));
            RaisePropertyChanged(nameof(ServerTrustState));
        }

        public SecurIdPasscodeAuthViewModel(IEventAggregator eventAggregator, IGroupPolicies groupPolicies, IApplicationResources applicationResources)
        {
            this.eventAggregator = eventAggregator;
            this.groupPolicies = groupPolicies;
            this.applicationResources = applicationResources;
        }
    }
}
