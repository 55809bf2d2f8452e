using System.IO;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.UI.Services;

// Software updates from the feed that AutoUpdateURL names: a JSON file on this machine (a path or a file: URI) giving the
// newest version (the NewVersionInfo members) and its "Installer" (a path, relative to the feed's folder). Download
// copies the installer into the updates folder under the temporary directory; installing it is left to the user.
public class AutoUpdateService : IAutoUpdateService
{
    private static readonly string DownloadFolder = Path.Combine(Path.GetTempPath(), "EvteTo Horizon Client Updates");
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly IGroupPolicies groupPolicies;
    private readonly IPreference preference;
    private readonly IEventAggregator eventAggregator;
    private readonly IClientService clientService;
    private readonly ILogger logger;
    private string? feedPath;
    private CancellationTokenSource? download;

    public AutoUpdateService(IGroupPolicies groupPolicies, IPreference preference, IEventAggregator eventAggregator,
                             IClientService clientService, ILogger logger)
    {
        this.groupPolicies = groupPolicies;
        this.preference = preference;
        this.eventAggregator = eventAggregator;
        this.clientService = clientService;
        this.logger = logger;
    }

    public INewVersionInfo? NewVersion { get; private set; }

    public bool AutoCheckForUpdate => groupPolicies.AutoCheckForUpdate ?? preference.AutoCheckForUpdate;

    public bool AutoUpdateMessagePopUp => groupPolicies.AutoUpdateMessagePopUp ?? preference.AutoUpdateMessagePopUp;

    public void Startup(string? autoUpdateUrl)
    {
        feedPath = Uri.TryCreate(autoUpdateUrl, UriKind.Absolute, out var uri) ? (uri.IsFile ? uri.LocalPath : null) : autoUpdateUrl;

        if (AutoCheckForUpdate)
        {
            CheckForUpdates();
        }
    }

    public void Shutdown()
    {
        Abort();
    }

    public string GetFormattedVersion()
    {
        return NewVersion is null ? string.Empty : $"{NewVersion.BuildVersion}-{NewVersion.BuildNumber}";
    }

    // A newer version than the installed one ("x.y.z (build)" read as "x.y.z-build") is published; the skipped version
    // is the entitlement list's business (its badge).
    public void CheckForUpdates()
    {
        if (groupPolicies.AutoUpdateAllowed == false || string.IsNullOrEmpty(feedPath))
        {
            logger.For().Info("No update check: updates are not allowed or no local feed is named.");
            return;
        }

        Feed? feed;
        try
        {
            feed = JsonSerializer.Deserialize<Feed>(File.ReadAllText(feedPath), JsonOptions);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            logger.For().Exception(e, "Cannot read the update feed {feed}.", feedPath);
            return;
        }

        eventAggregator.GetEvent<CheckForUpdatesStartEvent>().Publish();

        var installed = clientService.ProductBuild.Replace("(", "-").Replace(")", string.Empty);
        NewVersion = feed?.CompareTo(installed) > 0 ? feed : null;
        logger.For().Info("Installed {installed}, feed {version}.", installed, $"{feed?.BuildVersion}-{feed?.BuildNumber}");

        if (NewVersion is null)
        {
            eventAggregator.GetEvent<NewVersionNotFoundEvent>().Publish();
        }
        else
        {
            eventAggregator.GetEvent<NewVersionAvailableEvent>().Publish(NewVersion);
        }
    }

    public void Download()
    {
        Abort();
        var cancel = download = new CancellationTokenSource();
        var installer = (NewVersion as Feed)?.Installer;
        var folder = Path.GetDirectoryName(Path.GetFullPath(feedPath ?? "."))!;

        Task.Run(async () =>
        {
            try
            {
                var source = Path.Combine(folder, installer ?? throw new IOException("The feed names no installer."));
                Directory.CreateDirectory(DownloadFolder);
                await using (var input = File.OpenRead(source))
                await using (var output = File.Create(Path.Combine(DownloadFolder, Path.GetFileName(source))))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await input.ReadAsync(buffer, cancel.Token)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read), cancel.Token);
                        eventAggregator.GetEvent<AutoUpdateProgressEvent>().Publish(
                            new AutoUpdateProgressEventArgs { Action = AutoUpdateAction.Download, Percent = 100.0 * output.Length / input.Length });
                    }
                }

                logger.For().Info("Downloaded {installer} to {folder}.", source, DownloadFolder);
                eventAggregator.GetEvent<NewVersionDownloadedEvent>().Publish();
            }
            catch (OperationCanceledException)
            {
                logger.For().Info("The download was aborted.");
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                logger.For().Exception(e, "The download failed.");
                eventAggregator.GetEvent<NewVersionDownloadFailedEvent>().Publish();
            }
        });
    }

    public void Abort()
    {
        download?.Cancel();
        download = null;
    }

    private sealed class Feed : NewVersionInfo
    {
        public string? Installer { get; set; }
    }
}
