/*
 * Collects the old password, the new one and its confirmation for a password-change screen. All
 * three are sent to the server in one call; whether the new password and the confirmation match is
 * not checked here.
 */
using System.Security;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// Screen "WinPwdChange": the old password, the new one and its confirmation.
public class WindowsPasswordChangeAuthViewModel : AuthenticationScreenViewModel
{
    private SecureString oldPassword;
    private SecureString newPassword;
    private SecureString confirmPassword;

    public WindowsPasswordChangeAuthViewModel(IEventAggregator eventAggregator, IGroupPolicies groupPolicies)
        : base(eventAggregator, groupPolicies)
    {
    }

    public SecureString OldPassword
    {
        get => oldPassword;
        set => SetProperty(ref oldPassword, value);
    }

    public SecureString NewPassword
    {
        get => newPassword;
        set
        {
            SetProperty(ref newPassword, value);
            // Only the new password gates login, which needs at least one character, so only this
            // setter re-evaluates the command. The old password and the confirmation may stay
            // empty.
            LoginCommand.RaiseCanExecuteChanged();
        }
    }

    public SecureString ConfirmPassword
    {
        get => confirmPassword;
        set => SetProperty(ref confirmPassword, value);
    }

    protected override bool CanLogin() => NewPassword?.Length > 0;

    protected override void Submit(IServer server) => server.SubmitWindowsPasswordChange(OldPassword, NewPassword, ConfirmPassword);

    protected override void ClearSecrets()
    {
        Clear(ref oldPassword);
        Clear(ref newPassword);
        Clear(ref confirmPassword);
        // Each cleared field is announced so that bound views drop what they showed.
        RaisePropertyChanged(nameof(OldPassword));
        RaisePropertyChanged(nameof(NewPassword));
        RaisePropertyChanged(nameof(ConfirmPassword));
    }
}
