/*
 * Turns the start's arguments, either a command line or a single URI of the client's own scheme,
 * into a ParametricPreference and then acts on it. Parse gathers the names and raw values first,
 * and Apply then checks and converts each one; the first bad name or value goes through Fail,
 * which sets ExitCode and Error. Invoke acts only on a preference with no ExitCode. It queues
 * Request or Send on the UI thread, or calls Send at once. Request turns the preference into an
 * OAuth answer, a browse, a launch or a connect request for the server it names.
 */
using System.Security;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.Infra;

// Runs a command line or a URI: connect, log in, launch.
// Command line: -serverURL host -userName u -desktopName d -launchMinimized ... (names as the preference members,
// any case; the flags take no value). URI: evteto-horizon-client://[user@]server[:port]/[desktop][?name=value&...],
// the same names as query arguments, flags as true/false. -password: the account's password for an unattended login.
// The OAuth answer comes back as evteto-horizon-client://server/?code=...&state=... to the server waiting for it.
public class ParametricLauncher : IParametricLauncher
{
    public const string UriScheme = "evteto-horizon-client";

    /// <summary>
    /// The two arrays are the whole vocabulary. A name found in neither is an unknown option in
    /// both forms.
    /// </summary>
    private static readonly string[] Flags = ["launchMinimized", "unattended", "nonInteractive", "installShortcutsThenQuit"];
    private static readonly string[] Texts = ["serverURL", "userName", "tokenUserName", "domainName", "desktopName",
                                              "unauthenticatedAccessAccount", "appProtocol", "ota", "refreshToken", "password", "action", "code", "state"];

    private readonly IApplication app;
    private readonly IServerService serverService;
    private readonly IEventAggregator eventAggregator;

    public ParametricLauncher(IApplication app, IServerService serverService, IEventAggregator eventAggregator)
    {
        this.app = app;
        this.serverService = serverService;
        this.eventAggregator = eventAggregator;
    }

    // initializeMode: the start reads the flags, and the server named is asked for once the start is done (the mode
    // service subscribes first). Otherwise (arguments handed on by a later instance) show the client and connect or
    // launch at once, or, without sendImmediately, once the UI thread is free.
    public IParametricPreference Invoke(string[] args, bool initializeMode = false, bool sendImmediately = true)
    {
        var preference = Parse(args);

        // A failed parse is returned with its error and nothing is sent.
        if (preference.ExitCode is null)
        {
            if (initializeMode)
            {
                // The initial start queues Request without publishing ClientShowEvent, so the
                // window is not brought forward here.
                app.RunOnUIThread(() => Request(preference), runAsync: true);
            }
            else if (sendImmediately)
            {
                Send(preference);
            }
            else
            {
                app.RunOnUIThread(() => Send(preference), runAsync: true);
            }
        }

        return preference;
    }

    private void Send(ParametricPreference preference)
    {
        eventAggregator.GetEvent<ClientShowEvent>().Publish();
        Request(preference);
    }

    // Connects to the server the arguments name, or launches the desktop they name there when logged in already.
    internal void Request(ParametricPreference preference)
    {
        if (preference.ServerUri is null)
        {
            return;
        }

        var server = serverService.Resolve(preference.ServerUri);
        // A returned OAuth code only reaches a concrete Server and ends the request there, even
        // when a desktop is also named.
        if (server is Server waiting && preference.Code is not null)
        {
            waiting.SubmitOAuthCode(preference.Code, preference.State);
            return;
        }

        if (server is Server known)
        {
            known.ParametricPreference = preference;
        }

        // The entitlement is looked up only when the server is already logged in and a desktop is
        // named. Otherwise the request falls through to a plain connect.
        var entitlement = server.IsLoggedIn && preference.DesktopName is not null
            ? server.GetEntitlements().FirstOrDefault(e => e.Name.CompareNoCase(preference.DesktopName) == 0)
            : null;

        // With no action, or with "start-session", a matched entitlement is launched. Only
        // "browse" publishes the browse event instead.
        if (entitlement is not null && preference.Action == "browse")
        {
            eventAggregator.GetEvent<EntitlementBrowseEvent>().Publish(new EntitlementBrowseEventArgs { Server = server, Entitlement = entitlement.Id });
        }
        else if (entitlement is not null)
        {
            serverService.RequestEntitlementAction(new EntitlementLaunchRequest(serverService) { Entitlement = entitlement.Id, ParametricPreference = preference });
        }
        else
        {
            serverService.RequestConnect(new ServerConnectRequest(server, serverService));
        }
    }

    internal static ParametricPreference Parse(string[] args)
    {
        var preference = new ParametricPreference();
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Uri lowercases its scheme, so the scheme matches in any case. More than one argument is
        // always read as a command line.
        if (args is [var single] && Uri.TryCreate(single, UriKind.Absolute, out var uri) && uri.Scheme == UriScheme)
        {
            preference.ParametricType = ParametricType.URI;
            if (uri.Host.Length > 0)
            {
                values["serverURL"] = uri.IsDefaultPort ? uri.Host : $"{uri.Host}:{uri.Port}";
            }
            if (uri.UserInfo.Length > 0)
            {
                values["userName"] = Uri.UnescapeDataString(uri.UserInfo);
            }
            // Slashes at either end are trimmed, so "/Desk/" gives "Desk", while "/a/b" keeps
            // "a/b".
            if (uri.AbsolutePath.Trim('/') is { Length: > 0 } desktop)
            {
                values["desktopName"] = Uri.UnescapeDataString(desktop);
            }
            foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                // A pair without '=' gets an empty value. Apply rejects that later: a flag fails
                // bool.TryParse and a text fails the non-empty check.
                var (name, value) = pair.Split('=', 2) is [var n, var v] ? (n, v) : (pair, "");
                name = Uri.UnescapeDataString(name);
                if (!Flags.Contains(name, StringComparer.OrdinalIgnoreCase) && !Texts.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    return Fail(preference, Resources.UnknownOption_Format, name);
                }
                // The dictionary indexer lets a repeated name overwrite the earlier value. This
                // holds for the command line too.
                values[name] = Uri.UnescapeDataString(value);
            }
        }
        else
        {
            preference.ParametricType = ParametricType.CommandLine;
            for (int i = 0; i < args.Length; i++)
            {
                // "-name" and "--name" both give "name". An argument without a leading dash
                // becomes null, which neither array contains, so it is reported as an unknown
                // option.
                var name = args[i].StartsWith('-') ? args[i].TrimStart('-') : null;
                if (Flags.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    // The flag is stored as the text "true" so that Apply parses both forms the
                    // same way.
                    values[name!] = "true";
                }
                else if (Texts.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    // A text option given as the last argument has no value and fails with an
                    // empty one.
                    if (i + 1 == args.Length)
                    {
                        return Fail(preference, Resources.BadOptionValue_Format, args[i], "");
                    }
                    values[name!] = args[++i];
                }
                else
                {
                    return Fail(preference, Resources.UnknownOption_Format, args[i]);
                }
            }
        }

        foreach (var (name, value) in values)
        {
            // Names are lowercased because the switch cases in Apply are lowercase, whatever case
            // the user typed.
            if (!Apply(preference, name.ToLowerInvariant(), value))
            {
                return Fail(preference, Resources.BadOptionValue_Format, name, value);
            }
        }

        return preference;
    }

    private static bool Apply(ParametricPreference preference, string name, string value)
    {
        if (Flags.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            if (!bool.TryParse(value, out var flag))
            {
                return false;
            }
            switch (name)
            {
                case "launchminimized": preference.LaunchMinimized = flag; break;
                case "unattended": preference.Unattended = flag; break;
                case "noninteractive": preference.NonInteractive = flag; break;
                // Only installShortcutsThenQuit is left among the four flags.
                default: preference.InstallShortcutsThenQuit = flag; break;
            }
            return true;
        }

        switch (name)
        {
            // The server URL is valid only when BuildHttpsUri returns a URI.
            case "serverurl": return (preference.ServerUri = value.BuildHttpsUri()) is not null;
            case "appprotocol":
                // Enum.TryParse also accepts numbers such as "99". IsDefined rejects any number
                // that names no protocol member.
                preference.AppProtocol = Enum.TryParse<RemoteProtocol>(value, true, out var protocol) && Enum.IsDefined(protocol) ? protocol : null;
                return preference.AppProtocol is not null;
            case "ota": preference.Ota = Secure(value); break;
            case "password": preference.Password = Secure(value); break;
            case "username": preference.UserName = value; break;
            case "tokenusername": preference.TokenUserName = value; break;
            case "domainname": preference.DomainName = value; break;
            case "desktopname": preference.DesktopName = value; break;
            // Only the values "browse" and "start-session" are accepted, in any case.
            case "action": return (preference.Action = value.ToLowerInvariant()) is "browse" or "start-session";
            case "unauthenticatedaccessaccount": preference.UnauthenticatedAccessAccount = value; break;
            case "code": preference.Code = value; break;
            case "state": preference.State = value; break;
            // Of the texts, only refreshToken reaches this default.
            default: preference.RefreshToken = value; break;
        }
        // The value is stored before this check, but an empty value still fails the parse.
        return value.Length > 0;
    }

    /// <summary>
    /// Copies the text into a read-only SecureString one character at a time.
    /// </summary>
    private static SecureString Secure(string value)
    {
        var secure = new SecureString();
        foreach (var c in value)
        {
            secure.AppendChar(c);
        }
        secure.MakeReadOnly();
        return secure;
    }

    private static ParametricPreference Fail(ParametricPreference preference, string format, params object[] args)
    {
        // Sensitive values already applied, such as a password or an OTA, are cleared before the
        // failed preference is returned.
        preference.ClearSensitiveInfo();
        // Setting ExitCode here is what makes Invoke skip sending the preference.
        preference.ExitCode = ExitCode.OperationFailed;
        preference.Error = string.Format(format, args);
        return preference;
    }
}
