// Stand-in for the Horizon client SDK's broker connection (not served here): the certificate decision, each
// authentication screen checked against the accounts of the data file, the entitlement list and the sessions.
namespace EvteTo.Horizon.Client.SDK;

public sealed class BrokerConnection
{
    private readonly ServerState server;
    private readonly CertificateCheckMode mode;
    private readonly List<string> screens;
    private readonly string? refreshToken;
    private AccountData? account;

    internal BrokerConnection(ServerState server, CertificateCheckMode mode, string? refreshToken = null)
    {
        this.server = server;
        this.mode = mode;
        this.refreshToken = refreshToken;
        screens = new List<string>(server.Data.Screens);
        Address = HorizonClient.HostOf(server.Data.Address);
        CertificateState = server.Data.Certificate;
        CertificatePending = CertificateState != BrokerCertificateStatus.Valid && mode != CertificateCheckMode.NoVerification;
        IsConnected = true;
        ScreenValues = ValuesFor(NextScreen);
        lock (server)
        {
            server.Connections.Add(this);
        }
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
    // "@SecurIdPasscodeAuthType", "@peerCertificatesErrorCode" (BrokerCertificateStatus), "@peerCertificates" (DER
    // bytes), "@upn" (the holder of the refresh token on the OAuth screen), "@user", "@userreadonly".
    public IReadOnlyDictionary<string, object> ScreenValues { get; private set; }

    // True once every screen has been passed.
    public bool IsLoggedIn => IsConnected && !CertificatePending && screens.Count == 0;

    // The account identified so far (user name and domain), null before.
    public string? User => account?.User;
    public string? Domain => account?.Domain;

    // What the server tells the client when it connects (null: nothing).
    public string? Warning => server.Data.Warning;
    public string? ClientVersionWarning => server.Data.ClientVersionWarning;

    // The server's message when it found the client not in compliance once the screens were passed (the connection is
    // closed then); null otherwise.
    public string? NotInCompliance { get; private set; }

    // Raised when the smart card this connection signed in with is taken out (HorizonClient.RemoveSmartCard).
    public event Action? SmartCardRemoved;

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
    // "passcode", "tokencode", "pin", "confirmPin", "code"); a right answer moves to the next screen or to logged in. A
    // locked account or a client not in compliance ends the sign-in: the connection is closed, NextScreen is null.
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
                if (screens.Count == 0 && server.Data.NotInCompliance is { } message)
                {
                    (NotInCompliance, error, IsConnected) = (message, message, false);
                }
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

    // Opens (or returns the open) session of an entitlement, its display in front with the settings given; protocol null
    // means its default.
    public BrokerSession Launch(string entitlementId, string? protocol, DisplaySettings? display = null)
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
                open = new BrokerSession($"{Address}-{++server.LastSessionNumber}", item.Id, account!.User, chosen)
                {
                    LogoffAfterDisconnect = item.LogoffAfterDisconnect,
                };
                server.Sessions.Add(open);
                if (item.Type == EntitlementKind.Application)
                {
                    open.RunningApplications.Add(item.Name);
                }
            }
            open.Display = display ?? open.Display;
            open.SwitchTo();
            return open;
        }
    }

    // The plug-in files the server offers.
    public IReadOnlyList<BrokerFile> Files
    {
        get
        {
            EnsureLoggedIn();
            return server.Data.Files;
        }
    }

    // Installs the plug-in files named on this machine; false when the server offers none of them.
    public bool InstallFiles(IEnumerable<string> ids)
    {
        var files = Files.Where(f => ids.Contains(f.Id)).ToList();
        files.ForEach(f => f.UpToDate = true);
        return files.Count > 0;
    }

    // The icon file of an entitlement as the server sends it (saved in the temporary folder), null when it has none.
    public string? IconFile(string entitlementId)
    {
        var icon = Entitlements.FirstOrDefault(e => e.Id == entitlementId)?.Icon;
        if (icon == null)
        {
            return null;
        }
        var path = Path.Combine(Path.GetTempPath(), "horizon-sdk-icons", $"{Address}-{entitlementId}.png");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, Convert.FromBase64String(icon));
        return path;
    }

    // Makes this machine open the file types of the user's applications with the client (register), or no longer.
    public void RegisterFileTypes(bool register)
    {
        var associations = HorizonClient.Current().FileAssociations;
        foreach (var item in Entitlements)
        {
            foreach (var type in item.FileTypes)
            {
                if (register)
                {
                    associations[type] = item.Id;
                }
                else if (associations.GetValueOrDefault(type) == item.Id)
                {
                    associations.Remove(type);
                }
            }
        }
    }

    // Logs off a session; throws HorizonException when it is unknown or gone.
    public void Logoff(string sessionId) => End(sessionId, null);

    // Resets the desktop of a session (ending it); refused unless the entitlement can be reset.
    public void Reset(string sessionId) => End(sessionId, e => e.CanReset ? null : $"{e.Name} cannot be reset.");

    // Restarts the desktop of a session (ending it); refused unless the entitlement can be restarted.
    public void Restart(string sessionId) => End(sessionId, e => e.CanRestart ? null : $"{e.Name} cannot be restarted.");

    // Closes the connection. The sessions stay on the server, but for those it logs off after disconnection once the user
    // has no other connection signed in to it (a re-authentication's new connection takes over from the old one).
    public void Disconnect()
    {
        HorizonClient.Current().CardRemoved -= CardRemoved;
        lock (server)
        {
            server.Connections.Remove(this);
            if (IsLoggedIn && !server.Connections.Any(c => c.IsLoggedIn && c.User == User))
            {
                server.Sessions.RemoveAll(s => s.User == User && s.LogoffAfterDisconnect);
            }
        }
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
                var pinError = Login(holder, null, a => a.Pin, Value("pin"), "The smart card PIN is wrong.");
                if (pinError == null)
                {
                    HorizonClient.Current().CardRemoved += CardRemoved;
                }
                return pinError;
            case "OAuthCode":
                // the code (from the browser, or a refresh token) names its account; a user given must be that one
                return Login(Value("username") ?? CodeHolder(Value("code"))?.User, null, a => a.Code, Value("code"), "The authorization code is not valid.");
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
        if (match.Locked)
        {
            IsConnected = false;
            return $"The account {match.User} is locked.";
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
                values["@peerCertificatesErrorCode"] = server.Data.PeerCertificate;
                values["@peerCertificates"] = server.Data.PeerCertificates;
                break;
            case "OAuthCode" when CodeHolder(refreshToken) is { } holder:
                values["@upn"] = holder.Domain == null ? holder.User : $"{holder.User}@{holder.Domain}";
                break;
        }
        return values;
    }

    private AccountData? CodeHolder(string? code) => server.Data.Accounts.FirstOrDefault(a => a.Code != null && a.Code == code);

    // The card taken out: a connection still open tells the client once.
    private void CardRemoved()
    {
        HorizonClient.Current().CardRemoved -= CardRemoved;
        if (IsConnected)
        {
            SmartCardRemoved?.Invoke();
        }
    }

    private static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
