/*
 * The dialog reads Files and the up-to-date state straight from the installation service.
 * Installing collects the ids of files not marked up to date, then closes; both remind commands
 * call DelayInstall with their own delay, then close. OnDialogOpened reads the ShowUpToDate flag
 * and raises the computed properties, because they read the service and raise no changes on their
 * own.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.UI.Contracts;

namespace EvteTo.Horizon.Client.UI.ViewModels;

// The plug-in files the server offers: install those not up to date, or remind later.
internal class FileInstallationViewModel : BindableBase, IDialogAware
{
    private readonly IFileInstallationService fileInstallationService;
    private DelegateCommand installCommand;
    private DelegateCommand remindLaterCommand;
    private DelegateCommand remindNextWeekCommand;
    private bool showUpToDate;

    public FileInstallationViewModel(IFileInstallationService fileInstallationService)
    {
        this.fileInstallationService = fileInstallationService;
    }

    public event Action<IDialogResult> RequestClose;

    public string Title => "Plug-in Installation";

    public IList<IInstallationFileInfo> Files => fileInstallationService.Files;

    /// <summary>
    /// The notice appears only when the opener asked for it. For example, ShowUpToDate false hides
    /// it even when every file is current.
    /// </summary>
    public bool IsUpToDateVisible => showUpToDate && fileInstallationService.AreFilesUpToDate;

    public bool CanInstall => !fileInstallationService.AreFilesUpToDate;

    public DelegateCommand InstallCommand => installCommand ??= new DelegateCommand(() =>
    {
        // UpToDate != true also picks files whose state is null. When there is no file list, the
        // service receives an empty list.
        var ids = Files?.Where(f => f.UpToDate != true).Select(f => f.Id).ToList() ?? new List<string>();
        fileInstallationService.InstallFiles(ids);
        Close();
    });

    public DelegateCommand RemindLaterCommand => remindLaterCommand ??= new DelegateCommand(() => Delay(DelayToMethod.JustThisTime));

    public DelegateCommand RemindNextWeekCommand => remindNextWeekCommand ??= new DelegateCommand(() => Delay(DelayToMethod.OneWeek));

    private void Delay(DelayToMethod delayTo)
    {
        fileInstallationService.DelayInstall(delayTo);
        Close();
    }

    /// <summary>
    /// Closes with an empty result, so the opener is not told which choice was made.
    /// </summary>
    private void Close() => RequestClose?.Invoke(new DialogResult());

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        showUpToDate = parameters.GetValue<bool>("ShowUpToDate");
        RaisePropertyChanged(nameof(Files));
        RaisePropertyChanged(nameof(IsUpToDateVisible));
        RaisePropertyChanged(nameof(CanInstall));
    }
}
