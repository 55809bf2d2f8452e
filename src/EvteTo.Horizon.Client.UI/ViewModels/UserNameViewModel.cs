/*
 * Holds one account name and its default flag, and gives the text the list shows.
 */
using Microsoft.Extensions.Localization;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// An unauthenticated-access account in the anonymous login list.
public class UserNameViewModel
{
    private readonly IStringLocalizer localizer;

    public UserNameViewModel(string userName, bool isDefault, IStringLocalizer localizer)
    {
        UserName = userName;
        IsDefault = isDefault;
        this.localizer = localizer;
    }

    public string UserName { get; }

    public bool IsDefault { get; }

    /// <summary>
    /// A default account is shown through the localized "UserNameDefault.Format" string, with the
    /// name as its argument.
    /// </summary>
    public string DisplayName => IsDefault ? localizer["UserNameDefault.Format", UserName] : UserName;
}
