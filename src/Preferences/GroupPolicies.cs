/*
 * Each property reads the registry value whose name is the caller's member name, through
 * CallerMemberName, so renaming a property changes which value it reads. All values are read once,
 * when the object is built, into a dictionary that ignores case; the internal constructor accepts
 * a ready dictionary instead of the registry. A value that is missing, empty, of another type or
 * unparsable gives null. Callers such as ServerService.Startup treat null as no policy and use the
 * user's preference instead.
 */
using System.Runtime.CompilerServices;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace EvteTo.Horizon.Client.Preferences;

// The administrator's policies: the values under the client's policy key, HKLM winning over HKCU, read once.
// A value is named as the property; a flag is a DWORD (0/1) or "true"/"false", a choice a DWORD or the member's name,
// LockedScreenSize is "WIDTHxHEIGHT". Not on Windows, nothing is set.
public class GroupPolicies : IGroupPolicies
{
    /// <summary>
    /// The same subkey path is opened under both hives.
    /// </summary>
    public const string PolicyKey = @"SOFTWARE\Policies\EvteTo\EvteTo Horizon Client";

    /// <summary>
    /// Filled by the constructor and never changed afterwards.
    /// </summary>
    private readonly Dictionary<string, object> values;

    public GroupPolicies() : this(ReadRegistry())
    {
    }

    internal GroupPolicies(IDictionary<string, object> values)
    {
        // The copy ignores case, so a key "allowclienth264" answers AllowClientH264. Keys that
        // differ only in case make this constructor throw ArgumentException.
        this.values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The property name is passed to Flag implicitly as the value name.
    /// </summary>
    public bool? AllowClientAV1 => Flag();
    public bool? AllowClientBlastCodec => Flag();
    public bool? AllowClientH264 => Flag();
    public bool? AllowClientH264YUV444 => Flag();
    public bool? AllowClientHDR => Flag();
    public bool? AllowClientHEVC => Flag();
    public bool? AllowClientHEVCYUV444 => Flag();
    public bool? AllowDataSharing => Flag();
    public bool? AllowDisplayScaling => Flag();
    public bool? AllowPluginUpdate => Flag();
    public bool? AllowResolutionDpiSync => Flag();
    public bool? AllowSSLProxy => Flag();
    public ApplicationReconnectBehavior? AppReconnectBehavior => Choice<ApplicationReconnectBehavior>();
    public string? AuthHeader => Text();
    public bool? AutoCheckForUpdate => Flag();
    public bool? AutoInstallShortcuts => Flag();
    public bool? AutoSyncToggleKeys => Flag();
    public bool? AutoUpdateAllowSkip => Flag();
    public bool? AutoUpdateAllowed => Flag();
    public bool? AutoUpdateMessagePopUp => Flag();
    public string? AutoUpdateURL => Text();
    public bool? BlastConnectThroughProxy => Flag();
    public bool? BlockMultipleInstances => Flag();
    public CertificateVerifyMode? CertificateVerification => Choice<CertificateVerifyMode>();
    public DesktopLayout? DesktopLayout => Choice<DesktopLayout>();
    public string? DesktopName => Text();
    public bool? DisableClientIdleTimeOutMessage => Flag();
    public bool? DisableDisplayNetworkState => Flag();
    public bool? DisableFileRedirection => Flag();
    public bool? DisableSDR => Flag();
    public bool? DisableServerSessionTimeOutMessage => Flag();
    public bool? DisableSharing => Flag();
    public string? DisplaySwitchFunctionKey => Text();
    public string? DisplaySwitchModifierKey => Text();
    public string? DomainName => Text();
    public bool? DontDisplayLastUserName => Flag();
    public bool? EnableFIPSMode => Flag();
    public bool? EnableHWAcceleration => Flag();
    public bool? EnableRelativeMouse => Flag();
    public string? ErrorFooterText => Text();
    public string? GrabDesktopFunctionKey => Text();
    public string? GrabDesktopModifierKey => Text();
    public bool? HideAddToStartMenuInAppContextMenu => Flag();
    public bool? HideAddToStartMenuInDesktopContextMenu => Flag();
    public bool? HideCreateShortcutToDesktopInAppContextMenu => Flag();
    public bool? HideCreateShortcutToDesktopInDesktopContextMenu => Flag();
    public bool? HideDisplayInDesktopContextMenu => Flag();
    public bool? HideFavoriteInToolbar => Flag();
    public bool? HideMarkAsFavoriteInAppContextMenu => Flag();
    public bool? HideMarkAsFavoriteInDesktopContextMenu => Flag();
    public bool? HideResetDesktopInDesktopContextMenu => Flag();
    public bool? HideRestartDesktopInDesktopContextMenu => Flag();
    public bool? HideSettingsInAppContextMenu => Flag();
    public bool? HideSettingsInDesktopContextMenu => Flag();
    public bool? HideSettingsInNotificationMenu => Flag();
    public bool? HideSettingsInToolbar => Flag();
    /// <summary>
    /// "1920x1080" or "1920X1080" gives (1920, 1080). "1920x" splits into "1920" and an empty part,
    /// which fails TryParse and gives null. "1x2x3" has three parts and also gives null.
    /// </summary>
    public (int Width, int Height)? LockedScreenSize =>
        Text()?.Split('x', 'X') is [var w, var h] && int.TryParse(w, out var width) && int.TryParse(h, out var height)
            ? (width, height) : null;
    public string? LogFileDirectory => Text();
    public bool? LogInAsCurrentUser => Flag();
    public bool? LogInAsCurrentUserDefault => Flag();
    public LogLevel? LogLevel => Choice<LogLevel>();
    /// <summary>
    /// A DWORD arrives as int. A string is parsed, and any other registry type (QWORD, binary)
    /// gives null.
    /// </summary>
    public int? MaxDaysKept => Number();
    public int? MaxDebugLogs => Number();
    public bool? MinimizeToTaskBar => Flag();
    public bool? NonInteractiveEnabled => Flag();
    public string? PasscodeLabel => Text();
    public ProtocolConnectionCertCheckMode? ProtocolCertCheckMode => Choice<ProtocolConnectionCertCheckMode>();
    public string? SecondGrabDesktopModifierKey => Text();
    public string? SecondUngrabDesktopModifierKey => Text();
    public string? ServerURL => Text();
    public bool? ShowBluetoothIcon => Flag();
    public string? UnauthenticatedAccessAccount => Text();
    public string? UngrabDesktopFunctionKey => Text();
    public string? UngrabDesktopModifierKey => Text();
    public bool? UsbRedirInstalled => Flag();
    public string? UsernameLabel => Text();

    /// <summary>
    /// Returns an empty dictionary on other systems, so every policy is null there.
    /// </summary>
    private static Dictionary<string, object> ReadRegistry()
    {
        var read = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        if (!OperatingSystem.IsWindows())
        {
            return read;
        }
        // HKCU is read first and HKLM second, so a name found in both keeps the HKLM value.
        foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
        {
            using var key = hive.OpenSubKey(PolicyKey);
            // A missing key gives null here and is treated as having no values.
            foreach (var name in key?.GetValueNames() ?? [])
            {
                if (key!.GetValue(name) is { } value)
                {
                    read[name] = value;
                }
            }
        }
        return read;
    }

    private object? Value(string name) => values.TryGetValue(name, out var value) ? value : null;

    /// <summary>
    /// An empty string counts as unset. A DWORD stored under a text policy also gives null.
    /// </summary>
    private string? Text([CallerMemberName] string name = "") => Value(name) is string text && text.Length > 0 ? text : null;

    private int? Number([CallerMemberName] string name = "") => Value(name) switch
    {
        int number => number,
        string text when int.TryParse(text, out var number) => number,
        _ => null,
    };

    /// <summary>
    /// "true" or "False" is parsed by bool.TryParse, ignoring case. Anything else goes through
    /// Number: the string "1" or DWORD 1 gives true, 0 gives false, and "yes" gives null.
    /// </summary>
    private bool? Flag([CallerMemberName] string name = "") => Value(name) switch
    {
        string text when bool.TryParse(text, out var flag) => flag,
        _ => Number(name) is { } number ? number != 0 : null,
    };

    /// <summary>
    /// Names match ignoring case, and Enum.TryParse also accepts digit strings such as "2". Neither
    /// a DWORD nor a digit string is checked against the defined members, so 99 becomes the value
    /// 99.
    /// </summary>
    private T? Choice<T>([CallerMemberName] string name = "") where T : struct, Enum => Value(name) switch
    {
        string text when Enum.TryParse<T>(text, true, out var choice) => choice,
        int number => (T)Enum.ToObject(typeof(T), number),
        _ => null,
    };
}
