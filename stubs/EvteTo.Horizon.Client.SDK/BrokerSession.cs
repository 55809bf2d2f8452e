// Stand-in for the Horizon client SDK's remote session (not served here): a session opened by Launch, which lives on the
// server until logged off, reset or restarted, and a plain stand-in for its remote display. No display is drawn: it keeps
// what the client tells it (window state, display settings, hooked keys, sharing switches) and reports a hooked key
// pressed inside it.
namespace EvteTo.Horizon.Client.SDK;

public sealed class BrokerSession(string id, string entitlementId, string user, string protocol)
{
    private readonly HashSet<(uint Key, uint Modifier)> hookedKeys = new();

    public string Id { get; } = id;
    public string EntitlementId { get; } = entitlementId;
    public string User { get; } = user;
    public string Protocol { get; } = protocol;

    // The server logs the session off once it is disconnected.
    public bool LogoffAfterDisconnect { get; init; }

    // The applications running in it (an application session runs the one launched).
    public List<string> RunningApplications { get; } = new();

    // The display's window: in front with the input grabbed, or minimised.
    public bool Foreground { get; private set; }
    public bool Grabbed { get; private set; }
    public bool Minimized { get; private set; }

    public DisplaySettings Display { get; set; } = new();

    // Input and sharing switches.
    public bool LocalIME { get; set; }
    public int ToggleKeySync { get; set; }
    public bool RelativeMouse { get; set; }
    public bool WebrtcSharing { get; set; }
    public bool Geolocation { get; set; }
    public bool RemovableStorage { get; set; }
    public List<string> SharedFolders { get; set; } = new();

    // The client's handler of a hooked key (key, modifiers) pressed inside the display.
    public Action<uint, uint>? HotKeyPressed { get; set; }

    public void SwitchTo() => (Foreground, Grabbed, Minimized) = (true, true, false);

    public void Minimize() => (Foreground, Grabbed, Minimized) = (false, false, true);

    public void Ungrab() => Grabbed = false;

    // Keys pressed inside the display that go to the client instead of the remote desktop.
    public void HookKey(uint key, uint modifier) => hookedKeys.Add((key, modifier));

    // The user presses a key inside the display: a hooked one goes to the client (true), any other to the remote desktop.
    public bool Press(uint key, uint modifier)
    {
        if (!hookedKeys.Contains((key, modifier)))
        {
            return false;
        }
        HotKeyPressed?.Invoke(key, modifier);
        return true;
    }
}

// What the client asks of a remote display: its layout as the client names it ("FULLSCREEN", "WINDOW_LARGE" ...) and the
// custom window size, the remote resolution and DPI (0: follow the client), the client monitors it uses, display scaling.
public sealed class DisplaySettings
{
    public string Layout { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
    public int ResolutionWidth { get; set; }
    public int ResolutionHeight { get; set; }
    public int Dpi { get; set; }
    public List<int> Monitors { get; set; } = new();
    public bool Scaling { get; set; }
}
