using System.IO;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.UI.Services;
using EvteTo.Horizon.Client.UI.ViewModels;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// J31: the update feed (Data/update/feed.json, version 8.14.0-24120101) read by AutoUpdateService as the program starts it
// (Startup(AutoUpdateURL)), seen by the update window's and the entitlement list's view models.
public class AutoUpdateTests : IDisposable
{
    private static readonly string Feed = Path.Combine(AppContext.BaseDirectory, "Data", "update", "feed.json");

    private readonly string dir = Directory.CreateTempSubdirectory("w5-update").FullName;
    // Made off the test's synchronization context, so that UI-thread subscribers run at once.
    private readonly EventAggregator events = Task.Run(() => new EventAggregator()).Result;
    private readonly GroupPolicies policies = new(new Dictionary<string, object>());

    public void Dispose() => Directory.Delete(dir, true);

    [Theory]
    [InlineData("8.13.0 (24053001)", false, AutoUpdateState.WaitForDownload, true)]
    [InlineData("8.14.0 (24120101)", false, AutoUpdateState.NoNewVersion, false)]
    [InlineData("8.13.0 (24053001)", true, AutoUpdateState.WaitForDownload, false)]
    public void Check_offers_a_newer_version_and_badges_it_unless_skipped(string installed, bool skip, AutoUpdateState state, bool badge)
    {
        var (service, window, preference) = Start(installed, Feed);
        if (skip)
        {
            preference.SkippedVersion = service.GetFormattedVersion(); // as AutoUpdateViewModel.SkipUpdateCommand stores it
        }

        window.CheckForUpdateCommand.Execute();

        var list = new EntitlementsViewModel(null!, null!, new Client(installed), events, null!, preference, policies, NullLogger.Instance,
                                             service, null!, null!, null!);
        Assert.Equal(state, window.AutoUpdateState);
        Assert.Equal(badge, list.ClientHasNewVersion);
    }

    [Theory]
    [InlineData(true, AutoUpdateState.WaitForInstall, 100)]
    [InlineData(false, AutoUpdateState.DownloadFailed, 0)]
    public async Task Download_copies_the_installer_the_feed_names(bool installerBesideFeed, AutoUpdateState state, double progress)
    {
        var feed = installerBesideFeed ? Feed : Path.Combine(dir, "feed.json");
        if (!installerBesideFeed)
        {
            File.Copy(Feed, feed);
        }

        var (_, window, _) = Start("8.13.0 (24053001)", feed);
        var done = new TaskCompletionSource();
        events.GetEvent<NewVersionDownloadedEvent>().Subscribe(() => done.TrySetResult());
        events.GetEvent<NewVersionDownloadFailedEvent>().Subscribe(() => done.TrySetResult());

        window.DownloadInstallCommand.Execute();

        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(state, window.AutoUpdateState);
        Assert.Equal(progress, window.AutoUpdateProgress);
    }

    private (AutoUpdateService, AutoUpdateViewModel, Preference) Start(string installed, string feed)
    {
        var preference = new Preference(dir);
        var client = new Client(installed);
        var service = new AutoUpdateService(policies, preference, events, client, NullLogger.Instance);
        var window = new AutoUpdateViewModel(policies, preference, events, service, client);
        service.Startup(new Uri(feed).AbsoluteUri);
        return (service, window, preference);
    }

    private sealed class Client(string productBuild) : IClientService
    {
        public nint MainWindowHandle { get; set; }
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
