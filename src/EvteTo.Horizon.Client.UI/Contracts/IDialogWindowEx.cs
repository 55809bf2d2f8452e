/*
 * A handle on a shown dialog window: Closing lets a handler cancel the close, and Closed follows a
 * completed one.
 */
using System.ComponentModel;

namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IDialogWindowEx
{
    bool IsWindow { get; }

    event EventHandler Closed;

    event CancelEventHandler Closing;

    void Activate();

    void Close();

    void Show();

    void Hide();
}
