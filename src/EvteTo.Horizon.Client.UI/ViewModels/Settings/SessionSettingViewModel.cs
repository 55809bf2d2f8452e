using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Remote.ViewModels.Settings;

// A running session in the USB-device and storage-drive setting pages.
public class SessionSettingViewModel : BindableBase
{
    private DelegateCommand loadingDevicesCommand;
    private DelegateCommand loadingDrivesCommand;

    public SessionSettingViewModel(IGroupPolicies groupPolicies, IContentDialogService contentDialogService, ILogger logger,
                                   IStringLocalizer localizer, ISession session)
    {
        Session = session;
    }

    public ISession Session { get; }

    // The session's USB devices and redirected drives come from the remote session (not in the SDK stand-in):
    // selecting a session only refreshes what the page shows of it.
    public DelegateCommand LoadingDevicesCommand => loadingDevicesCommand ??= new DelegateCommand(() => RaisePropertyChanged(nameof(Session)));

    public DelegateCommand LoadingDrivesCommand => loadingDrivesCommand ??= new DelegateCommand(() => RaisePropertyChanged(nameof(Session)));
}
