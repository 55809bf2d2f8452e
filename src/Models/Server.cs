using System.Security;
using System.Security.Cryptography.X509Certificates;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.Models;

// A connection server. What it knows is plain state here; every request to the server (connect, the authentication
// steps, launch, log off, reset, restart, disconnect) is a later issue.
public partial class Server : IServer
{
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

    public void Disconnect(bool notify = true) => throw new NotImplementedException();

}
