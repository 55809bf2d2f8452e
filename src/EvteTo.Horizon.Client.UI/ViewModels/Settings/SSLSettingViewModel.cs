/*
 * Backs the security settings page for certificate checking, resolving each shown mode from three
 * sources: the FIPS flag, group policy, then the user preference. Setters write the preference and
 * push the matching mode into the SDK's current HorizonClient only when no policy fixes the value;
 * otherwise the assignment is dropped silently. The protocol mode can change only while
 * certificate checking is not in the None mode and neither protocol-related policy is set, so
 * changing the main mode raises a change for that flag.
 */
using Prism.Mvvm;
using Microsoft.Extensions.Localization;
using System.Windows.Media;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.UI.Properties;
using EvteTo.Horizon.Client.SDK;
using EvteTo.Horizon.Client.SdkExtensions;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class SSLSettingViewModel : BindableBase
    {
        private IStringLocalizer localizer;
        private IApplicationResources applicationResources;
        private IPreference preference;
        private IGroupPolicies groupPolicies;

        public string Title { get; } = Resources.Security_Text;

        public Geometry Image
        {
            get { return applicationResources.Lookup<Geometry>("LockIcon/2px"); }
        }

        public CertificateVerifyMode CertificateVerification
        {
            // With FIPS on, the mode is shown as Never whatever the policy or preference says;
            // otherwise a policy value, when present, wins over the stored preference.
            get
            {
                if (!IsCertCheckModeVisible)
                {
                    return CertificateVerifyMode.CertCheckModeNever;
                }
                return groupPolicies.CertificateVerification ?? preference.CertificateVerification;
            }
            set
            {
                if (CertCheckModeChangeAllowed)
                {
                    preference.CertificateVerification = value;
                    HorizonClient.Current().CertificateMode = value.ToSdkCertificateMode();
                    // ProtocolCertModeChangeAllowed depends on this property, so the binding must
                    // re-read it after the mode changes.
                    RaisePropertyChanged("ProtocolCertModeChangeAllowed");
                }
            }
        }

        public bool IsCertCheckModeVisible
        {
            get { return !IsFIPSMode; }
        }

        public bool IsFIPSMode
        {
            get { return groupPolicies.EnableFIPSMode == true; }
        }

        public bool ProtocolCertModeChangeAllowed
        {
            // Reading CertificateVerification here means FIPS mode counts as Never, not None, so
            // FIPS alone does not block the protocol setting.
            get => CertificateVerification != CertificateVerifyMode.CertCheckModeNone && !groupPolicies.ProtocolCertCheckMode.HasValue && !groupPolicies.AllowSSLProxy.HasValue;
        }

        public ProtocolConnectionCertCheckMode ProtocolCertCheckMode
        {
            get => preference.GetProtocolCertMode(groupPolicies);
            set
            {               
                if (ProtocolCertModeChangeAllowed)
                {
                    preference.ProtocolCertCheckMode = value;
                    HorizonClient.Current().ProtocolCertificateMode = value.ToSdkProtocolCertMode();
                }
            }      
        }

        public string[] CertificateCheckDescriptions
        {
            get => localizer.GetDisplayNames<CertificateVerifyMode>();
        }

        public string[] ProtocolCertCheckModeDescriptions
        {
            get => localizer.GetDisplayNames<ProtocolConnectionCertCheckMode>();
        }

        public bool CertCheckModeChangeAllowed { get => !groupPolicies.CertificateVerification.HasValue; }

        public SSLSettingViewModel(IPreference preference,
                                   IStringLocalizer localizer,
                                   IApplicationResources applicationResources,
                                   IGroupPolicies groupPolicies)
        {
            this.preference = preference;
            this.localizer = localizer;
            this.applicationResources = applicationResources;
            this.groupPolicies = groupPolicies;

            // This reads the SDK's FIPS flag, while IsFIPSMode reads group policy; when the SDK
            // flag is on, the stored preference is overwritten with Never at construction.
            if (HorizonClient.Current().EnableFIPSMode)
            {
                this.preference.CertificateVerification = CertificateVerifyMode.CertCheckModeNever;
            }
        }
    }
}
