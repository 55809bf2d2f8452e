/*
 * Shows a server's disclaimer during login and lets the user accept or cancel it. Prism navigation
 * passes an IAuthenticationScreen under the "screen" parameter. OnNavigatedTo stores that screen,
 * and the bound properties read it each time they are fetched. Accept publishes
 * ServerConnectingEvent with the screen's server and then continues authentication. Cancel cancels
 * the login and passes along whether this is a re-authentication. Both commands read the stored
 * screen, so they depend on OnNavigatedTo having run first.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class DisclaimerViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private DelegateCommand cancelCommand;
        private DelegateCommand acceptCommand;
        private IAuthenticationScreen screen;

        public string ServerUrl => screen?.Server.Uri.ToString();
        /// <summary>
        /// Comparing with true turns a missing screen or server into false, so server info is shown
        /// by default.
        /// </summary>
        public bool IsHideServerInfo => screen?.Server?.IsHideServerInfo == true;
        public CertificateState ServerTrustState => screen?.Server.ServerTrustState ?? CertificateState.Unknown;
        public string DisclaimerText => screen?.GetValue<string>("@disclaimer")!;

        public DelegateCommand CancelCommand => cancelCommand ?? (cancelCommand = new DelegateCommand(() =>
        {
            screen.Server.CancelLogin(screen.IsReAuthentication);
        }));

        public DelegateCommand AcceptCommand => acceptCommand ?? (acceptCommand = new DelegateCommand(Accept));

        private void Accept()
        {
            if (screen != null)
            {
                eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
                screen.Server.ContinueAuthentication();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var param = navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen");
            // Prism reuses this instance only for screens named "Disclaimer". For any other screen
            // name, or when no screen parameter is given, it returns false.
            if (param?.Name == "Disclaimer")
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

            // The server and disclaimer properties are computed from the stored screen at read
            // time, so these notifications make bindings re-read them after the screen changes.
            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(IsHideServerInfo));
            RaisePropertyChanged(nameof(ServerTrustState));
            RaisePropertyChanged(nameof(DisclaimerText));
        }

        public DisclaimerViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
        }
    }
}
