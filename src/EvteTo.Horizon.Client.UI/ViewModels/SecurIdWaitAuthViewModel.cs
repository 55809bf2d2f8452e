/*
 * Backs the SecurID wait screen. Prism routes here when the "screen" parameter's Name is
 * SecurIdWait, and OnNavigatedTo stores that screen and refreshes the two server-derived bindings.
 * LoginCommand then publishes ServerConnectingEvent for the screen's server before asking that
 * server to continue authentication.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class SecurIdWaitAuthViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;

        private DelegateCommand loginCommand;

        /// <summary>
        /// Null until the first OnNavigatedTo; ServerUrl, IsHideServerInfo and Login all read it.
        /// </summary>
        private IAuthenticationScreen screen;

        public SecurIdWaitAuthViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
        }

        public string ServerUrl => screen?.Server.Uri.ToString();

        public bool IsHideServerInfo
        {
            get => screen?.Server?.IsHideServerInfo == true;
        }

        public DelegateCommand LoginCommand => loginCommand ?? (loginCommand = new Prism.Commands.DelegateCommand(Login));

        private void Login()
        {
            // Does nothing until a screen has arrived. Publishing ServerConnectingEvent comes
            // before the call that resumes authentication.
            if (screen != null)
            {
                eventAggregator.GetEvent<ServerConnectingEvent>().Publish(screen.Server);
                screen.Server.ContinueAuthentication();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // A missing parameter gives a null Name, so the method returns false.
            if (navigationContext.Parameters.GetValue<IAuthenticationScreen>("screen")?.Name == "SecurIdWait")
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

            // Both properties read screen, so their bindings are refreshed by hand after it
            // changes.
            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(IsHideServerInfo));
        }
    }
}
