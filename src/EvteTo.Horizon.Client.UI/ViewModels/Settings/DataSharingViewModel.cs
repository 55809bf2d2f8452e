/*
 * Exposes the data sharing switch, where a group policy value overrides the user preference and
 * disables the control. When no policy is set, changes are saved to the preference and also passed
 * on to the client service.
 */
namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
   using System.Windows.Media;
   using Prism.Mvvm;
   using EvteTo.Horizon.Client.Contracts;
   using EvteTo.Horizon.Client.Contracts.Preferences;
   using EvteTo.Horizon.Client.Controls.Extensions;
   using EvteTo.Horizon.Client.UI.Properties;

   public class DataSharingViewModel : BindableBase
   {
      private IPreference preference;
      private IApplicationResources applicationResources;
      private IGroupPolicies groupPolicies;
      private IClientService clientService;

      public string Title { get; } = Resources.DataSharing_Text;

      public DataSharingViewModel(IPreference preference, IApplicationResources applicationResources, IGroupPolicies groupPolicies, IClientService clientService)
      {
         this.preference = preference;
         this.applicationResources = applicationResources;
         this.groupPolicies = groupPolicies;
         this.clientService = clientService;
      }

      public bool AllowDataSharing
      {
         get
         {
            return this.groupPolicies.AllowDataSharing ?? this.preference.DataSharingAllowed;
         }

         set
         {
            // With a policy set, writes are dropped and neither the preference nor the client
            // service changes.
            if (this.groupPolicies.AllowDataSharing == null)
            {
               this.preference.DataSharingAllowed = value;
               this.clientService.AllowDataSharing = value;
            }
         }
      }

      public bool IsAllowDataSharingEnabled
      {
         get
         {
            // True only when no policy fixes the value; for example, a policy of false gives a
            // disabled, unchecked switch.
            return this.groupPolicies.AllowDataSharing == null;
         }
      }

      public Geometry Image
      {
         get { return this.applicationResources.Lookup<Geometry>("ShareIcon/2px"); }
      }
   }
}
