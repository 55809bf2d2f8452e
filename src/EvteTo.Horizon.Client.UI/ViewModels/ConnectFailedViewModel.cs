/*
 * Shows a connection failure page. Navigation passes in the failed server and error text, and the
 * page logs them, shows the error with a footer text from group policy, and offers a cancel
 * command that disconnects the server.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class ConnectFailedViewModel : BindableBase, INavigationAware
    {
        private ILogger logger;
        private IGroupPolicies groupPolicies;
        private DelegateCommand cancelCommand;
        private IServer server;
        private string error;

        public string Error
        {
            get => error;
            set => SetProperty(ref error, value);
        }

        /// <summary>
        /// Read from group policy on each access and never re-notified.
        /// </summary>
        public string ErrorFooterText => groupPolicies.ErrorFooterText;

        public DelegateCommand CancelCommand
        {
            get => cancelCommand ??= new DelegateCommand(() => server?.Disconnect(false));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        { }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Expects the navigation parameter named args. The server is kept for CancelCommand,
            // which skips the disconnect while no server is stored.
            var args = navigationContext.Parameters.GetValue<ConnectionFailedEventArgs>("args");
            this.server = args.Server;
            this.Error = args.Error;

            this.logger.LogInformation($"Connection to server {this.server.Uri} failed: {this.Error}");
        }

        public ConnectFailedViewModel(ILogger logger, IGroupPolicies groupPolicies)
        {
            this.logger = logger;
            this.groupPolicies = groupPolicies;
        }
    }
}
