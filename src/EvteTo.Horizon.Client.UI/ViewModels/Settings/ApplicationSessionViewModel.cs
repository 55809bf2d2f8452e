/*
 * Gives the application-session settings page a view model of its own type that adds nothing to
 * SessionSettingViewModel: all five services and the session go straight to the base, which keeps
 * only the session.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Remote.ViewModels.Settings;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings;

public class ApplicationSessionViewModel : SessionSettingViewModel
{
    public ApplicationSessionViewModel(IGroupPolicies groupPolicies, IContentDialogService contentDialogService, ILogger logger,
                                       IStringLocalizer localizer, ISession session)
        : base(groupPolicies, contentDialogService, logger, localizer, session)
    {
    }
}
