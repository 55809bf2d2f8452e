/*
 * Binds the call settings for WebRTC sharing and WebRTC redirection directly to the user
 * preference, with no group policy involved. Changing the sharing permission also pushes it to
 * each session the server currently holds.
 */
namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
   using System.Windows.Media;
   using Prism.Mvvm;
   using EvteTo.Horizon.Client.Contracts;
   using EvteTo.Horizon.Client.Contracts.Preferences;
   using EvteTo.Horizon.Client.Controls.Extensions;

   using EvteTo.Horizon.Client.UI.Properties;

   public class CallsSharingViewModel : BindableBase
   {
      private IPreference preference;
      private IApplicationResources applicationResources;
      private IServer server;

      public string Title { get; } = Resources.CallsSharing_Title;

      public Geometry Image
      {
         get { return this.applicationResources.Lookup<Geometry>("PhoneIcon/2px"); }
      }

      public IPreference Preference
      {
         get { return this.preference; }
      }

      public bool WebrtcSharingAllowed
      {
         get
         {
            return this.preference.WebrtcSharingAllowed;
         }
         set
         {
            // Repeated writes of the same value do nothing, so sessions are not notified again.
            if (value != this.preference.WebrtcSharingAllowed)
            {
               this.preference.WebrtcSharingAllowed = value;

               // Applies the new permission to every open session; a null server or Sessions list
               // is treated as no sessions.
               foreach (ISession session in this.server?.Sessions ?? Enumerable.Empty<ISession>())
               {
                  session.SetWebrtcSharingPerm(this.preference.WebrtcSharingAllowed);
               }
            }
         }
      }

      public bool EnableWebRTCRedirection
      {
         get
         {
            return this.preference.IsWebRTCRedirectionEnabled;
         }

         set
         {
            // The change notification is raised only when the stored value actually changes.
            if (value != this.preference.IsWebRTCRedirectionEnabled)
            {
               this.preference.IsWebRTCRedirectionEnabled = value;
               this.RaisePropertyChanged("EnableWebRTCRedirection");
            }
         }
      }

      public CallsSharingViewModel(IPreference preference, IApplicationResources applicationResources, IServer server)
      {
         this.preference = preference;
         this.applicationResources = applicationResources;
         this.server = server;
      }
   }
}
