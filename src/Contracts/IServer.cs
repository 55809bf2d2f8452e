/*
 * Represents one connection server. It carries the server's identity, its preferences, and the
 * trust in its certificate. The Submit methods take the credentials for each authentication step.
 * Once the user is logged in, it lists entitlements and sessions and acts on them. Favorites,
 * shortcuts, file associations and plug-in installation also go through it.
 */
using System.Security;
using System.Security.Cryptography.X509Certificates;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Contracts;

// A connection server: its connection, authentication, entitlements and sessions.
public interface IServer
{
    Uri Uri { get; }

    string Name { get; }

    string Description { get; }

    IPreference Preference { get; }

    IServerPreference ServerPreference { get; }

    IParametricPreference? ParametricPreference { get; }

    CertificateState ServerTrustState { get; }

    X509Certificate2Collection PeerCertificates { get; }

    bool IsHideServerInfo { get; }

    bool IsWs1Mode { get; }

    bool IsWS1Access { get; }

    bool IsLoggedIn { get; }

    bool IsAnonymousAuthenticated { get; }

    bool IsSamlAuthenticated { get; }

    bool IsReauthAvailable { get; }

    string SignedInUserName { get; }

    string SignedInUPN { get; }

    bool GetStuffBackConfirmed { get; set; }

    string LastUsedViewType { get; set; }

    string LastUsedDesktop { get; }

    RemoteProtocol? GlobalPreferredProtocol { get; set; }

    IEnumerable<ISession> Sessions { get; }

    IEnumerable<ISession> MeaningfulSessions { get; }

    IEnumerable<ISession> SessionsToForceLogoffAfterDisconnection { get; }

    bool HasDesktopSession { get; }

    bool HasMeaningfulForeverSession { get; }

    void ProceedToConnection(ISecondaryConnection secondaryConnection);

    void SubmitAnonymousLogin(string userName);

    /// <summary>
    /// Passwords, PINs, passcodes and tokencodes are passed as SecureString, while user names and
    /// domains are passed as plain strings.
    /// </summary>
    void SubmitSecurIdPasscode(string userName, SecureString passcode);

    void SubmitSecurIdNextTokencode(SecureString tokencode);

    void SubmitSecurIdPinChange(SecureString newPin, SecureString confirmPin);

    void SubmitWindowsPassword(string userName, SecureString password, string domain);

    void SubmitWindowsPasswordChange(SecureString oldPassword, SecureString newPassword, SecureString confirmPassword);

    void SubmitSmartCardPin(string userName, SecureString pin);

    void ContinueAuthentication();

    void AuthenticationCanceled();

    /// <summary>
    /// The flag is nullable, so a caller can leave the re-authentication mode unspecified.
    /// </summary>
    void CancelLogin(bool? isReAuthentication);

    void GetStuffBack();

    void Disconnect(bool notify = true);

    IEnumerable<IEntitlement> GetEntitlements();

    IEntitlement LookupEntitlement(string entitlementId);

    /// <summary>
    /// Unlike LookupEntitlement, this result is nullable, so callers must handle an entitlement
    /// that has no session.
    /// </summary>
    ISession? LookupSession(string entitlementId);

    void RequestRefreshLaunchItemList(bool silent);

    void RequestEntitlementAction(EntitlementLaunchRequest request);

    IList<string> GetFavoriteList();

    /// <summary>
    /// Takes the whole list of entitlement ids at once rather than a single change.
    /// </summary>
    void SetFavoriteList(List<string> entitlementIds);

    bool ShouldShowResumptionPrompt();

    void LogoffDesktop(string entitlementId);

    void ResetDesktop(string entitlementId);

    void RestartDesktop(string entitlementId);

    void ResetAllApplicationSessions();

    void UserConfirmedShortcutsInstall(bool confirmed);

    /// <summary>
    /// Registering and unregistering file associations are the only asynchronous operations on a
    /// server.
    /// </summary>
    Task RegisterAppAssociationsAsync();

    Task UnregisterAppAssociationsAsync();

    IList<IInstallationFileInfo> GetInstallationFileInfo();

    /// <summary>
    /// Takes installation ids that match IInstallationFileInfo.Id from GetInstallationFileInfo. The
    /// bool result tells the caller whether the installation started.
    /// </summary>
    bool StartFileInstallation(IList<string> installationIds);
}
