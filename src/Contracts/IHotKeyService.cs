/*
 * Declares hot key registration for a session's desktop and for a window by handle, plus key press
 * handling.
 */
namespace EvteTo.Horizon.Client.Contracts;

public interface IHotKeyService
{
    void RegisterDesktopHotKeys(ISession session);

    void RegisterGrabDesktopHotKey(nint windowPtr);

    void UnregisterGrabDesktopHotKey(nint windowPtr);

    void HotKeyPressed(object sender, uint key, uint modifier);
}
