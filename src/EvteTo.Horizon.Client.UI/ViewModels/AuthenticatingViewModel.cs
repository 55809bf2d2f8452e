/*
 * Backs the page shown while a server is authenticating. It lets the user cancel, and while the
 * page is active it turns general errors from that server into an authentication failure. The
 * server and the endpoint come from the navigation parameters. The error hook is registered in
 * OnNavigatedTo and disposed in OnNavigatedFrom, so it lives only as long as the page is shown.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class AuthenticatingViewModel: BindableBase, INavigationAware
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IServerService serverService;
        private readonly IAuthenticationEndpointService authenticationEndpointService;
        private DelegateCommand cancelCommand;
        private IServer server;
        private IAuthenticationEndpoint endpoint;
        private IEventHookToken generalErrorEvent;

        public DelegateCommand CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new DelegateCommand(() =>
            {
                // Cancels in a set order: first the endpoint's pending authentication, then the
                // server is told it was canceled, then it is disconnected. A null server skips the
                // last two steps.
                authenticationEndpointService.CancelAuthentication(endpoint);
                server?.AuthenticationCanceled();
                server?.Disconnect();
            })); }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Disposing the token removes the hook, so errors raised after leaving no longer reach
            // this page.
            generalErrorEvent.Dispose();
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            server = navigationContext.Parameters.GetValue<IServer>(Keys.Server);
            endpoint = navigationContext.Parameters.GetValue<IAuthenticationEndpoint>(Keys.Endpoint);
            generalErrorEvent = eventAggregator.GetEvent<ServerGeneralErrorEvent>().RegisterHook((args) =>
            {
                // Errors from other servers return false, so this hook leaves them unhandled.
                if (server != args.Server)
                {
                    return false;
                }
                // Reports the error text as an authentication failure for this server and returns
                // true to mark the event as handled.
                serverService.AuthenticationFailed(server, args.Message);
                return true;
            });
        }

        public AuthenticatingViewModel(IEventAggregator eventAggregator, IServerService serverService, IAuthenticationEndpointService authenticationEndpointService)
        {
            this.eventAggregator = eventAggregator;
            this.serverService = serverService;
            this.authenticationEndpointService = authenticationEndpointService;
        }
    }
}
