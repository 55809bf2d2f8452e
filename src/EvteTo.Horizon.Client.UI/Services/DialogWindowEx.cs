/*
 * Wraps a Prism IDialogWindow so callers can close, show, hide, activate and watch it through
 * IDialogWindowEx. Closed and Closing subscriptions go straight to the wrapped window. IsWindow,
 * Activate and Hide act only when the wrapped object is a WPF Window; otherwise they return false
 * or do nothing.
 */
using System.ComponentModel;
using System.Windows;
using Prism.Services.Dialogs;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.UI.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

public class DialogWindowEx : IDialogWindowEx
{
    private IDialogWindow? DialogWindow { get; set; }

    public DialogWindowEx(IDialogWindow dialogWindow)
    {
        DialogWindow = dialogWindow;
    }

    /// <summary>
    /// False both when the wrapped dialog is not a WPF Window and when the IsWindow extension check
    /// on it fails.
    /// </summary>
    public bool IsWindow => DialogWindow is Window window &&
                            window.IsWindow();

    public event EventHandler Closed
    {
        add => DialogWindow!.Closed += value;
        remove => DialogWindow!.Closed -= value;
    }

    public event CancelEventHandler Closing
    {
        add => DialogWindow!.Closing += value;
        remove => DialogWindow!.Closing -= value;
    }

    public void Activate()
    {
        if (DialogWindow is Window window)
        {
            // A minimized window is restored first, since Activate alone does not bring it out of
            // the minimized state.
            if (window.WindowState == WindowState.Minimized)
            {
                window.RestoreWindow();
            }

            window.Activate();
        }
    }

    public void Close()
    {
        DialogWindow?.Close();
    }

    public void Show()
    {
        DialogWindow?.Show();
    }

    public void Hide()
    {
        if (DialogWindow is Window window)
        {
            window.Hide();
        }
    }
}
