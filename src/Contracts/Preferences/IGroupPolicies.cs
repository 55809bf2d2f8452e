/*
 * Exposes the administrator's policies as nullable values, so an unset policy can be told apart
 * from one set to false or zero. The types match the client's settings, and several policies have
 * a non-nullable counterpart in IPreference of the same type.
 */
using Microsoft.Extensions.Logging;

namespace EvteTo.Horizon.Client.Contracts.Preferences;

// Policies set by the administrator; null where a policy is not set.
public interface IGroupPolicies
{
    /// <summary>
    /// The codec switches line up with IPreference's BlastAllow flags (for example BlastAllowAV1
    /// and BlastAllowHEVC) and with the HardwareSupports flags of IClientService.
    /// </summary>
    bool? AllowClientAV1 { get; }
    bool? AllowClientBlastCodec { get; }
    bool? AllowClientH264 { get; }
    bool? AllowClientH264YUV444 { get; }
    bool? AllowClientHDR { get; }
    bool? AllowClientHEVC { get; }
    bool? AllowClientHEVCYUV444 { get; }
    bool? AllowDataSharing { get; }
    bool? AllowDisplayScaling { get; }
    bool? AllowPluginUpdate { get; }
    bool? AllowResolutionDpiSync { get; }
    bool? AllowSSLProxy { get; }
    /// <summary>
    /// Uses the same enum as IPreference.AppReconnectBehavior.
    /// </summary>
    ApplicationReconnectBehavior? AppReconnectBehavior { get; }
    string? AuthHeader { get; }
    bool? AutoCheckForUpdate { get; }
    bool? AutoInstallShortcuts { get; }
    bool? AutoSyncToggleKeys { get; }
    bool? AutoUpdateAllowSkip { get; }
    bool? AutoUpdateAllowed { get; }
    bool? AutoUpdateMessagePopUp { get; }
    string? AutoUpdateURL { get; }
    bool? BlastConnectThroughProxy { get; }
    bool? BlockMultipleInstances { get; }
    /// <summary>
    /// Uses the same enum as IPreference.CertificateVerification, and ProtocolCertCheckMode below
    /// likewise matches IPreference.ProtocolCertCheckMode.
    /// </summary>
    CertificateVerifyMode? CertificateVerification { get; }
    /// <summary>
    /// The DesktopLayout aliases are equal values (for example, Window equals WINDOW_LARGE), so a
    /// policy read through either name compares the same.
    /// </summary>
    DesktopLayout? DesktopLayout { get; }
    string? DesktopName { get; }
    bool? DisableClientIdleTimeOutMessage { get; }
    bool? DisableDisplayNetworkState { get; }
    bool? DisableFileRedirection { get; }
    bool? DisableSDR { get; }
    bool? DisableServerSessionTimeOutMessage { get; }
    bool? DisableSharing { get; }
    string? DisplaySwitchFunctionKey { get; }
    string? DisplaySwitchModifierKey { get; }
    string? DomainName { get; }
    bool? DontDisplayLastUserName { get; }
    bool? EnableFIPSMode { get; }
    bool? EnableHWAcceleration { get; }
    bool? EnableRelativeMouse { get; }
    string? ErrorFooterText { get; }
    /// <summary>
    /// Each hot key is a function-key string plus one modifier-key string. Grab and ungrab also
    /// have a second modifier, and display switch has its own pair.
    /// </summary>
    string? GrabDesktopFunctionKey { get; }
    string? GrabDesktopModifierKey { get; }
    bool? HideAddToStartMenuInAppContextMenu { get; }
    bool? HideAddToStartMenuInDesktopContextMenu { get; }
    bool? HideCreateShortcutToDesktopInAppContextMenu { get; }
    bool? HideCreateShortcutToDesktopInDesktopContextMenu { get; }
    bool? HideDisplayInDesktopContextMenu { get; }
    bool? HideFavoriteInToolbar { get; }
    bool? HideMarkAsFavoriteInAppContextMenu { get; }
    bool? HideMarkAsFavoriteInDesktopContextMenu { get; }
    bool? HideResetDesktopInDesktopContextMenu { get; }
    bool? HideRestartDesktopInDesktopContextMenu { get; }
    bool? HideSettingsInAppContextMenu { get; }
    bool? HideSettingsInDesktopContextMenu { get; }
    bool? HideSettingsInNotificationMenu { get; }
    bool? HideSettingsInToolbar { get; }
    (int Width, int Height)? LockedScreenSize { get; }
    string? LogFileDirectory { get; }
    bool? LogInAsCurrentUser { get; }
    bool? LogInAsCurrentUserDefault { get; }
    /// <summary>
    /// This is the Microsoft.Extensions.Logging LogLevel, which is why the logging namespace is
    /// imported.
    /// </summary>
    LogLevel? LogLevel { get; }
    /// <summary>
    /// MaxDaysKept and MaxDebugLogs are plain counts for log retention; null leaves retention to
    /// the client's own setting.
    /// </summary>
    int? MaxDaysKept { get; }
    int? MaxDebugLogs { get; }
    bool? MinimizeToTaskBar { get; }
    bool? NonInteractiveEnabled { get; }
    string? PasscodeLabel { get; }
    ProtocolConnectionCertCheckMode? ProtocolCertCheckMode { get; }
    string? SecondGrabDesktopModifierKey { get; }
    string? SecondUngrabDesktopModifierKey { get; }
    /// <summary>
    /// The server address is plain text here, whereas IParametricPreference.ServerUri is already a
    /// Uri.
    /// </summary>
    string? ServerURL { get; }
    bool? ShowBluetoothIcon { get; }
    string? UnauthenticatedAccessAccount { get; }
    string? UngrabDesktopFunctionKey { get; }
    string? UngrabDesktopModifierKey { get; }
    bool? UsbRedirInstalled { get; }
    string? UsernameLabel { get; }
}
