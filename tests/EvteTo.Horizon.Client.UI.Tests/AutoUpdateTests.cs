using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.UI.Services;
using EvteTo.Horizon.Client.UI.ViewModels;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// The update feed (Data/update/feed.json, version 8.14.0-24120101) read by AutoUpdateService as the program starts it
// (Startup(AutoUpdateURL)), seen by the update window's and the entitlement list's view models. PATH is emptied (hence
// the collection): on Linux the installer stand-in, not executable, could only be started by a desktop opener (xdg-open).
[Collection("Sdk")]
public class AutoUpdateTests : IDisposable
{
    private static readonly string Feed = Path.Combine(AppContext.BaseDirectory, "Data", "update", "feed.json");
    /// <summary>
    /// Read once, before any test's constructor empties PATH, so that Dispose restores the
    /// process's own search path.
    /// </summary>
    private static readonly string? SearchPath = Environment.GetEnvironmentVariable("PATH");

    /// <summary>
    /// One folder per test: the preference files and the copied feed go here, and it is the whole
    /// of PATH while the test runs.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("w5-update").FullName;
    // Made off the test's synchronization context, so that UI-thread subscribers run at once.
    private readonly EventAggregator events = Task.Run(() => new EventAggregator()).Result;
    /// <summary>
    /// No group policy set, so none of them changes the update behaviour.
    /// </summary>
    private readonly GroupPolicies policies = new(new Dictionary<string, object>());

    /// <summary>
    /// With PATH holding only this folder, the only program that can be found is an opener that a
    /// test puts here.
    /// </summary>
    public AutoUpdateTests() => Environment.SetEnvironmentVariable("PATH", dir);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", SearchPath);
        Directory.Delete(dir, true);
    }

    [Theory]
    [InlineData("feed.json", "8.13.0 (24053001)", false, AutoUpdateState.WaitForDownload, true)]
    [InlineData("feed.json", "8.14.0 (24120101)", false, AutoUpdateState.NoNewVersion, false)]
    [InlineData("feed.json", "8.13.0 (24053001)", true, AutoUpdateState.WaitForDownload, false)]
    [InlineData("client-setup.exe", "8.13.0 (24053001)", false, AutoUpdateState.DownloadFailed, false)] // not JSON
    public async Task Check_offers_a_newer_version_and_badges_it_unless_skipped(string feed, string installed, bool skip, AutoUpdateState state, bool badge)
    {
        // The other feeds sit in the same folder as the real one. "client-setup.exe" is read as a
        // feed, and because it is not JSON the check ends in DownloadFailed.
        var (service, window, preference) = await Start(installed, Path.Combine(Path.GetDirectoryName(Feed)!, feed));
        if (skip)
        {
            preference.SkippedVersion = service.GetFormattedVersion(); // as AutoUpdateViewModel.SkipUpdateCommand stores it
        }

        // Made only after Start has awaited the check's last event, so the badge is read from a
        // finished check.
        var list = new EntitlementsViewModel(null!, null!, new Client(installed), events, null!, preference, policies, NullLogger.Instance,
                                             service, null!, null!, null!);
        Assert.Equal(state, window.AutoUpdateState);
        Assert.Equal(badge, list.ClientHasNewVersion);
        Assert.Equal(state == AutoUpdateState.WaitForDownload, window.DisableManualCheckForUpdate); // else checked again
    }

    // The installer copied and started (on Linux, by a desktop opener put on PATH), the client then quitting; copied but
    // unable to start (a text stand-in, no opener); or not found beside the feed.
    [Theory]
    [InlineData(true, true, AutoUpdateState.WaitForInstall, 100)]
    [InlineData(true, false, AutoUpdateState.DownloadFailed, 100)]
    [InlineData(false, false, AutoUpdateState.DownloadFailed, 0)]
    public async Task Download_starts_the_installer_the_feed_names_and_quits(bool installerBesideFeed, bool opener, AutoUpdateState state, double progress)
    {
        // Opener rows need the shell script that PutAnOpenerOnPath writes, which is not supported
        // on Windows, so they return at once there.
        if (opener && OperatingSystem.IsWindows())
        {
            return;
        }
        if (opener)
        {
            PutAnOpenerOnPath();
        }
        // Copied alone into the test's folder, the feed names an installer that is not beside it,
        // so the download must fail with progress 0.
        var feed = installerBesideFeed ? Feed : Path.Combine(dir, "feed.json");
        if (!installerBesideFeed)
        {
            File.Copy(Feed, feed);
        }

        // Progress is 100 in both rows where the installer was copied, even when it could not be
        // started afterwards.
        Assert.Equal((state, progress, opener), await Download(feed));
    }

    // An installer that the feed names at a plain http address is neither fetched nor started (here, served on this
    // machine, with a desktop opener on PATH that would start it).
    [Fact]
    public async Task Download_refuses_an_installer_that_is_not_on_https()
    {
        // Port 0 lets the system pick a free port. The listener is stopped so that HttpListener
        // can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var http = new HttpListener { Prefixes = { $"http://localhost:{port}/" } };
        http.Start();
        // Answers a single request with a short body. The expected progress 0 and the absence of a
        // quit show that it was never fetched and started.
        _ = http.GetContextAsync().ContinueWith(c => { c.Result.Response.OutputStream.Write("MZ"u8); c.Result.Response.Close(); });
        // Without the opener, starting the installer would fail anyway on these systems, and the
        // refusal would not be what makes the test pass.
        if (!OperatingSystem.IsWindows())
        {
            PutAnOpenerOnPath();
        }
        var feed = Path.Combine(dir, "feed.json");
        // This depends on the feed naming the installer by exactly the quoted string
        // "client-setup.exe".
        File.WriteAllText(feed, File.ReadAllText(Feed).Replace("\"client-setup.exe\"", $"\"http://localhost:{port}/client-setup.exe\""));

        Assert.Equal((AutoUpdateState.DownloadFailed, 0.0, false), await Download(feed));
    }

    // "Download and install" in the update window: its state and progress once done, and whether the client quit.
    private async Task<(AutoUpdateState, double, bool)> Download(string feed)
    {
        var (_, window, _) = await Start("8.13.0 (24053001)", feed);
        var quit = false;
        // Subscribed before Execute, so a quit raised during Execute itself is not missed.
        events.GetEvent<ClientQuitEvent>().Subscribe(() => quit = true);
        // Taken before Execute for the same reason. The subscriptions left over from Start's own
        // Ended also fire here, which is harmless because they only call TrySetResult.
        var ended = Ended();

        window.DownloadInstallCommand.Execute();

        await ended;
        return (window.AutoUpdateState, window.AutoUpdateProgress, quit);
    }

    [UnsupportedOSPlatform("windows")]
    private void PutAnOpenerOnPath()
    {
        // The script does nothing and exits 0, so a start through it counts as a success.
        File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\nexit 0\n");
        // Without the execute bit the script could not be run from PATH.
        File.SetUnixFileMode(Path.Combine(dir, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
    }

    // The update window and the service as the program starts them, once the check that Startup begins has ended.
    private async Task<(AutoUpdateService, AutoUpdateViewModel, Preference)> Start(string installed, string feed)
    {
        var preference = new Preference(dir);
        var client = new Client(installed);
        var service = new AutoUpdateService(policies, preference, events, client, NullLogger.Instance);
        var window = new AutoUpdateViewModel(policies, preference, events, service, client);
        // Subscribed before Startup, because the check may end before Startup returns.
        var ended = Ended();
        // The feed is given as a file URI built from its path.
        service.Startup(new Uri(feed).AbsoluteUri);
        await ended;
        return (service, window, preference);
    }

    // The last event of a check or a download.
    private Task Ended()
    {
        var done = new TaskCompletionSource();
        // Several of these events can follow one another, for example a check followed by a
        // download. TrySetResult keeps the first and ignores the rest.
        events.GetEvent<NewVersionAvailableEvent>().Subscribe(_ => done.TrySetResult());
        events.GetEvent<NewVersionNotFoundEvent>().Subscribe(() => done.TrySetResult());
        events.GetEvent<NewVersionDownloadFailedEvent>().Subscribe(() => done.TrySetResult());
        events.GetEvent<ClientQuitEvent>().Subscribe(() => done.TrySetResult());
        // A missing event makes the test fail with a timeout after 10 seconds instead of hanging.
        return done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    private sealed class Client(string productBuild) : IClientService
    {
        public nint MainWindowHandle { get; set; }
        /// <summary>
        /// The first word of the build, for example "8.13.0 (24053001)" gives "8.13.0".
        /// </summary>
        public string MarketVersion => productBuild.Split(' ')[0];
        public string ProductBuild => productBuild;
        public string CopyrightYears => "2024";
        public bool HardwareSupportsHEVC => false;
        public bool HardwareSupportsHEVCYUV444 => false;
        public bool HardwareSupportsHEVCHDR => false;
        public bool HardwareSupportsAV1 => false;
        public bool AllowDataSharing { get; set; }
        public bool Initialize() => true;
        public void Uninitialize() { }
    }
}
