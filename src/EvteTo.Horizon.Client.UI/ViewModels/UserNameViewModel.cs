using Microsoft.Extensions.Localization;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// An unauthenticated-access account in the anonymous login list.
public class UserNameViewModel
{
    public UserNameViewModel(string userName, bool isDefault, IStringLocalizer localizer)
    {
        UserName = userName;
        IsDefault = isDefault;
    }

    public string UserName { get; }

    public bool IsDefault { get; }

    public string DisplayName => IsDefault ? $"{UserName} (default)" : UserName;
}
