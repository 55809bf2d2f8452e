using System.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.SDK;

namespace EvteTo.Horizon.Client.Models;

// A connection server: connecting and signing in through the SDK (the certificate, each screen the server asks for,
// logged in), publishing the server events, and logging out. Entitlements and sessions are in Server.Sessions.cs.
public partial class Server : IServer
{
    private readonly ILogger logger;

    public Server(Uri uri, IServerPreference serverPreference, IPreference preference, IEventAggregator eventAggregator, ILogger logger)
    {
        Uri = uri;
        ServerPreference = serverPreference;
        Preference = preference;
        EventAggregator = eventAggregator;
        this.logger = logger;
    }

    // The SDK connection while connected (null before, after a failure and after logging out).
    internal BrokerConnection? Connection { get; private set; }

    // The signed-in connection that a re-authentication (GetStuffBack) keeps until it signs in again: a cancel
    // returns to it.
    private BrokerConnection? signedIn;

    // The state of the OAuth request the browser has (AuthenticationEndpointService): its answer must bring it back.
    internal string? OAuthState { get; set; }

    internal IEventAggregator EventAggregator { get; }

    // Loads what a logged-in server offers (Server.Sessions.cs), between ServerLoggedInEvent and EntitlementLoadedEvent.
    partial void OnLoggedIn();

    // Disconnects the sessions here (Server.Sessions.cs), before ServerLoggedOutEvent.
    partial void OnLoggedOut();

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

    // Opens a connection: a certificate that is not valid waits for ProceedToConnection (ServerCertificateErrorEvent),
    // else the first screen or logged in; no server there gives ServerConnetionFailedEvent.
    internal void Connect()
    {
        // On a re-authentication the signed-in connection is set aside rather than closed.
        if (IsLoggedIn && Connection?.IsLoggedIn == true)
        {
            // Kept aside: a new connection that fails must not take the signed-in one down with it.
            (signedIn, Connection) = (Connection, null);
        }
        else
        {
            // Otherwise any earlier connection is closed before a new one opens.
            Connection?.Disconnect();
        }
        // Cleared for each attempt. Only SubmitAnonymousLogin sets it again.
        IsAnonymousAuthenticated = false;
        try
        {
            // The command line's refresh token is handed to the new connection.
            Connection = HorizonClient.Current().Connect(Uri.ToString(), ParametricPreference?.RefreshToken);
        }
        catch (HorizonException e)
        {
            ConnectionFailed(e.Message);
            return;
        }

        // Attached to each new connection, since each attempt creates one.
        Connection.SmartCardRemoved += () => EventAggregator.GetEvent<SmartCardRemovedEvent>().Publish(this);

        if (!Connection.CertificatePending)
        {
            // A certificate that is not valid but needs no decision still connects, marked with a
            // trust warning.
            Connected(Connection.CertificateState == BrokerCertificateStatus.Valid ? CertificateState.None : CertificateState.WarnCertificateTrust);
            return;
        }

        logger.For().Warn("The certificate of {server} is {state}.", Uri, Connection.CertificateState);
        // A status with no mapping below is reported as Success.
        EventAggregator.GetEvent<ServerCertificateErrorEvent>().Publish(new ServerCertificateErrorEventArgs
        {
            Server = this,
            Url = Uri.ToString(),
            Error = $"The certificate of {Connection.Address} is not valid ({Connection.CertificateState}).",
            PeerCertificateErrorCode = Connection.CertificateState switch
            {
                BrokerCertificateStatus.Untrusted => PeerCertificateErrorCode.Exchange_ServerUntrustedRoot,
                BrokerCertificateStatus.SelfSigned => PeerCertificateErrorCode.ErrUntrustedSelfSigned,
                BrokerCertificateStatus.NameMismatch => PeerCertificateErrorCode.ErrCertificateName,
                BrokerCertificateStatus.Expired => PeerCertificateErrorCode.Handshake_CertificateExpired,
                BrokerCertificateStatus.NotYetValid => PeerCertificateErrorCode.Handshake_CertificateNotYetValid,
                BrokerCertificateStatus.Revoked => PeerCertificateErrorCode.Handshake_CertificateRevoked,
                _ => PeerCertificateErrorCode.Success,
            },
            Certificates = PeerCertificates,
            SecondaryConnection = new PendingCertificate(Connection),
        });
    }

    public void ProceedToConnection(ISecondaryConnection secondaryConnection)
    {
        // A decision for a connection that has since been replaced is ignored.
        if (secondaryConnection is not PendingCertificate pending || pending.Connection != Connection)
        {
            logger.For().Warn("No certificate of {server} waits for a decision.", Uri);
            return;
        }

        var result = Connection.AcceptCertificate();
        if (result.Ok)
        {
            // An accepted certificate is still marked with a trust warning.
            Connected(CertificateState.WarnCertificateTrust);
        }
        else
        {
            ConnectionFailed(result.Error);
        }
    }

    public void SubmitAnonymousLogin(string userName)
    {
        IsAnonymousAuthenticated = true;
        Submit("AnonymousAuth", ("username", userName));
    }

    public void SubmitSecurIdPasscode(string userName, SecureString passcode)
    {
        // Remembered even when the passcode is then rejected.
        ServerPreference.LastRSAUser = userName;
        Submit("SecurIdPasscode", ("username", userName), ("passcode", passcode.ToPlainString()));
    }

    public void SubmitSecurIdNextTokencode(SecureString tokencode) => Submit("SecurIdNextTokencode", ("tokencode", tokencode.ToPlainString()));

    public void SubmitSecurIdPinChange(SecureString newPin, SecureString confirmPin) =>
        Submit("SecurIdPinChange", ("pin", newPin.ToPlainString()), ("confirmPin", confirmPin.ToPlainString()));

    public void SubmitWindowsPassword(string userName, SecureString password, string domain) =>
        Submit("WindowsPassword", ("username", userName), ("password", password.ToPlainString()), ("domain", domain));

    public void SubmitWindowsPasswordChange(SecureString oldPassword, SecureString newPassword, SecureString confirmPassword) =>
        Submit("WinPwdChange", ("oldPassword", oldPassword.ToPlainString()), ("newPassword", newPassword.ToPlainString()), ("confirmPassword", confirmPassword.ToPlainString()));

    // "SmartCardAuth" or "SmartCardReAuth", whichever the server asks for.
    public void SubmitSmartCardPin(string userName, SecureString pin) =>
        Submit(Connection?.NextScreen ?? "SmartCardAuth", ("username", userName), ("pin", pin.ToPlainString()));

    // Passes the screen asked for now with nothing to enter (disclaimer, SecurID wait, peer certificate), or the OAuth
    // code screen as the signed-in user with the refresh token of the command line.
    public void ContinueAuthentication() =>
        Submit(Connection?.NextScreen, ("username", ParametricPreference?.UserName ?? SignedInUserName), ("code", ParametricPreference?.RefreshToken));

    // The OAuth answer the client's URI brings back (ParametricLauncher): the code for the OAuth screen waiting; an answer
    // that no OAuth screen waits for (signed in already, not connected), or that answers another request than the one
    // this server made, changes nothing.
    internal void SubmitOAuthCode(string code, string? state)
    {
        // All three must hold. The state must equal exactly the one this server sent.
        if (Connection?.NextScreen != "OAuthCode" || OAuthState is null || state != OAuthState)
        {
            logger.For().Warn("No OAuth sign-in at {server} waits for this answer.", Uri);
            return;
        }

        Submit("OAuthCode", ("code", code));
    }

    public void AuthenticationCanceled() => logger.For().Info("The authentication at {server} is cancelled.", Uri);

    public void CancelLogin(bool? isReAuthentication)
    {
        if (isReAuthentication == true)
        {
            // signedIn exists only when the re-authentication began from a live login. The attempt
            // is closed and the old connection is back.
            if (signedIn != null)
            {
                Connection?.Disconnect();
                (Connection, signedIn) = (signedIn, null);
            }
            EventAggregator.GetEvent<ServerReAuthCanceledEvent>().Publish(this);
        }
        else
        {
            // Cancelling a first login logs out entirely.
            Disconnect(false);
        }
    }

    // Both forms log out and return to the server list (ServerLoggingOutEvent when logged in, then ServerLoggedOutEvent).
    public void Disconnect(bool notify = true)
    {
        // notify only reaches the log, so both forms behave the same.
        logger.For().Info("Disconnecting from {server} (notify: {notify}).", Uri, notify);
        LoggedOut();
    }

    internal void LoggedOut()
    {
        // ServerLoggingOutEvent fires only when logged in. ServerLoggedOutEvent always fires.
        if (IsLoggedIn)
        {
            EventAggregator.GetEvent<ServerLoggingOutEvent>().Publish(this);
        }

        Connection?.Disconnect();
        // A connection kept aside for a re-authentication is closed too.
        signedIn?.Disconnect();
        Connection = null;
        IsLoggedIn = false;
        OnLoggedOut();
        EventAggregator.GetEvent<ServerLoggedOutEvent>().Publish(this);
    }

    internal void ConnectionFailed(string message)
    {
        logger.For().Error("{server}: {error}", Uri, message);
        // signedIn is left as it is, so CancelLogin can still return to it.
        Connection?.Disconnect();
        Connection = null;
        EventAggregator.GetEvent<ServerConnetionFailedEvent>().Publish(new ConnectionFailedEventArgs { Server = this, Error = message });
    }

    internal void AuthenticationFailed(string message)
    {
        logger.For().Error("{server}: {error}", Uri, message);
        EventAggregator.GetEvent<ServerAuthenticationFailedEvent>().Publish(new ServerAuthenticationFailedEventArgs { Server = this, Error = message });
    }

    private void Connected(CertificateState trustState)
    {
        ServerTrustState = trustState;
        EventAggregator.GetEvent<ServerConnectedEvent>().Publish(this);
        if (Connection?.Warning is { } warning)
        {
            EventAggregator.GetEvent<ServerGeneralWarningEvent>().Publish(new ServerGeneralWarningEventArgs { Message = warning });
        }
        if (Connection?.ClientVersionWarning is { } version)
        {
            EventAggregator.GetEvent<ClientVersionWarningEvent>().Publish(new ClientVersionWarningEventArgs { Title = Name, Warning = version });
        }
        // This leads to the first screen the server asks for, or straight to logged in.
        Next(null);
    }

    private void Submit(string? screen, params (string Key, string? Value)[] values)
    {
        if (Connection == null || screen == null)
        {
            AuthenticationFailed($"No authentication is pending at {Uri.Host}.");
            return;
        }

        // Null values are dropped, so absent fields are never sent.
        var result = Connection.Submit(screen, values.Where(v => v.Value != null).ToDictionary(v => v.Key, v => v.Value!));
        Next(result.Error);
    }

    // The screen the server asks for now (again with the error of a wrong answer), else logged in.
    private void Next(string? error)
    {
        // Automatic only without an error. After a rejected account the screen is shown instead of
        // being submitted again.
        if (Connection?.NextScreen is "AnonymousAuth" && error is null && ParametricPreference?.Unattended == true)
        {
            // Unattended (kiosk): the broker signs in with the command line's unauthenticated account, else its default one.
            SubmitAnonymousLogin(ParametricPreference.UnauthenticatedAccessAccount ?? Connection.ScreenValues.GetValueOrDefault("@defaultAccount") as string);
        }
        else if (Connection?.NextScreen is { } name)
        {
            // The earlier UPN is kept when the screen gives none.
            SignedInUPN = Connection.ScreenValues.GetValueOrDefault("@upn") as string ?? SignedInUPN;
            if (Connection.ScreenValues.GetValueOrDefault("@peerCertificates") is IEnumerable<byte[]> peers)
            {
                PeerCertificates.Clear();
                // The list is replaced whole with the certificates this screen gives.
                PeerCertificates.AddRange(peers.Select(c => X509CertificateLoader.LoadCertificate(c)).ToArray());
            }
            // "@accounts" and "@defaultAccount" are renamed to the Keys names, and other keys pass
            // as they are. NameMismatch, NotYetValid and Revoked all become Invalid.
            var values = Connection.ScreenValues.ToDictionary(
                v => v.Key switch { "@accounts" => Keys.AnonymousAccounts, "@defaultAccount" => Keys.AnonymousDefaultAccount, _ => v.Key },
                v => v.Value is BrokerCertificateStatus state ? (object?)(state switch
                {
                    BrokerCertificateStatus.Valid => PeerCertificateErrorCode.Success,
                    BrokerCertificateStatus.Expired => PeerCertificateErrorCode.Expired,
                    BrokerCertificateStatus.Untrusted or BrokerCertificateStatus.SelfSigned => PeerCertificateErrorCode.Untrusted,
                    _ => PeerCertificateErrorCode.Invalid,
                }) : v.Value);
            EventAggregator.GetEvent<ServerAuthenticateEvent>().Publish(new AuthenticationScreen(name, this, values, IsLoggedIn, error));
        }
        else if (Connection?.IsLoggedIn == true)
        {
            // Order: logged in, the kept connection dropped, ServerLoggedInEvent, entitlements
            // loaded in OnLoggedIn, then EntitlementLoadedEvent.
            IsLoggedIn = true;
            signedIn?.Disconnect();
            signedIn = null;
            SignedInUserName = Connection.User;
            // User "u" with domain "d" gives "u@d". Without a domain it is just "u".
            SignedInUPN = Connection.Domain == null ? Connection.User : $"{Connection.User}@{Connection.Domain}";
            logger.For().Info("Logged in to {server} as {user}.", Uri, SignedInUPN);
            EventAggregator.GetEvent<ServerLoggedInEvent>().Publish(this);
            OnLoggedIn();
            EventAggregator.GetEvent<EntitlementLoadedEvent>().Publish(this);
        }
        else if (Connection?.NotInCompliance is { } message)
        {
            EventAggregator.GetEvent<NotInComplianceErrorEvent>().Publish(new NotInComplianceErrorEventArgs { Server = this, ErrorMessage = message });
        }
        else
        {
            // Final (a locked account, a closed connection): the page showing may take it over (ConnectingViewModel,
            // AuthenticatingViewModel), else the mode's error handling.
            logger.For().Error("{server}: {error}", Uri, error);
            // The exit code is AuthenticationFailed. A null error gets the closed-connection
            // message.
            EventAggregator.GetEvent<ServerGeneralErrorEvent>().Publish(new ServerGeneralErrorEventArgs
            {
                Server = this, Message = error ?? $"The connection to {Uri.Host} is closed.", Kind = ErrorTypes.NotAuthenticated, ExitCode = ExitCode.AuthenticationFailed,
            });
        }
    }

    // The connection whose certificate waits for the user (ServerCertificateErrorEventArgs.SecondaryConnection).
    private sealed record PendingCertificate(BrokerConnection Connection) : ISecondaryConnection;
}
