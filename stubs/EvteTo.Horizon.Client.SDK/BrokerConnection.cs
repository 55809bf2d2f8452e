// Stand-in for the Horizon client SDK's broker connection (not served here): the certificate decision, each
// authentication screen checked against the accounts of the data file, the entitlement list and the sessions.
namespace EvteTo.Horizon.Client.SDK;

public sealed class BrokerConnection
{
    private readonly ServerState server;
    private readonly CertificateCheckMode mode;
    private readonly List<string> screens;
    private AccountData? account;

    internal BrokerConnection(ServerState server, CertificateCheckMode mode)
    {
        this.server = server;
        this.mode = mode;
        screens = new List<string>(server.Data.Screens);
        Address = HorizonClient.HostOf(server.Data.Address);
        CertificateState = server.Data.Certificate;
        CertificatePending = CertificateState != BrokerCertificateStatus.Valid && mode != CertificateCheckMode.NoVerification;
        IsConnected = true;
        ScreenValues = ValuesFor(NextScreen);
    }

    // Host name of the server.
    public string Address { get; }

    // State of the certificate the server presented.
    public BrokerCertificateStatus CertificateState { get; }

    // True while a certificate that is not valid waits for AcceptCertificate (or Disconnect).
    public bool CertificatePending { get; private set; }

    // False after Disconnect.
    public bool IsConnected { get; private set; }

    // The screen the server asks for now; null while the certificate is pending, once logged in, and after Disconnect.
    public string? NextScreen => IsConnected && !CertificatePending && screens.Count > 0 ? screens[0] : null;

    // What the current screen shows: "@disclaimer", "@accounts" (IList<string>), "@defaultAccount",
    // "@SecurIdPasscodeAuthType", "@peerCertificatesErrorCode" (BrokerCertificateStatus), "@user", "@userreadonly".
    public IReadOnlyDictionary<string, object> ScreenValues { get; private set; }

    // True once every screen has been passed.
    public bool IsLoggedIn => IsConnected && !CertificatePending && screens.Count == 0;

    // The account identified so far (user name and domain), null before.
    public string? User => account?.User;
    public string? Domain => account?.Domain;

    // Minutes before the server ends the broker session / an idle session; null when it sets none.
    public int? BrokerTimeoutMinutes => server.Data.BrokerTimeoutMinutes;
    public int? IdleTimeoutMinutes => server.Data.IdleTimeoutMinutes;

    // Goes on with a certificate that is not valid; refused when the client never connects to untrusted servers.
    public BrokerAuthResult AcceptCertificate()
    {
        if (CertificatePending && mode == CertificateCheckMode.NeverConnectUntrusted)
        {
            return new(false, null, $"The certificate of {Address} is not trusted and the client is set never to connect to untrusted servers.");
        }
        CertificatePending = false;
        ScreenValues = ValuesFor(NextScreen);
        return new(IsConnected, NextScreen, IsConnected ? null : "The connection is closed.");
    }

    // Submits the values of a screen ("username", "domain", "password", "oldPassword", "newPassword", "confirmPassword",
    // "passcode", "tokencode", "pin", "confirmPin", "code"); a right answer moves to the next screen or to logged in.
    public BrokerAuthResult Submit(string screen, IDictionary<string, string> values)
    {
        lock (server)
        {
            var expected = NextScreen;
            if (expected == null || !string.Equals(screen, expected, StringComparison.OrdinalIgnoreCase))
            {
                return new(false, expected, expected == null ? "No authentication is pending." : $"The server asks for '{expected}', not '{screen}'.");
            }
            var error = Check(expected, values ?? new Dictionary<string, string>());
            if (error == null)
            {
                screens.RemoveAt(0);
                InsertFollowUps(expected);
            }
            ScreenValues = ValuesFor(NextScreen);
            return new(error == null, NextScreen, error);
        }
    }

    // The user's desktops and applications; throws HorizonException before login.
    public IReadOnlyList<BrokerEntitlement> Entitlements
    {
        get
        {
            EnsureLoggedIn();
            return server.Data.Entitlements;
        }
    }

    // The user's open sessions on this server (they outlive Disconnect).
    public IReadOnlyList<BrokerSession> Sessions
    {
        get
        {
            EnsureLoggedIn();
            lock (server)
            {
                return server.Sessions.Where(s => s.User == account!.User).ToList();
            }
        }
    }

    // Opens (or returns the open) session of an entitlement; protocol null means its default.
    public BrokerSession Launch(string entitlementId, string? protocol)
    {
        EnsureLoggedIn();
        var item = server.Data.Entitlements.FirstOrDefault(e => e.Id == entitlementId)
            ?? throw new HorizonException($"The entitlement '{entitlementId}' does not exist.");
        var chosen = string.IsNullOrEmpty(protocol) ? item.Protocols.FirstOrDefault() : item.Protocols.FirstOrDefault(p => p.Equals(protocol, StringComparison.OrdinalIgnoreCase));
        if (chosen == null)
        {
            throw new HorizonException($"The protocol '{protocol}' is not available for {item.Name}.");
        }
        lock (server)
        {
            var open = server.Sessions.FirstOrDefault(s => s.User == account!.User && s.EntitlementId == item.Id);
            if (open != null && open.Protocol != chosen)
            {
                throw new HorizonException($"{item.Name} is open with {open.Protocol}; log it off to use {chosen}.");
            }
            if (open == null)
            {
                open = new BrokerSession($"{Address}-{++server.LastSessionNumber}", item.Id, account!.User, chosen);
                server.Sessions.Add(open);
            }
            return open;
        }
    }

    // Logs off a session; throws HorizonException when it is unknown or gone.
    public void Logoff(string sessionId) => End(sessionId, null);

    // Resets the desktop of a session (ending it); refused unless the entitlement can be reset.
    public void Reset(string sessionId) => End(sessionId, e => e.CanReset ? null : $"{e.Name} cannot be reset.");

    // Restarts the desktop of a session (ending it); refused unless the entitlement can be restarted.
    public void Restart(string sessionId) => End(sessionId, e => e.CanRestart ? null : $"{e.Name} cannot be restarted.");

    // Closes the connection (the sessions stay on the server).
    public void Disconnect()
    {
        IsConnected = false;
        ScreenValues = ValuesFor(null);
    }

    private void End(string sessionId, Func<BrokerEntitlement, string?>? refuse)
    {
        EnsureLoggedIn();
        lock (server)
        {
            var session = server.Sessions.FirstOrDefault(s => s.Id == sessionId && s.User == account!.User)
                ?? throw new HorizonException($"The session '{sessionId}' does not exist or has ended.");
            var item = server.Data.Entitlements.FirstOrDefault(e => e.Id == session.EntitlementId);
            if (item != null && refuse?.Invoke(item) is { } error)
            {
                throw new HorizonException(error);
            }
            server.Sessions.Remove(session);
        }
    }

    private void EnsureLoggedIn()
    {
        if (!IsLoggedIn)
        {
            throw new HorizonException(IsConnected ? $"Not logged in to {Address}." : $"The connection to {Address} is closed.");
        }
    }

    private string? Check(string screen, IDictionary<string, string> values)
    {
        string? Value(string key) => values.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v) ? v : null;
        switch (screen)
        {
            case "Disclaimer":
            case "SecurIdWait":
            case "PeerCertificate":
                return null;
            case "WindowsPassword":
                return Login(Value("username"), Value("domain"), a => a.Password, Value("password"), "Unknown user name or bad password.");
            case "SecurIdPasscode":
                return Login(Value("username"), null, a => a.Passcode, Value("passcode"), "Access denied: wrong user name or passcode.");
            case "SmartCardAuth":
            case "SmartCardReAuth":
                // the card in the reader belongs to the first account with a PIN unless a user is named
                var holder = Value("username") ?? account?.User ?? server.Data.Accounts.FirstOrDefault(a => a.Pin != null)?.User;
                return Login(holder, null, a => a.Pin, Value("pin"), "The smart card PIN is wrong.");
            case "OAuthCode":
                return Login(Value("username"), null, a => a.Code, Value("code"), "The authorization code is not valid.");
            case "SecurIdNextTokencode":
                return Value("tokencode") == account?.NextTokencode ? null : "The next tokencode is wrong.";
            case "AnonymousAuth":
                account = server.Data.Accounts.FirstOrDefault(a => a.Unauthenticated && Same(a.User, Value("username")));
                return account == null ? $"'{Value("username")}' is not an unauthenticated access account." : null;
            case "WinPwdChange":
                var newPassword = Value("newPassword");
                if (account == null || Value("oldPassword") != account.Password) return "The old password is wrong.";
                if (newPassword == null || newPassword == account.Password) return "Enter a new password.";
                if (newPassword != Value("confirmPassword")) return "The passwords do not match.";
                account.Password = newPassword;
                account.MustChangePassword = false;
                return null;
            case "SecurIdPinChange":
                var pin = Value("pin");
                if (pin == null || pin.Length is < 4 or > 8 || !pin.All(char.IsDigit)) return "The PIN must be 4 to 8 digits.";
                if (pin != Value("confirmPin")) return "The PINs do not match.";
                if (account != null) account.NewPinRequired = false;
                return null;
            default:
                return $"The screen '{screen}' is not supported.";
        }
    }

    private string? Login(string? user, string? domain, Func<AccountData, string?> secret, string? given, string error)
    {
        user ??= account?.User;
        var match = server.Data.Accounts.FirstOrDefault(a => !a.Unauthenticated && Same(a.User, user)
            && (domain == null || a.Domain == null || Same(a.Domain, domain)) && secret(a) != null && secret(a) == given);
        if (match == null || (account != null && match != account))
        {
            return error;
        }
        account = match;
        return null;
    }

    // Screens an account's state adds after a passed one: password change, next tokencode, new PIN.
    private void InsertFollowUps(string passed)
    {
        if (passed == "WindowsPassword" && account!.MustChangePassword)
        {
            screens.Insert(0, "WinPwdChange");
        }
        else if (passed == "SecurIdPasscode" && account!.NewPinRequired)
        {
            screens.InsertRange(0, ["SecurIdPinChange", "SecurIdWait"]);
        }
        else if (passed == "SecurIdPasscode" && account!.NextTokencode != null)
        {
            screens.Insert(0, "SecurIdNextTokencode");
        }
    }

    private Dictionary<string, object> ValuesFor(string? screen)
    {
        var values = new Dictionary<string, object>();
        if (screen == null)
        {
            return values;
        }
        if (account != null && !account.Unauthenticated)
        {
            values["@user"] = account.User;
            values["@userreadonly"] = true;
        }
        switch (screen)
        {
            case "Disclaimer":
                values["@disclaimer"] = server.Data.Disclaimer ?? "";
                break;
            case "AnonymousAuth":
                var accounts = server.Data.Accounts.Where(a => a.Unauthenticated).ToList();
                values["@accounts"] = accounts.Select(a => a.User).ToList();
                values["@defaultAccount"] = (accounts.FirstOrDefault(a => a.Default) ?? accounts.FirstOrDefault())?.User ?? "";
                break;
            case "SecurIdPasscode":
                values["@SecurIdPasscodeAuthType"] = server.Data.PasscodeAuthType;
                break;
            case "PeerCertificate":
                values["@peerCertificatesErrorCode"] = CertificateState;
                break;
        }
        return values;
    }

    private static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
