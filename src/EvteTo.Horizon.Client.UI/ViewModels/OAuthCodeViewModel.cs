/*
 * Drives the OAuth sign-in screen for one server. Navigation hands in an authentication screen
 * object, and every displayed property is read live from it and its server, so OnNavigatedTo
 * raises change notifications for all of them together. From there the screen starts the endpoint
 * flow itself, resumes an existing session, or waits for the user. Login builds the endpoint
 * request from group policies, per-server parametric preferences and values stored on the screen.
 * Continue publishes the show and connecting events before resuming the server's authentication.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class OAuthCodeViewModel : BindableBase, INavigationAware
    {
        private readonly IApplication app;
        private readonly IEventAggregator eventAggregator;
        private readonly IAuthenticationEndpointService authenticationEndpointService;
        private readonly IGroupPolicies groupPolicies;

        private DelegateCommand cancelCommand;
        private DelegateCommand loginCommand;
        private DelegateCommand continueCommand;
        private IAuthenticationScreen screen;
        private Microsoft.Extensions.Logging.ILogger logger;

        public string ServerUrl => screen?.Server.Uri.ToString();

        public string Error => screen?.Error;

        public bool IsHideServerInfo => screen?.Server.IsHideServerInfo ?? false;

        public CertificateState ServerTrustState => screen?.Server.ServerTrustState ?? default(CertificateState);

        public string SignedInUser => screen?.Server.SignedInUPN;

        public DelegateCommand CancelCommand
        {
            get
            {
                return cancelCommand ??= new DelegateCommand(
                    () =>
                    {
                        screen?.Server.CancelLogin(screen?.IsReAuthentication);
                    });
            }
        }

        public DelegateCommand LoginCommand => loginCommand ??= new DelegateCommand(Login);

        public DelegateCommand ContinueCommand => continueCommand ??= new DelegateCommand(Continue);

        /// <summary>
        /// Writes go to the server's stored preference. The setter raises CanContinue because that
        /// value is derived from this one. With no screen the write is dropped, but the
        /// notification still fires.
        /// </summary>
        public bool IsPrivateMode
        {
            get => screen?.Server.ServerPreference.IsPrivateMode ?? false;
            set
            {
                if (screen != null)
                {
                    screen.Server.ServerPreference.IsPrivateMode = value;
                }

                RaisePropertyChanged(nameof(CanContinue));
            }
        }

        /// <summary>
        /// Continue is offered only when a user is already signed in, private mode is off, the
        /// screen carries no error, and the server is not set up for automatic login.
        /// </summary>
        public bool CanContinue => !IsPrivateMode && !string.IsNullOrEmpty(screen?.Server.SignedInUPN) && string.IsNullOrEmpty(screen?.Error) && !CanAutoLogin;

        private bool CanAutoLogin => screen?.Server.IsWS1Access ?? false;

        private void Login()
        {
            if (screen == null)
            {
                return;
            }

            // State choice, by example: private mode on without automatic login gives "login". A
            // signed-in user who may continue, or any screen error, gives "select_account".
            // Otherwise state stays null.
            string state = null;
            if (IsPrivateMode && !CanAutoLogin)
            {
                state = "login";
            }
            else if (CanContinue || !string.IsNullOrEmpty(screen?.Error))
            {
                state = "select_account";
            }

            // The group policy domain wins over the parametric one. Because ?? skips only null, a
            // whitespace policy value still blocks the parametric domain; the code then falls back
            // to the last used domain and leaves domainSelected false.
            var domain = groupPolicies?.DomainName ?? screen.Server.ParametricPreference?.DomainName;
            var domainSelected = false;
            if (string.IsNullOrWhiteSpace(domain))
            {
                domain = screen.Server.ServerPreference.LastDomain;
            }
            else
            {
                domainSelected = true;
            }

            authenticationEndpointService.Authenticate(
                screen.Server,
                domain,
                state,
                null,
                domainSelected,
                screen?.Server.ParametricPreference?.Ota?.ToPlainString(),
                screen?.GetValue<string>("@codeChallenge"),
                screen?.GetValue<string>("@codeChallengeMethod"));

            // The one-time value is read into the request above before the parametric preference's
            // sensitive data is cleared, so the clearing has to stay after the call.
            if (screen?.Server.ParametricPreference?.Ota != null)
            {
                screen?.Server.ParametricPreference?.ClearSensitiveInfo();
                logger.For().Debug("Ota value is cleared after invoking authentication end point.");
            }
        }

        private void Continue()
        {
            if (screen == null)
            {
                return;
            }

            eventAggregator.GetEvent<ClientShowEvent>().Publish();
            eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
            screen.Server.ContinueAuthentication();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Prism reuses this instance only for screens named OAuthCode. Any other name, or a
            // missing screen parameter, makes Prism create a new view.
            if (navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen")?.Name == "OAuthCode")
            {
                return true;
            }

            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            screen = navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen");

            RaisePropertyChanged(nameof(Error));
            RaisePropertyChanged(nameof(IsPrivateMode));
            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(CanContinue));
            RaisePropertyChanged(nameof(IsHideServerInfo));
            RaisePropertyChanged(nameof(ServerTrustState));
            RaisePropertyChanged(nameof(SignedInUser));

            // Automatic login starts the endpoint flow without user input. Otherwise a session
            // that may continue is resumed at once only when a refresh token is present. In every
            // other case the screen waits for a button press.
            if (CanAutoLogin)
            {
                Login();
            }
            else if (CanContinue)
            {
                if (screen?.Server.ParametricPreference?.RefreshToken != null)
                {
                    Continue();
                }
            }
        }

        public OAuthCodeViewModel(
            IApplication app,
            IEventAggregator eventAggregator,
            IAuthenticationEndpointService authenticationEndpointService,
            IGroupPolicies groupPolicies)
        {
            this.app = app;
            this.eventAggregator = eventAggregator;
            this.authenticationEndpointService = authenticationEndpointService;
            this.groupPolicies = groupPolicies;

            logger = app.GetLogger<OAuthCodeViewModel>();
        }
    }
}
