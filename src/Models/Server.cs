using System.Security;
using System.Security.Cryptography.X509Certificates;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Models;

// A connection server. What it knows is plain state here; every request to the server (connect, the authentication
// steps, launch, log off, reset, restart, disconnect) is a later issue.
public class Server : IServer
{
    private readonly List<Session> sessions = new();
    private readonly List<Entitlement> entitlements = new();
    private readonly List<IInstallationFileInfo> installationFiles = new();
    private IList<string> favorites = new List<string>();

    public Server(Uri uri, IServerPreference serverPreference, IPreference preference)
    {
        Uri = uri;
        ServerPreference = serverPreference;
        Preference = preference;
    }

    public Uri Uri { get; }

    public string Name => Uri.Host;

    public string Description { get; set; }

    public IPreference Preference { get; }

    public IServerPreference ServerPreference { get; }

    public IParametricPreference? ParametricPreference { get; set; }

    public CertificateState ServerTrustState { get; set; }

    public X509Certificate2Collection PeerCertificates { get; } = new();

    public bool IsHideServerInfo { get; set; }

    public bool IsWs1Mode { get; set; }

    public bool IsWS1Access { get; set; }

    public bool IsLoggedIn { get; set; }

    public bool IsAnonymousAuthenticated { get; set; }

    public bool IsSamlAuthenticated { get; set; }

    public bool IsReauthAvailable { get; set; }

    public string SignedInUserName { get; set; }

    public string SignedInUPN { get; set; }

    public bool GetStuffBackConfirmed { get; set; }

    public string LastUsedViewType { get; set; } = "AllView";

    public string LastUsedDesktop { get; set; }

    public RemoteProtocol? GlobalPreferredProtocol { get; set; }

    public IEnumerable<ISession> Sessions => sessions;

    public IEnumerable<ISession> MeaningfulSessions => sessions.Where(s => !s.InPrelaunchMode);

    public IEnumerable<ISession> SessionsToForceLogoffAfterDisconnection => Enumerable.Empty<ISession>();

    public bool HasDesktopSession => sessions.Any(s => s.IsDesktop);

    public bool HasMeaningfulForeverSession => MeaningfulSessions.Any();

    public IEnumerable<IEntitlement> GetEntitlements() => entitlements;

    public IEntitlement LookupEntitlement(string entitlementId) => entitlements.FirstOrDefault(e => e.Id == entitlementId);

    public ISession? LookupSession(string entitlementId) => sessions.FirstOrDefault(s => s.EntitlementId == entitlementId);

    public IList<string> GetFavoriteList() => favorites;

    public void SetFavoriteList(List<string> entitlementIds) => favorites = entitlementIds;

    public bool ShouldShowResumptionPrompt() =>
        Preference.AppReconnectBehavior == ApplicationReconnectBehavior.ShowPrompt && sessions.Any(s => s.IsApplication);

    public IList<IInstallationFileInfo> GetInstallationFileInfo() => installationFiles;

    public void ProceedToConnection(ISecondaryConnection secondaryConnection) => throw new NotImplementedException();

    public void SubmitAnonymousLogin(string userName) => throw new NotImplementedException();

    public void SubmitSecurIdPasscode(string userName, SecureString passcode) => throw new NotImplementedException();

    public void SubmitSecurIdNextTokencode(SecureString tokencode) => throw new NotImplementedException();

    public void SubmitSecurIdPinChange(SecureString newPin, SecureString confirmPin) => throw new NotImplementedException();

    public void SubmitWindowsPassword(string userName, SecureString password, string domain) => throw new NotImplementedException();

    public void SubmitWindowsPasswordChange(SecureString oldPassword, SecureString newPassword, SecureString confirmPassword) => throw new NotImplementedException();

    public void SubmitSmartCardPin(string userName, SecureString pin) => throw new NotImplementedException();

    public void ContinueAuthentication() => throw new NotImplementedException();

    public void AuthenticationCanceled() => throw new NotImplementedException();

    public void CancelLogin(bool? isReAuthentication) => throw new NotImplementedException();

    public void GetStuffBack() => throw new NotImplementedException();

    public void Disconnect(bool notify = true) => throw new NotImplementedException();

    public void RequestRefreshLaunchItemList(bool silent) => throw new NotImplementedException();

    public void RequestEntitlementAction(EntitlementLaunchRequest request) => throw new NotImplementedException();

    public void LogoffDesktop(string entitlementId) => throw new NotImplementedException();

    public void ResetDesktop(string entitlementId) => throw new NotImplementedException();

    public void RestartDesktop(string entitlementId) => throw new NotImplementedException();

    public void ResetAllApplicationSessions() => throw new NotImplementedException();

    public void UserConfirmedShortcutsInstall(bool confirmed) => throw new NotImplementedException();

    public Task RegisterAppAssociationsAsync() => throw new NotImplementedException();

    public Task UnregisterAppAssociationsAsync() => throw new NotImplementedException();

    public bool StartFileInstallation(IList<string> installationIds) => throw new NotImplementedException();
}
