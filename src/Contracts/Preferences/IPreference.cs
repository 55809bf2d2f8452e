/*
 * Holds the user's global settings and the list of saved servers. Load and Save cover the whole
 * set, and SaveServer covers a single server. Per-server settings are reached through GetServer by
 * Uri, and RemoveServer drops a server by Uri.
 */
namespace EvteTo.Horizon.Client.Contracts.Preferences;

// The user's preferences: global values, the saved servers and their settings.
public interface IPreference
{
    bool LoginAsCurrentUserInitialized { get; }
    bool LoginAsCurrentUser { get; set; }
    Uri? AutoConnectServer { get; set; }
    string? SkippedVersion { get; set; }
    bool AutoCheckForUpdate { get; set; }
    bool AutoUpdateMessagePopUp { get; set; }
    ApplicationReconnectBehavior AppReconnectBehavior { get; set; }
    /// <summary>
    /// Monitor indices in the same form as ISessionPreference.SelectedMonitors.
    /// IMonitorService.IsValidateMonitors can check such a list, and null means no selection is
    /// stored.
    /// </summary>
    IEnumerable<int>? AppSelectedMonitors { get; set; }
    bool BlastAllowBlastCodec { get; set; }
    bool BlastAllowH264 { get; set; }
    bool BlastAllowH264YUV444 { get; set; }
    bool BlastAllowHEVC { get; set; }
    bool BlastAllowHEVCYUV444 { get; set; }
    bool BlastAllowHDR { get; set; }
    bool BlastAllowAV1 { get; set; }
    bool BlastThroughProxy { get; set; }
    bool DisableDisplayNetworkState { get; set; }
    bool WebrtcSharingAllowed { get; set; }
    bool IsWebRTCRedirectionEnabled { get; set; }
    bool DataSharingAllowed { get; set; }
    bool GeoSharingAllowed { get; set; }
    bool ShowBluetoothIcon { get; set; }
    IEnumerable<string> SharingDirectories { get; set; }
    bool SharingHomeDirectory { get; set; }
    bool SharingAccessRemovable { get; set; }
    /// <summary>
    /// A settable dirty flag that sits next to the sharing directories, so code that applies them
    /// can clear it afterwards.
    /// </summary>
    bool IsSharingDirectoriesDirty { get; set; }
    /// <summary>
    /// Both certificate modes have nullable policy counterparts of the same enum in IGroupPolicies.
    /// </summary>
    CertificateVerifyMode CertificateVerification { get; set; }
    ProtocolConnectionCertCheckMode ProtocolCertCheckMode { get; set; }
    string? RtavWebcam { get; set; }
    string? RtavMicrophone { get; set; }
    AudioOutDeviceSelectOption AudioOutOption { get; set; }
    string? AudioOutDevice { get; set; }
    PrinterRedirectionOption PrinterRedirOption { get; set; }

    /// <summary>
    /// Read-only for callers; the list changes only through GetServer and RemoveServer.
    /// </summary>
    IReadOnlyList<IServerPreference> Servers { get; }
    /// <summary>
    /// Declared non-nullable, so callers do not null-check the returned server preference.
    /// </summary>
    IServerPreference GetServer(Uri uri);
    void RemoveServer(Uri uri);

    void Load();
    void Save();
    void SaveServer(IServerPreference server);
}
