// Stand-in for the Horizon client SDK (not served here): the plain types of its broker API, written for this project's
// server code. The connection server and remote sessions are answered from a JSON data file (see HorizonClient).
namespace EvteTo.Horizon.Client.SDK;

// How the client treats a server certificate that is not valid.
public enum CertificateCheckMode
{
    NeverConnectUntrusted,  // refuse untrusted servers
    WarnUntrusted,          // ask first (AcceptCertificate)
    NoVerification,         // do not check
}

// State of the certificate a server presents (data file "certificate").
public enum BrokerCertificateStatus
{
    Valid,
    Untrusted,
    SelfSigned,
    NameMismatch,
    Expired,
    NotYetValid,
    Revoked,
}

// Kind of passcode a "SecurIdPasscode" screen asks for (screen value "@SecurIdPasscodeAuthType").
public enum HorizonPasscodeAuthType
{
    RadiusPasscodeAuth,
    RsaDisplayPasscodeAuth,
}

// Kind of an entitlement.
public enum EntitlementKind
{
    Desktop,
    Application,
}

// Outcome of an authentication step: Ok with the next screen (null once logged in), or an error and the same screen again.
public sealed record BrokerAuthResult(bool Ok, string? NextScreen, string? Error);

// A desktop or application the server offers (data file "entitlements").
public sealed class BrokerEntitlement
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public EntitlementKind Type { get; init; }
    // Protocol names ("BLAST", "PCOIP", "RDP"); the first is the default.
    public List<string> Protocols { get; init; } = new();
    public bool CanReset { get; init; }
    public bool CanRestart { get; init; }
    // An application the user may open more than once, and the farm it runs on.
    public bool MultiLaunch { get; init; }
    public string? FarmId { get; init; }
    // The application's icon (PNG, base64) and the file types it opens.
    public string? Icon { get; init; }
    public List<string> FileTypes { get; init; } = new();
    // The server logs its sessions off once they are disconnected.
    public bool LogoffAfterDisconnect { get; init; }
}

// A plug-in file the server offers (data file "files"); UpToDate once installed on this machine.
public sealed class BrokerFile
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public bool UpToDate { get; set; }
}

// An SDK call the server refused (unknown server, not logged in, unknown entitlement or session ...).
public sealed class HorizonException(string message) : Exception(message);
