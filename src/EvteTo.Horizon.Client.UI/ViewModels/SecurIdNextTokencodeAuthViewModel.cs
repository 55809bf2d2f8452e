/*
 * Collects the next RSA SecurID tokencode after the server asks for one. The token lives in a
 * SecureString, and the login command is enabled only while it has characters. Login publishes a
 * connecting event, submits the token to the server and then wipes it. Each navigation replaces
 * the screen and resets the token.
 */
using System;
using System.Security;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class SecurIdNextTokencodeAuthViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;

        private readonly IEventAggregator eventAggregator;

        private DelegateCommand cancelCommand;
        private DelegateCommand loginCommand;
        private IAuthenticationScreen screen;

        private SecureString nextToken;

        public string ServerUrl => screen?.Server.Uri.ToString();

        /// <summary>
        /// Read from the screen on every access, which is why OnNavigatedTo raises it after
        /// replacing the screen.
        /// </summary>
        public string AuthHeader => screen?.GetValue<string>("@authHeader");

        public bool IsHideServerInfo => screen?.Server?.IsHideServerInfo == true;

        public CertificateState ServerTrustState => screen?.Server.ServerTrustState ?? default;

        /// <summary>
        /// Every assignment, including the resets in Login and OnNavigatedTo, re-evaluates
        /// LoginCommand, so the button tracks whether a token is present.
        /// </summary>
        public SecureString NextToken
        {
            get => nextToken;
            set
            {
                SetProperty(ref nextToken, value);
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand CancelCommand => cancelCommand ?? (cancelCommand = new DelegateCommand(() => { screen.Server.CancelLogin(screen.IsReAuthentication); }));

        public DelegateCommand LoginCommand => loginCommand ?? (loginCommand = new DelegateCommand(Login, CanLogin));

        private bool CanLogin()
        {
            // A null token makes the comparison false, so the command stays disabled.
            return NextToken?.Length > 0;
        }

        private void Login()
        {
            if (screen != null)
            {
                eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
                screen.Server.SubmitSecurIdNextTokencode(NextToken);
            }

            // Clear wipes the characters of the same instance the server call just received.
            // Setting null then disables the command. The wipe runs even when there is no screen.
            NextToken?.Clear();
            NextToken = null;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            screen = navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen");
            NextToken = null;

            RaisePropertyChanged(nameof(AuthHeader));
            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(IsHideServerInfo));
            RaisePropertyChanged(nameof(ServerTrustState));
        }

        public SecurIdNextTokencodeAuthViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
        }
    }
}
