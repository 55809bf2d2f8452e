using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.UI.Config;
using EvteTo.Horizon.Client.UI.Services;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// The start, command line and URI, single instance, logging, auto-connect and the
// preferences and policies under them.
[Collection("Sdk")]
public class StartupTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets an empty folder. Dispose deletes
    /// it with its files.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("w1-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// One object serves as manager, collection and region. Exists plays whether the main window's
    /// region is there yet, and Shown records each navigation.
    /// </summary>
    private sealed class MainRegion : IRegionManager, IRegionCollection, IRegion
    {
        public bool Exists;
        public List<string> Shown = new();
        public IRegionCollection Regions => this;
        public IRegion this[string regionName] => this;
        public bool ContainsRegionWithName(string regionName) => Exists && regionName == Name;
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null) => Shown.Add(source);
        public string Name => "MainRegion";
        public IEnumerable<object> ActiveViews => Shown;
    }

    // RegisterTypes asks for the server list; MainWindow.OnLoaded asks again once its region exists. With arguments
    // the window comes later, and a screen the mode asked for meanwhile wins.
    [Theory]
    [InlineData(true, null, "ServersView")]
    [InlineData(false, "KioskConnectingView", "KioskConnectingView")]
    public void The_start_shows_the_server_list_unless_a_screen_was_asked_for(bool regionFirst, string asked, string shown)
    {
        var region = new MainRegion { Exists = regionFirst };
        var service = new RegionService(region);

        // With the region missing, nothing is shown yet.
        service.SetReady("MainRegion", "ServersView");
        if (asked is not null)
        {
            // Asked for before the region exists.
            service.NavigateTo(asked, "MainRegion");
        }
        region.Exists = true;
        // The second SetReady shows the server list only if it has not been shown and nothing else
        // was asked for. Either way exactly one view is shown.
        service.SetReady("MainRegion", "ServersView");

        Assert.Equal([shown], region.Shown);
    }

    // What MainApplication.ProcessCommandLine reads, from a command line and from a URI.
    [Fact]
    public void Command_line_and_uri_set_the_start_flags_and_the_request()
    {
        // The double-dash form is accepted, and the protocol name maps to PCOIP.
        var line = ParametricLauncher.Parse(["-serverURL", "horizon.example.test", "-userName", "alice", "-DomainName", "EXAMPLE",
                                    "-launchMinimized", "--unattended", "-appProtocol", "pcoip"]);
        // The URI's user becomes the user name and its port is kept. The path is the desktop name,
        // with %20 decoded to a space.
        var uri = ParametricLauncher.Parse(["evteto-horizon-client://bob@kiosk.example.test:8443/Developer%20Desktop?nonInteractive=true&installShortcutsThenQuit=false"]);

        // NonInteractive stays null when the command line does not give it.
        Assert.Equal((null, ParametricType.CommandLine, true, true, null, "https://horizon.example.test/", "alice", "EXAMPLE", RemoteProtocol.PCOIP),
                     (line.ExitCode, line.ParametricType, line.LaunchMinimized, line.Unattended, line.NonInteractive,
                      line.ServerUri?.ToString(), line.UserName, line.DomainName, line.AppProtocol));
        Assert.Equal((null, ParametricType.URI, true, false, "https://kiosk.example.test:8443/", "bob", "Developer Desktop"),
                     (uri.ExitCode, uri.ParametricType, uri.NonInteractive, uri.InstallShortcutsThenQuit, uri.ServerUri?.ToString(), uri.UserName, uri.DesktopName));
    }

    [Theory]
    [InlineData("-bogus", "-bogus")]
    [InlineData("horizon.example.test", "horizon.example.test")]
    [InlineData("-serverURL", "-serverURL")]
    [InlineData("-serverURL http://horizon.example.test", "http://horizon.example.test")]
    [InlineData("-appProtocol ICA", "ICA")]
    [InlineData("evteto-horizon-client://horizon.example.test/?bogus=1", "bogus")]
    [InlineData("evteto-horizon-client://horizon.example.test/?launchMinimized=maybe", "maybe")]
    public void A_bad_argument_gives_an_error_and_an_exit_code(string args, string named)
    {
        // Arguments are split on spaces, so a flag and its value come in as two items.
        var result = new ParametricLauncher(null, null, null).Invoke(args.Split(' '), initializeMode: true);

        // The error text names the bad item: an unknown flag, a bare host, a flag with no value,
        // an http address, an unknown protocol, or an unknown query key or value.
        Assert.Equal(ExitCode.OperationFailed, result.ExitCode);
        Assert.Contains(named, result.Error);
    }

    // A later launch handed on: the launcher connects through the server service; the sign-in screen the SDK
    // stand-in asks for carries the URI's user.
    [Fact]
    public void A_handed_on_uri_connects_and_signs_in_with_its_user()
    {
        var events = new EventAggregator();
        var servers = new ServerService(NullLogger.Instance, events, new Preference(dir), new GroupPolicies(new Dictionary<string, object>()));
        IAuthenticationScreen screen = null;
        events.GetEvent<ServerAuthenticateEvent>().Subscribe(s => screen = s);
        var shown = false;
        events.GetEvent<ClientShowEvent>().Subscribe(() => shown = true);

        var result = new ParametricLauncher(null, servers, events).Invoke(["evteto-horizon-client://alice@horizon.example.test/"]);

        Assert.Null(result.ExitCode);
        Assert.True(shown);
        Assert.Equal(("WindowsPassword", "alice"), (screen?.Name, screen?.Server.ParametricPreference?.UserName));
    }

    // The named mutex tells a second instance apart; the first one's Dispose frees it.
    [Fact]
    public void A_second_instance_is_not_the_first_until_the_first_is_disposed()
    {
        // The first instance is not in a using block, because it must be disposed partway through.
        var first = new ApplicationInstance();
        using (var second = new ApplicationInstance())
        {
            Assert.Equal((true, false), (first.IsFirst, second.IsFirst));
        }
        // Once the first instance is freed, a new instance becomes the first again.
        first.Dispose();
        using var third = new ApplicationInstance();

        Assert.True(third.IsFirst);
    }

    // The file honours the level; the retention policy keeps the current file and the newest ones, dropping the
    // oldest and those past the days kept; the backup copies the file.
    [Fact]
    public void Logging_writes_by_level_keeps_the_newest_files_and_backs_up()
    {
        string Old(string name, int days)
        {
            var path = Path.Combine(dir, "evteto-horizon-client-" + name + ".log");
            File.WriteAllText(path, name);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-days));
            return path;
        }
        // The files are 1, 9, 2 and 3 days old.
        var files = new[] { Old("a", 1), Old("b", 9), Old("c", 2), Old("d", 3) };
        var config = new LogConfig(dir, LogLevel.Information);
        // Debug is below the Information level, so it is not written.
        config.CreateLogger("test").LogDebug("hidden");
        config.CreateLogger("test").LogInformation("shown");

        // With 5 allowed and 7 days kept, only b (9 days old) goes. The current file plus a, c and
        // d make 4.
        config.ApplyLoggingPolicies(maxDebugLogs: 5, maxDaysKept: 7);
        Assert.Equal([true, false, true, true], files.Select(File.Exists));
        // With 3 allowed, the current file plus a and c fill the count, so d, the oldest left,
        // goes.
        config.ApplyLoggingPolicies(maxDebugLogs: 3, maxDaysKept: 7);
        Assert.Equal([true, false, true, false], files.Select(File.Exists));

        var backup = config.BackupLogFile();
        Assert.Contains("shown", File.ReadAllText(backup));
        Assert.DoesNotContain("hidden", File.ReadAllText(config.LogFile));
    }

    // Preferences are read back on the next start: globals, the saved servers, each server's and desktop's settings.
    [Fact]
    public void Preferences_survive_a_save_and_a_new_start()
    {
        var before = new Preference(dir);
        // The flag is false on an empty folder. Setting LoginAsCurrentUser makes it true.
        Assert.False(before.LoginAsCurrentUserInitialized);
        before.LoginAsCurrentUser = true;
        before.AutoConnectServer = new Uri("https://horizon.example.test/");
        var server = before.GetServer(new Uri("https://horizon.example.test/"));
        server.LastDomain = "EXAMPLE";
        server.GetDesktop("desktop-win11").DesktopLayout = DesktopLayout.Custom;
        before.SaveServer(server);

        // A new instance on the same folder reads back the globals and the saved server with its
        // desktop.
        var after = new Preference(dir);
        var saved = Assert.Single(after.Servers);

        Assert.Equal((true, true, "https://horizon.example.test/", "EXAMPLE", DesktopLayout.Custom),
                     (after.LoginAsCurrentUserInitialized, after.LoginAsCurrentUser, after.AutoConnectServer?.ToString(),
                      saved.LastDomain, saved.GetDesktop("desktop-win11").DesktopLayout));
    }

    // A preference file cut short (the client stopped while writing it) does not stop the start: the defaults hold.
    [Fact]
    public void A_preference_file_cut_short_gives_the_defaults()
    {
        // The JSON is truncated in the middle of a value.
        File.WriteAllText(Path.Combine(dir, Preference.FileName), "{ \"Values\": { \"LoginAsCurrentUser\": tr");

        Assert.False(new Preference(dir).LoginAsCurrentUser);
    }

    // Policies: a DWORD or a "true"/"false" string for a flag, the member's name or number for a choice; unset is null.
    [Fact]
    public void Policies_read_their_values_and_are_null_where_unset()
    {
        // Here 1 is read as true and "false" as false. "Debug" is read by name, and an empty
        // ServerURL counts as unset.
        var policies = new GroupPolicies(new Dictionary<string, object>
        {
            ["BlockMultipleInstances"] = 1, ["logInAsCurrentUser"] = "false", ["LogLevel"] = "Debug", ["MaxDebugLogs"] = 4, ["ServerURL"] = "",
        });

        Assert.Equal((true, false, LogLevel.Debug, 4, null, null, null),
                     (policies.BlockMultipleInstances, policies.LogInAsCurrentUser, policies.LogLevel, policies.MaxDebugLogs,
                      policies.MaxDaysKept, policies.NonInteractiveEnabled, policies.ServerURL));
    }

    // The policy ServerURL becomes the https address of the server the saved list already holds.
    [Theory]
    [InlineData("horizon.example.test", "https://horizon.example.test/")]
    [InlineData("HORIZON.example.test:443", "https://horizon.example.test/")]
    [InlineData("https://horizon.example.test:8443", "https://horizon.example.test:8443/")]
    [InlineData("http://horizon.example.test", null)]
    [InlineData(" ", null)]
    public void The_server_url_policy_names_an_https_server(string policy, string expected)
    {
        var preference = new Preference(dir);
        preference.SaveServer(preference.GetServer(new Uri("https://horizon.example.test/")));
        var servers = new ServerService(NullLogger.Instance, new EventAggregator(), preference, new GroupPolicies(new Dictionary<string, object>()));
        // Startup loads the saved server list that the resolved address is looked up in.
        servers.Startup();

        // The host is lower-cased and port 443 dropped, while 8443 is kept. http and a blank value
        // give null.
        var uri = new GroupPolicies(new Dictionary<string, object> { ["ServerURL"] = policy }).ServerURL.BuildHttpsUri();

        Assert.Equal(expected, uri?.ToString());
        if (expected == "https://horizon.example.test/")
        {
            // Resolving the policy address returns the saved server's own preference object, not a
            // new one.
            Assert.Same(preference.Servers[0], servers.Resolve(uri).ServerPreference);
        }
    }
}
