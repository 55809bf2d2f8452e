/*
 * Backs the page shown while a server connection is in progress. While the page is active, it
 * hooks general server errors for the server passed in navigation and reports them to the server
 * service as a connection failure. The cancel command ends authentication and disconnects.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class ConnectingViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IServerService serverService;
        private DelegateCommand cancelCommand;
        private IServer server;
        private IEventHookToken generalErrorEvent;

        public DelegateCommand CancelCommand
        {
            get => cancelCommand ??= new DelegateCommand(() =>
            {
                // Authentication is marked canceled before disconnecting; both calls are skipped
                // when no server was passed.
                server?.AuthenticationCanceled();
                server?.Disconnect(false);
            });
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Pairs with the registration in OnNavigatedTo, so the hook is active only while this
            // page is shown.
            this.generalErrorEvent.Dispose();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            server = navigationContext.Parameters.GetValue<IServer>("server");

            this.generalErrorEvent = eventAggregator.GetEvent<ServerGeneralErrorEvent>().RegisterHook((ServerGeneralErrorEventArgs args) =>
            {
                // Errors for other servers are declined by returning false. A matching error is
                // reported as a failed connection and claimed by returning true.
                if (server != args.Server)
                {
                    return false;
                }

                this.serverService.ConnectionFailed(this.server, args.Message);
                return true;
            });
        }

        public ConnectingViewModel(IEventAggregator eventAggregator, IServerService serverService)
        {
            this.eventAggregator = eventAggregator;
            this.serverService = serverService;
        }
    }
}
