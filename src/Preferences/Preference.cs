using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.Preferences;

// The user's preferences, kept in preference.json under the given directory (the application's data directory).
// Every change is written at once; Load() reads the file back, keeping the objects the callers hold.
public class Preference : PreferenceValues, IPreference
{
    public const string FileName = "preference.json";

    private readonly List<ServerPreference> servers = new();

    public Preference(string directory)
    {
        FilePath = Path.Combine(directory, FileName);
        Changed = Save;
        // When there is no file yet, every property keeps its default.
        Load();
    }

    public string FilePath { get; }

    /// <summary>
    /// Tells whether the value was ever stored, which Get(false) cannot: it reads the same false
    /// when nothing is stored.
    /// </summary>
    public bool LoginAsCurrentUserInitialized => Values.ContainsKey(nameof(LoginAsCurrentUser));
    public bool LoginAsCurrentUser { get => Get(false); set => Set(value); }
    public Uri? AutoConnectServer { get => Get<Uri?>(null); set => Set(value); }
    public string? SkippedVersion { get => Get<string?>(null); set => Set(value); }
    public bool AutoCheckForUpdate { get => Get(true); set => Set(value); }
    public bool AutoUpdateMessagePopUp { get => Get(true); set => Set(value); }
    public ApplicationReconnectBehavior AppReconnectBehavior { get => Get(ApplicationReconnectBehavior.ShowPrompt); set => Set(value); }
    public IEnumerable<int>? AppSelectedMonitors { get => Get<IEnumerable<int>?>(null); set => Set(value); }
    public bool BlastAllowBlastCodec { get => Get(true); set => Set(value); }
    public bool BlastAllowH264 { get => Get(true); set => Set(value); }
    public bool BlastAllowH264YUV444 { get => Get(false); set => Set(value); }
    public bool BlastAllowHEVC { get => Get(true); set => Set(value); }
    public bool BlastAllowHEVCYUV444 { get => Get(false); set => Set(value); }
    public bool BlastAllowHDR { get => Get(false); set => Set(value); }
    public bool BlastAllowAV1 { get => Get(true); set => Set(value); }
    public bool BlastThroughProxy { get => Get(false); set => Set(value); }
    public bool DisableDisplayNetworkState { get => Get(false); set => Set(value); }
    public bool WebrtcSharingAllowed { get => Get(true); set => Set(value); }
    public bool IsWebRTCRedirectionEnabled { get => Get(true); set => Set(value); }
    public bool DataSharingAllowed { get => Get(false); set => Set(value); }
    public bool GeoSharingAllowed { get => Get(false); set => Set(value); }
    public bool ShowBluetoothIcon { get => Get(false); set => Set(value); }
    public IEnumerable<string> SharingDirectories { get => Get<IEnumerable<string>>(Array.Empty<string>()); set => Set(value); }
    public bool SharingHomeDirectory { get => Get(false); set => Set(value); }
    public bool SharingAccessRemovable { get => Get(false); set => Set(value); }
    /// <summary>
    /// Kept outside Values, so this is never written to the file and starts false on each run.
    /// </summary>
    public bool IsSharingDirectoriesDirty { get; set; }
    public CertificateVerifyMode CertificateVerification { get => Get(CertificateVerifyMode.CertCheckModeWarn); set => Set(value); }
    public ProtocolConnectionCertCheckMode ProtocolCertCheckMode { get => Get(ProtocolConnectionCertCheckMode.CertCheckModeWarn); set => Set(value); }
    public string? RtavWebcam { get => Get<string?>(null); set => Set(value); }
    public string? RtavMicrophone { get => Get<string?>(null); set => Set(value); }
    public AudioOutDeviceSelectOption AudioOutOption { get => Get(AudioOutDeviceSelectOption.DefaultDevice); set => Set(value); }
    public string? AudioOutDevice { get => Get<string?>(null); set => Set(value); }
    public PrinterRedirectionOption PrinterRedirOption { get => Get(PrinterRedirectionOption.AllPrinters); set => Set(value); }

    public IReadOnlyList<IServerPreference> Servers => servers;

    /// <summary>
    /// A new entry is added to the list but not written until the next Save.
    /// </summary>
    public IServerPreference GetServer(Uri uri) => Find(uri) ?? Add(new ServerPreference(uri));

    public void RemoveServer(Uri uri)
    {
        // An unknown URI changes nothing and writes nothing.
        if (Find(uri) is { } server)
        {
            servers.Remove(server);
            Save();
        }
    }

    public void Load()
    {
        if (!File.Exists(FilePath))
        {
            return;
        }
        JsonObject json;
        try
        {
            json = JsonNode.Parse(File.ReadAllText(FilePath))!.AsObject();
        }
        catch (JsonException)
        {
            // A file left unreadable (cut short): the preferences start again from their defaults.
            return;
        }
        // With no "Values" object, every preference falls back to its default.
        Values = json["Values"]?.AsObject() ?? new JsonObject();
        foreach (var node in json[nameof(Servers)]?.AsArray() ?? new JsonArray())
        {
            var server = node!.AsObject();
            // Each server entry must hold its Uri under its own "Values".
            var uri = new Uri(server["Values"]![nameof(ServerPreference.Uri)]!.GetValue<string>());
            (Find(uri) ?? Add(new ServerPreference(uri))).FromJson(server);
        }
    }

    public void Save()
    {
        var json = new JsonObject
        {
            ["Values"] = Values.DeepClone(),
            [nameof(Servers)] = new JsonArray(servers.Select(s => (JsonNode?)s.ToJson()).ToArray()),
        };
        // Without this, the first save into a fresh data directory fails.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // Written beside it, then put in its place: a write cut short leaves the previous file whole.
        File.WriteAllText(FilePath + ".tmp", json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        File.Move(FilePath + ".tmp", FilePath, true);
    }

    public void SaveServer(IServerPreference server)
    {
        if (Find(server.Uri) is null)
        {
            // The server must be a ServerPreference; any other IServerPreference throws
            // InvalidCastException here.
            Add((ServerPreference)server);
        }
        Save();
    }

    /// <summary>
    /// Uri's == compares by value, not by reference.
    /// </summary>
    private ServerPreference? Find(Uri uri) => servers.Find(s => s.Uri == uri);

    private ServerPreference Add(ServerPreference server)
    {
        // A change to this server's values rewrites the whole file.
        server.Changed = Save;
        servers.Add(server);
        return server;
    }
}
