using Prism.Services.Dialogs;

namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IDialogServiceEx : IDialogService
{
    IDialogWindowEx ShowModaless(string name, IDialogParameters parameters = null, Action<IDialogResult> callback = null);

    IDialogWindowEx ShowModaless(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName);
}
