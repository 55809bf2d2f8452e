namespace EvteTo.Horizon.Client.Contracts;

// Declared in Contracts (not UI.Contracts): HotkeyService.cs and MainAppService.cs both import only this one.
public interface IHotKeyService
{
    void RegisterDesktopHotKeys(ISession session);

    void RegisterGrabDesktopHotKey(nint windowPtr);

    void UnregisterGrabDesktopHotKey(nint windowPtr);

    void HotKeyPressed(object sender, uint key, uint modifier);
}
