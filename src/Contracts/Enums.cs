using System.ComponentModel;

namespace EvteTo.Horizon.Client.Contracts;

// The process exit code (0 is a normal exit).
public enum ExitCode
{
    MultipleInstances = 1,
    MultipleInstances_URI,
    OperationFailed,
    AuthenticationFailed,
    CertificateError,
    ServerConnectionError,
    ServerSessionTimedOut,
    LaunchFailed,
    EntitlementNotFound,
}

// How the client was started with arguments.
public enum ParametricType
{
    None,
    URI,
    API,
    CommandLine,
}

public enum ErrorTypes
{
    [Description("Error")]
    General,
    [Description("Authentication Error")]
    NotAuthenticated,
    [Description("Entitlement Error")]
    NotEntitled,
    [Description("Session Error")]
    KillSession,
    [Description("Server Configuration Error")]
    BrokerConfiguration,
    [Description("Secure Tunnel Error")]
    Tunnel,
}

// Trust in the certificate of the connected server.
public enum CertificateState
{
    None,
    Unknown,
    WarnCertificateTrust,
    NotTrusted,
    Suspicious,
    Bad,
}

public enum PeerCertificateErrorCode
{
    Success,
    Invalid,
    Expired,
    Deprecated,
    Untrusted,
    ErrUntrustedSelfSigned,
    ErrCertificateName,
    Handshake_CertificateRevoked,
    Handshake_CertificateNotYetValid,
    Handshake_CertificateExpired,
    Exchange_ServerUntrustedRoot,
}

public enum RemoteProtocol
{
    BLAST,
    PCOIP,
    RDP,
}

// The order matters: the layouts up to FullScreen cover whole monitors.
public enum DesktopLayout
{
    ALL_MONITORS,
    FULLSCREEN,
    WINDOW_LARGE,
    WINDOW_SMALL,
    CUSTOM,

    FullScreenMultiMonitors = ALL_MONITORS,
    FullScreen = FULLSCREEN,
    Window = WINDOW_LARGE,
    Custom = CUSTOM,
}

// The pages of the server settings.
public enum SettingType
{
    GeneralUserSettings,
    Application,
    Desktop,
    Sessions,
    Blast,
    OnScreenKeyboard,
    Sharing,
    GeolocationSharing,
    RtavMediaOptimization,
    EvtetoIntegratedPrinting,
    CallsSharing,
    MultiLaunch,

    APP = Application,
    DESKTOP = Desktop,
    Shared = Sharing,
}

// Server certificate checking; the default warns before connecting to an untrusted server.
public enum CertificateVerifyMode
{
    CertCheckModeWarn,
    CertCheckModeNever,
    CertCheckModeNone,
}

// Certificate checking of the remote protocol connection.
public enum ProtocolConnectionCertCheckMode
{
    CertCheckModeWarn,
    CertCheckModeNever,
    CertCheckModeNone,
}

public enum PrinterRedirectionOption
{
    AllPrinters,
    CustomPrintersLocalOnly,
}

public enum ApplicationReconnectBehavior
{
    ShowPrompt,
    DontReopen,
}

// The order matters: every state from Downloading on is a download in progress or done.
public enum AutoUpdateState
{
    None,
    UrlUnsecure,
    CheckingUpdate,
    WaitForDownload,
    NoNewVersion,
    Downloading,
    Verifying,
    Extracting,
    WaitForInstall,
    DownloadFailed,
}

// Where an entitlement comes from.
public enum EntitlementSource
{
    Horizon,
    WINDOWS_365,
}

[Flags]
public enum ToggleKey
{
    None = 0,
    NumLock = 1,
    CapsLock = 2,
    ScrollLock = 4,
}
