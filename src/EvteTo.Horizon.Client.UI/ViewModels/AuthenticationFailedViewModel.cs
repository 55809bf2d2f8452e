/*
 * Shows an authentication failure for one server. The server and the error text arrive as
 * navigation parameters, the failure is logged when the page opens, and cancel disconnects that
 * server.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class AuthenticationFailedViewModel: BindableBase, INavigationAware
    {
        private readonly ILogger logger;
        private readonly IGroupPolicies groupPolicies;
        private DelegateCommand cancelCommand;
        private string error;
        private IServer server;

        public string Error
        {
            get { return error; }
            set { SetProperty(ref error, value); }
        }
        public string ErrorFooterText
        {
            // Footer text comes from group policy on each read and is not cached.
            get { return groupPolicies.ErrorFooterText; }
        }
        public DelegateCommand CancelCommand
        {
            // Does nothing when no server was passed in.
            get { return cancelCommand ?? (cancelCommand = new DelegateCommand(() => { server?.Disconnect(); })); }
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
            server = navigationContext.Parameters.GetValue<IServer>(Keys.Server);
            // Set through the property so that SetProperty raises change notification to the bound
            // view.
            Error = navigationContext.Parameters.GetValue<string>(Keys.Error);
            // Logs the server URI together with the error text received in the parameters.
            logger.LogInformation($"Authenticate with server {server.Uri} failed: {Error}");
        }

        public AuthenticationFailedViewModel(ILogger logger, IGroupPolicies groupPolicies)
        {
            this.logger = logger;
            this.groupPolicies = groupPolicies;
        }
    }
}
