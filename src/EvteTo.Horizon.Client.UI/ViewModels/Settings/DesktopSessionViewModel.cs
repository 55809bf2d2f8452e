/*
 * Shows settings for a desktop session: passes all five dependencies straight to
 * SessionSettingViewModel and adds only a fixed image path.
 */
namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
   using EvteTo.Horizon.Client.Contracts;
   using EvteTo.Horizon.Client.Contracts.Preferences;
   using EvteTo.Horizon.Client.Remote.ViewModels.Settings;

   public class DesktopSessionViewModel : SessionSettingViewModel
   {
      public string Image
      {
         // Returned as a path string, not as a Geometry like the other settings pages.
         get { return "/Assets/desktop.png"; }
      }

      public DesktopSessionViewModel(
          IGroupPolicies groupPolicies,
          IContentDialogService contentDialogService,
          Microsoft.Extensions.Logging.ILogger logger,
          Microsoft.Extensions.Localization.IStringLocalizer localizer,
          ISession session)
          : base(groupPolicies, contentDialogService, logger, localizer, session)
      {
      }
   }
}
