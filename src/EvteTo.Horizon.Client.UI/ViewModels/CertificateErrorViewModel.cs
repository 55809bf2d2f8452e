/*
 * Shows a server certificate error page reached by region navigation. OnNavigatedTo copies the
 * server, URL, error text, error code, certificates and secondary connection from the navigation
 * parameter named args, and the bound properties are derived from them. The commands either
 * disconnect, proceed with the connection despite the error, or open the system certificate dialog
 * over the hosting window.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.UI.Controls;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class CertificateErrorViewModel : BindableBase, INavigationAware
    {
        private readonly ILogger logger;

        private DelegateCommand cancelCommand;
        private IServer server;
        private X509Certificate2Collection certificates;
        private ISecondaryConnection secondaryConnection;
        private PeerCertificateErrorCode certErrorCode;
        private IAttachableBehavior certErrorView;
        private IStringLocalizer localizer;
        private DelegateCommand showCertsCommand;
        private DelegateCommand continueCommand;

        public string CertErrorText
        {
            get => this.certErrorCode.GetDescription(this.localizer);
        }

        public string Url { get; private set; }

        public string Error { get; private set; }

        /// <summary>
        /// True if we can provide a continue button
        /// </summary>
        public bool CanContinue
        {
            // Only an untrusted root can be overridden; every other error code offers cancel only.
            get => this.certErrorCode == PeerCertificateErrorCode.Exchange_ServerUntrustedRoot;
        }

        public CertificateState ServerTrustState
        {
            // Follows CanContinue, so the trust indicator shows Suspicious exactly in the
            // untrusted-root case and Bad for any other code.
            get => !CanContinue ? CertificateState.Bad : CertificateState.Suspicious;
        }

        public IAttachableBehavior CertErrorView
        {
            get => this.certErrorView ??= new AttachableBehavior<UserControl>();
        }

        public DelegateCommand CancelCommand
        {
            get => this.cancelCommand ??= new DelegateCommand(() => this.server?.Disconnect(false));
        }

        public DelegateCommand ContinueCommand
        {
            // Uses the server and secondary connection captured in OnNavigatedTo, so it is only
            // meaningful after navigation.
            get => this.continueCommand ??= new DelegateCommand(() => server.ProceedToConnection(secondaryConnection));
        }

        public DelegateCommand ShowCertsCommand
        {
            get => this.showCertsCommand ??= new DelegateCommand(() =>
                {
                    // Does nothing when no certificates came with the error. The dialog is
                    // parented to the window handle found from the attached UserControl, so the
                    // view must be attached and shown inside a window.
                    if(certificates?.Count > 0)
                    {
                        var hwnd = ((HwndSource)PresentationSource.FromVisual(this.CertErrorView.GetAssociatedObject<UserControl>())).Handle;
                        X509CertificateControl.ShowCertificateDialog(certificates, hwnd);
                    }
                });
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        { }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Expects the event arguments under the navigation parameter named args. Url and Error
            // have private setters that do not notify, hence the explicit raises below.
            var args = navigationContext.Parameters.GetValue<ServerCertificateErrorEventArgs>("args");
            this.server = args?.Server;
            this.Url = args.Url;
            this.Error = args.Error;
            this.certErrorCode = args.PeerCertificateErrorCode;
            this.certificates = args.Certificates;
            this.secondaryConnection = args.SecondaryConnection;

            this.logger.LogInformation($"Connect to server {this.server.Uri} failed for SSL error: {this.certErrorCode}, {this.Error}");

            if (this.certErrorCode == PeerCertificateErrorCode.Handshake_CertificateNotYetValid || this.certErrorCode == PeerCertificateErrorCode.Handshake_CertificateExpired)
            {
                // Clear generic error message to prevent duplicated with our localized message
                this.Error = string.Empty;
            }
            // CertErrorText and CanContinue are derived from the stored code, so they are
            // refreshed along with the plain values.
            this.RaisePropertyChanged(nameof(this.Error));
            this.RaisePropertyChanged(nameof(this.Url));
            this.RaisePropertyChanged(nameof(this.CertErrorText));
            this.RaisePropertyChanged(nameof(this.CanContinue));
        }

        public CertificateErrorViewModel(IStringLocalizer localizer, ILogger logger)
        {
            this.localizer = localizer;
            this.logger = logger;
        }
    }
}
