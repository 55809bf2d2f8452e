/*
 * Shows a Prism dialog by its registered name without blocking. It returns the dialog's window, so
 * the caller can later activate, hide or close it.
 */
using Prism.Services.Dialogs;

namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IDialogServiceEx
{
    IDialogWindowEx ShowModaless(string name, IDialogParameters parameters = null, Action<IDialogResult> callback = null);

    IDialogWindowEx ShowModaless(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName);
}
