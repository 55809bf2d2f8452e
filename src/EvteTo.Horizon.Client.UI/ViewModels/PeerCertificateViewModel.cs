/*
 * Presents a server certificate problem during sign-in and lets the user continue, cancel or
 * inspect the certificates. OnNavigatedTo reduces the server trust state and the screen's stored
 * error code to a single certErrorCode. The visibility flags and the localized text are all
 * computed from that field, which is why each is re-raised after it is set. The certificate dialog
 * needs a native window handle, which it gets through a behavior that the view attaches to its
 * UserControl.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Localization;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.UI.Controls;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class PeerCertificateViewModel : BindableBase, INavigationAware
    {
        private DelegateCommand cancelCommand;
        private DelegateCommand showCertsCommand;
        private DelegateCommand continueCommand;
        private IAuthenticationScreen screen;
        private PeerCertificateErrorCode certErrorCode;

        private IAttachableBehavior peerCertificateView;

        private IStringLocalizer localizer;

        /// <summary>
        /// The continue button is shown for Invalid and Expired only. Untrusted, Deprecated and
        /// Success show none.
        /// </summary>
        public bool ContinueButtonVisible => certErrorCode == PeerCertificateErrorCode.Invalid || certErrorCode == PeerCertificateErrorCode.Expired;

        public bool ErrorTextVisible => certErrorCode == PeerCertificateErrorCode.Deprecated;

        public string CertErrorText => certErrorCode.GetDescription(localizer);

        public string ServerUrl => screen?.Server.Uri.ToString();

        public string Error => screen?.Error;

        public CertificateState ServerTrustState => screen?.Server.ServerTrustState ?? default;

        /// <summary>
        /// Created on first read and then kept, so the view and ShowCertsCommand share the same
        /// behavior instance.
        /// </summary>
        public IAttachableBehavior PeerCertificateView => peerCertificateView ??= new AttachableBehavior<UserControl>();

        public DelegateCommand ContinueCommand => continueCommand ?? (continueCommand = new DelegateCommand(() => { screen.Server.ContinueAuthentication(); }));

        public DelegateCommand CancelCommand => cancelCommand ?? (cancelCommand = new DelegateCommand(() => { screen.Server.CancelLogin(screen.IsReAuthentication); }));

        /// <summary>
        /// The handle of the window hosting the attached UserControl becomes the dialog's owner.
        /// With no screen the null comparison is false and nothing opens.
        /// </summary>
        public DelegateCommand ShowCertsCommand => showCertsCommand ??
            (showCertsCommand = new DelegateCommand(() =>
            {
                if (screen?.Server.PeerCertificates.Count > 0)
                {
                    var windowHandle = ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(PeerCertificateView.GetAssociatedObject<UserControl>())).Handle;
                    X509CertificateControl.ShowCertificateDialog(screen.Server.PeerCertificates, windowHandle);
                }
            }));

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

            var peerCertificatesErrorCode = screen.GetValue<PeerCertificateErrorCode>("@peerCertificatesErrorCode");

            // A trust warning takes precedence over the stored code: a certificate the preference
            // marks valid maps to Untrusted, otherwise to Invalid. Without a warning only Expired
            // and Deprecated pass through, and every other stored code becomes Success.
            if (screen.Server.ServerTrustState == CertificateState.WarnCertificateTrust)
            {
                var isValid = screen.Server.ServerPreference.IsValidCertificate;
                certErrorCode = isValid ? PeerCertificateErrorCode.Untrusted : PeerCertificateErrorCode.Invalid;
            }
            else if (peerCertificatesErrorCode == PeerCertificateErrorCode.Expired || peerCertificatesErrorCode == PeerCertificateErrorCode.Deprecated)
            {
                certErrorCode = peerCertificatesErrorCode;
            }
            else
            {
                certErrorCode = PeerCertificateErrorCode.Success;
            }

            RaisePropertyChanged(nameof(ServerUrl));
            RaisePropertyChanged(nameof(Error));
            RaisePropertyChanged(nameof(ContinueButtonVisible));
            RaisePropertyChanged(nameof(ErrorTextVisible));
            RaisePropertyChanged(nameof(CertErrorText));
            RaisePropertyChanged(nameof(ServerTrustState));
        }

        public PeerCertificateViewModel(IStringLocalizer localizer)
        {
            this.localizer = localizer;
        }
    }
}
