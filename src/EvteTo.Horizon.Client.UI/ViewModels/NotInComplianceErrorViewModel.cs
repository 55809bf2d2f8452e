/*
 * Shows a compliance-check failure for one server and lets the user leave it. Navigation supplies
 * the message and the server, and the message is logged together with the server's address. The
 * cancel command then reports that server as logged out through the server service. The footer
 * text is read from group policies on each access.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class NotInComplianceErrorViewModel : BindableBase, INavigationAware
    {
        private readonly IServerService serverService;
        private readonly ILogger logger;
        private readonly IGroupPolicies groupPolicies;

        private DelegateCommand cancelCommand;

        private string error;

        private IServer server;

        public string Error
        {
            get => error;
            set => SetProperty(ref error, value);
        }

        public string ErrorFooterText => groupPolicies.ErrorFooterText;

        /// <summary>
        /// The command is created once and reads the server field only when it runs, so it acts on
        /// whichever server the latest navigation supplied. Before any navigation that field is
        /// still null.
        /// </summary>
        public DelegateCommand CancelCommand => cancelCommand ?? (cancelCommand = new DelegateCommand(() => serverService.LoggedOut(server)));

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Error = navigationContext.Parameters.GetValue<string>("message");
            server = navigationContext.Parameters.GetValue<IServer>("server");

            logger.LogInformation($"Compliance check error from {server.Uri}: {Error}");
        }

        public NotInComplianceErrorViewModel(IServerService serverService, ILogger logger, IGroupPolicies groupPolicies)
        {
            this.serverService = serverService;
            this.logger = logger;
            this.groupPolicies = groupPolicies;
        }
    }
}
