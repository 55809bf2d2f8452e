/*
 * Presents the Blast codec, proxy and network-state settings for binding, resolving each value
 * from group policy first and the user's preference second. When a setting's policy value is
 * non-null, the getter returns that value, the setter does nothing, and the paired tooltip shows
 * the locked-by-admin text. When no policy applies, a setter writes the preference, pushes the
 * value to HorizonClient.Current() for every setting except the network-state display, and raises
 * change notifications for itself and for any enabled flags derived from it. HEVC, HDR and AV1 are
 * further gated by hardware support reported by the client service, and the YUV444 and HDR options
 * depend on their parent codec.
 */
namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
   using System.Windows.Media;
   using Prism.Mvvm;
   using EvteTo.Horizon.Client.Contracts;
   using EvteTo.Horizon.Client.Contracts.Preferences;
   using EvteTo.Horizon.Client.Controls.Extensions;
   using EvteTo.Horizon.Client.SDK;
   using EvteTo.Horizon.Client.UI.Properties;

   public class BlastSettingViewModel : BindableBase
   {
      /// <summary>
      /// The preference holds the user's stored choices and groupPolicies the admin overrides; a
      /// null policy value means the user may choose.
      /// </summary>
      private IPreference preference;
      private IApplicationResources applicationResources;
      private IClientService clientService;
      private IGroupPolicies groupPolicies;

      public string Title { get; } = Resources.Blast_Text;

      public IPreference Preference
      {
         get { return this.preference; }
      }

      public Geometry Image
      {
         get { return this.applicationResources.Lookup<Geometry>("BlastIcon/2px"); }
      }

      public bool BlastAllowBlastCodec
      {
         get
         {
            // A non-null policy wins outright: with AllowClientBlastCodec false the box reads
            // unchecked whatever the preference holds.
            return this.groupPolicies.AllowClientBlastCodec ??  this.Preference.BlastAllowBlastCodec;
         }
         set
         {
            // Writes to a locked setting are dropped, so a bound checkbox keeps reading the policy
            // value.
            if (this.groupPolicies.AllowClientBlastCodec == null)
            {
               this.Preference.BlastAllowBlastCodec = value;

               HorizonClient.Current().AllowClientBlastCodec = value;
               // Keeps at least one of the Blast codec and H.264 on: clearing this while H.264 is
               // off turns H.264 back on. The nested set passes true, so it does not call back
               // into this setter, and it only takes effect when H.264's own policy is unset.
               if (!value && !this.BlastAllowH264)
               {
                  this.BlastAllowH264 = true;
               }

               this.RaisePropertyChanged("BlastAllowBlastCodec");
            }
         }
      }

      public string BlastAllowBlastCodecToolTip
      {
         get
         {
            return this.groupPolicies.AllowClientBlastCodec == null ? "" : Resources.SettingLockedByAdmin_Text;
         }
      }

      public bool BlastAllowH264
      {
         get
         {
            return this.groupPolicies.AllowClientH264 ?? this.Preference.BlastAllowH264;
         }
         set
         {
            if (this.groupPolicies.AllowClientH264 == null)
            {
               this.Preference.BlastAllowH264 = value;

               HorizonClient.Current().AllowClientH264 = value;
               // Mirror of the rule in BlastAllowBlastCodec: turning H.264 off while the Blast
               // codec is off turns the Blast codec back on.
               if (!value && !this.BlastAllowBlastCodec)
               {
                  this.BlastAllowBlastCodec = true;
               }

               this.RaisePropertyChanged("BlastAllowH264");
               // IsBlastAllowH264YUV444Enabled reads the effective BlastAllowH264, so bindings on
               // it are refreshed here.
               this.RaisePropertyChanged("IsBlastAllowH264YUV444Enabled");
            }
         }
      }

      public string BlastAllowH264ToolTip
      {
         get
         {
            return this.groupPolicies.AllowClientH264 == null ? "" : Resources.SettingLockedByAdmin_Text;
         }
      }

      public bool BlastAllowH264YUV444
      {
         get
         {
            // Checks the H.264 policy, not the preference: only a policy forcing H.264 off forces
            // this to false; otherwise the YUV444 policy, or failing that the preference, decides.
            return (this.groupPolicies.AllowClientH264 == null || this.groupPolicies.AllowClientH264 == true) ?
                     (this.groupPolicies.AllowClientH264YUV444 ?? this.Preference.BlastAllowH264YUV444) : false;
         }
         set
         {
            if (this.groupPolicies.AllowClientH264YUV444 == null)
            {
               this.Preference.BlastAllowH264YUV444 = value;

               HorizonClient.Current().AllowClientH264YUV444 = value;

               this.RaisePropertyChanged("BlastAllowH264YUV444");
            }
         }
      }

      public string BlastAllowH264YUV444ToolTip
      {
         get
         {
            // No lock text when H.264 is forced off by policy (the option is then disabled through
            // IsBlastAllowH264YUV444Enabled) or when the YUV444 policy is unset. Example: H.264
            // policy null and YUV444 policy true gives the locked text.
            return ((this.groupPolicies.AllowClientH264 == false) || (this.groupPolicies.AllowClientH264YUV444 == null)) ?
                    "" : Resources.SettingLockedByAdmin_Text;
         }
      }

      public bool BlastAllowHEVC
      {
         get
         {
            // Without hardware HEVC support this reads false even if policy or preference say
            // true.
            return this.clientService.HardwareSupportsHEVC ?
                     (this.groupPolicies.AllowClientHEVC ?? this.Preference.BlastAllowHEVC) : false;
         }
         set
         {
            if (this.groupPolicies.AllowClientHEVC == null)
            {
               this.Preference.BlastAllowHEVC = value;

               HorizonClient.Current().AllowClientHEVC = value;

               this.RaisePropertyChanged("BlastAllowHEVC");
               // Both the HEVC YUV444 and HDR enabled flags read BlastAllowHEVC, so they are
               // refreshed along with it.
               this.RaisePropertyChanged("IsBlastAllowHEVCYUV444Enabled");
               this.RaisePropertyChanged("IsBlastAllowHDREnabled");
            }
         }
      }

      public bool IsBlastAllowHEVCEnabled
      {
         get
         {
            // Enabled only when the hardware supports HEVC and no policy fixes the value.
            return this.clientService.HardwareSupportsHEVC ? (this.groupPolicies.AllowClientHEVC == null) : false;
         }
      }

      public string BlastAllowHEVCToolTip
      {
         get
         {
            // Hardware support is checked first, so unsupported hardware shows the not-supported
            // text even when a policy is also set.
            return this.clientService.HardwareSupportsHEVC ?
                     (this.groupPolicies.AllowClientHEVC == null ? "" : Resources.SettingLockedByAdmin_Text) : Resources.SettingNotSupportedByHardware_Text;
         }
      }

      public bool BlastAllowHEVCYUV444
      {
         get
         {
            // Needs HEVC and HEVC YUV444 hardware support and an HEVC policy that is unset or
            // true; the YUV444 policy then wins over the preference.
            return (this.clientService.HardwareSupportsHEVC && this.clientService.HardwareSupportsHEVCYUV444 &&
                    ((this.groupPolicies.AllowClientHEVC == null) || (this.groupPolicies.AllowClientHEVC == true))) ?
                    (this.groupPolicies.AllowClientHEVCYUV444  ?? this.Preference.BlastAllowHEVCYUV444) : false;
         }
         set
         {
            if (this.groupPolicies.AllowClientHEVCYUV444 == null)
            {
               this.Preference.BlastAllowHEVCYUV444 = value;

               HorizonClient.Current().AllowClientHEVCYUV444 = value;
               this.RaisePropertyChanged("BlastAllowHEVCYUV444");
            }
         }
      }

      public string BlastAllowHEVCYUV444ToolTip
      {
         get
         {
            // Same pattern as the H.264 YUV444 tooltip, but placed behind the hardware check.
            return (this.clientService.HardwareSupportsHEVC && this.clientService.HardwareSupportsHEVCYUV444) ?
                  ((this.groupPolicies.AllowClientHEVC == false) || (this.groupPolicies.AllowClientHEVCYUV444 == null) ?
                   "" : Resources.SettingLockedByAdmin_Text) : Resources.SettingNotSupportedByHardware_Text;
         }
      }

      public bool BlastAllowHDR
      {
         get
         {
            // Same gating as HEVC YUV444, using HDR hardware support and the HDR policy and
            // preference.
            return (this.clientService.HardwareSupportsHEVC && this.clientService.HardwareSupportsHEVCHDR &&
                    ((this.groupPolicies.AllowClientHEVC == null) || (this.groupPolicies.AllowClientHEVC == true))) ?
                    (this.groupPolicies.AllowClientHDR ?? this.Preference.BlastAllowHDR) : false;
         }
         set
         {
            if (this.groupPolicies.AllowClientHDR == null)
            {
               this.Preference.BlastAllowHDR = value;

               HorizonClient.Current().AllowClientHDR = value;

               this.RaisePropertyChanged("BlastAllowHDR");
            }
         }
      }

      public bool IsBlastAllowHDREnabled
      {
         get
         {
            // Reads the effective BlastAllowHEVC, which already includes the HEVC hardware check,
            // and then requires the HDR policy to be unset.
            return (this.clientService.HardwareSupportsHEVCHDR && this.BlastAllowHEVC) ? (this.groupPolicies.AllowClientHDR == null) : false;
         }
      }

      public string BlastAllowHEVCHDRToolTip
      {
         get
         {
            return (this.clientService.HardwareSupportsHEVC && this.clientService.HardwareSupportsHEVCHDR) ?
                   ((this.groupPolicies.AllowClientHEVC == false) || (this.groupPolicies.AllowClientHDR == null) ?
                    "" : Resources.SettingLockedByAdmin_Text) : Resources.SettingNotSupportedByHardware_Text;
         }
      }

      public bool BlastAllowAV1
      {
         get
         {
            // AV1 follows the HEVC pattern with its own hardware flag and policy, and has no
            // dependent options.
            return this.clientService.HardwareSupportsAV1 ?
                     (this.groupPolicies.AllowClientAV1 ?? this.Preference.BlastAllowAV1) : false;
         }
         set
         {
            if (this.groupPolicies.AllowClientAV1 == null)
            {
               this.Preference.BlastAllowAV1 = value;

               HorizonClient.Current().AllowClientAV1 = value;

               this.RaisePropertyChanged("BlastAllowAV1");
            }
         }
      }

      public bool IsBlastAllowAV1Enabled
      {
         get
         {
            return this.clientService.HardwareSupportsAV1 ? (this.groupPolicies.AllowClientAV1 == null) : false;
         }
      }

      public string BlastAllowAV1ToolTip
      {
         get
         {
            return this.clientService.HardwareSupportsAV1 ?
                     (this.groupPolicies.AllowClientAV1 == null ? "" : Resources.SettingLockedByAdmin_Text) : Resources.SettingNotSupportedByHardware_Text;
         }
      }

      public bool BlastThroughProxy
      {
         get
         {
            return this.groupPolicies.BlastConnectThroughProxy ?? this.Preference.BlastThroughProxy;
         }

         set
         {
            if (this.groupPolicies.BlastConnectThroughProxy == null)
            {
               this.Preference.BlastThroughProxy = value;

               // Stored in the preference as BlastThroughProxy but pushed to the client as
               // BlastAllowProxy.
               HorizonClient.Current().BlastAllowProxy = value;

               this.RaisePropertyChanged("BlastThroughProxy");
            }
         }
      }

      public string BlastThroughProxyToolTip
      {
         get
         {
            return this.groupPolicies.BlastConnectThroughProxy == null ? "" : Resources.SettingLockedByAdmin_Text;
         }
      }

      public bool BlastDisableNetworkStateDisplay
      {
         get
         {
            return this.groupPolicies.DisableDisplayNetworkState ?? this.Preference.DisableDisplayNetworkState;
         }

         set
         {
            // Unlike the codec settings, this value is only saved to the preference and not pushed
            // to HorizonClient.Current().
            if (this.groupPolicies.DisableDisplayNetworkState == null)
            {
               this.Preference.DisableDisplayNetworkState = value;
               this.RaisePropertyChanged("BlastDisableNetworkStateDisplay");
            }
         }
      }

      public string BlastDisableNetworkStateDisplayToolTip
      {
         get
         {
            return this.groupPolicies.DisableDisplayNetworkState == null ? "" : Resources.SettingLockedByAdmin_Text;
         }
      }

      public IGroupPolicies GroupPolicies
      {
         get
         {
            return groupPolicies;
         }
      }

      /// <summary>
      /// Dependencies are stored unchecked; every property reads through them, so none may be null.
      /// </summary>
      public BlastSettingViewModel(IPreference preference, IApplicationResources applicationResources, IGroupPolicies groupPolicies, IClientService clientService)
      {
         this.preference = preference;
         this.applicationResources = applicationResources;
         this.groupPolicies = groupPolicies;
         this.clientService = clientService;
      }

      public bool IsBlastAllowH264YUV444Enabled
      {
         get
         {
            // Follows the effective H.264 value rather than only its policy, so it turns false as
            // soon as H.264 is unchecked.
            return this.BlastAllowH264 ? this.groupPolicies.AllowClientH264YUV444 == null : false;
         }

      }

      public bool IsBlastAllowHEVCYUV444Enabled
      {
         get
         {
            // Checks only YUV444 hardware support directly; HEVC support enters through
            // BlastAllowHEVC.
            return (this.clientService.HardwareSupportsHEVCYUV444 && this.BlastAllowHEVC) ?
                   this.groupPolicies.AllowClientHEVCYUV444 == null : false;
         }
      }
   }
}
