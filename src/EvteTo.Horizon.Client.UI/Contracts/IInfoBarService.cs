/*
 * Shows a piece of text content attached to the window that the native handle identifies.
 */
namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IInfoBarService
{
    void Show(nint hwnd, string content);
}
