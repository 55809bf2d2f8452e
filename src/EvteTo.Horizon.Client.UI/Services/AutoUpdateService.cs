using System.IO;
using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Prism.Events;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Control.Helpers;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.UI.Services;

// Software updates from the feed that AutoUpdateURL names: a JSON document read over https or from this machine (a path
// or a file: URI) giving the newest version (the NewVersionInfo members) and its "Installer" (an address relative to
// the feed's: https, or a file for a local feed). Download saves the installer in the updates folder under the
// temporary directory, starts it and quits the client so that it can install.
public class AutoUpdateService : IAutoUpdateService
{
    /// <summary>
    /// Static: every instance saves installers into the same folder under the temporary directory.
    /// </summary>
    private static readonly string DownloadFolder = Path.Combine(Path.GetTempPath(), "EvteTo Horizon Client Updates");
    /// <summary>
    /// Case-insensitive, so "installer" and "Installer" both fill the property.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// One client for the process. No timeout is set here, so HttpClient's default of 100 seconds
    /// applies.
    /// </summary>
    private static readonly HttpClient Http = new();

    private readonly IGroupPolicies groupPolicies;
    private readonly IPreference preference;
    private readonly IEventAggregator eventAggregator;
    private readonly IClientService clientService;
    private readonly ILogger logger;
    private Uri? feedUri;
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
        // A URL that IsSecureUrl rejects leaves no feed, and CheckForUpdates then does nothing.
        feedUri = autoUpdateUrl.IsSecureUrl() ? new Uri(autoUpdateUrl!) : null;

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
        // A null AutoUpdateAllowed counts as allowed; only an explicit false blocks the check.
        if (groupPolicies.AutoUpdateAllowed == false || feedUri is not { } uri)
        {
            logger.For().Info("No update check: updates are not allowed or no https or local feed is named.");
            return;
        }

        eventAggregator.GetEvent<CheckForUpdatesStartEvent>().Publish();
        // Not awaited: results arrive only through the published events.
        Task.Run(() => CheckAsync(uri));
    }

    // Reads the feed off the calling thread; one that cannot be read ends the check as a failed download.
    private async Task CheckAsync(Uri uri)
    {
        Feed? feed;
        try
        {
            // No token is passed, so only the HTTP timeout ends a stalled read.
            var (stream, _) = await OpenAsync(uri, default);
            await using (stream)
            {
                feed = await JsonSerializer.DeserializeAsync<Feed>(stream, JsonOptions);
            }
        }
        catch (Exception e) when (IsReadFault(e))
        {
            logger.For().Exception(e, "Cannot read the update feed {feed}.", uri);
            eventAggregator.GetEvent<NewVersionDownloadFailedEvent>().Publish();
            return;
        }

        // E.g. "8.1.0 (12345)" becomes "8.1.0-12345", the form the feed compares against.
        var installed = clientService.ProductBuild.Replace("(", "-").Replace(")", string.Empty);
        // A JSON null feed, or one not newer than the installed build, clears NewVersion.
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
        // Each run captures its own token source, so a later Abort cancels this run even after
        // download is replaced or cleared.
        Abort();
        var cancel = download = new CancellationTokenSource();
        var installer = (NewVersion as Feed)?.Installer;
        var feed = feedUri!;

        Task.Run(async () =>
        {
            try
            {
                // Resolved against the feed address, so a bare file name points into the feed's
                // own folder.
                var source = new Uri(feed, installer ?? throw new IOException("The feed names no installer."));
                // File installers are accepted only when the feed itself is a local file.
                if (source.Scheme != Uri.UriSchemeHttps && !(source.IsFile && feed.IsFile))
                {
                    throw new IOException($"The installer {source} is not on https, nor a file named by a local feed.");
                }
                // Only the last path segment is kept, so the file lands directly in
                // DownloadFolder; File.Create overwrites an earlier file of the same name.
                var target = Path.Combine(DownloadFolder, Path.GetFileName(source.LocalPath));
                Directory.CreateDirectory(DownloadFolder);
                var (input, length) = await OpenAsync(source, cancel.Token);
                await using (input)
                await using (var output = File.Create(target))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await input.ReadAsync(buffer, cancel.Token)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read), cancel.Token);
                        eventAggregator.GetEvent<AutoUpdateProgressEvent>().Publish(
                            new AutoUpdateProgressEventArgs { Action = AutoUpdateAction.Download, Percent = length > 0 ? 100.0 * output.Length / length.Value : 0 });
                    }
                }

                if (!target.LaunchApp())
                {
                    throw new IOException($"Cannot start the installer {target}.");
                }

                logger.For().Info("Downloaded {installer} to {folder} and started it: the client quits.", source, DownloadFolder);
                eventAggregator.GetEvent<NewVersionDownloadedEvent>().Publish();
                // Quits only after the installer has started.
                eventAggregator.GetEvent<ClientQuitEvent>().Publish();
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                logger.For().Info("The download was aborted.");
            }
            catch (Exception e) when (IsReadFault(e))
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

    // A file, a network or a timeout fault, or a feed that is not JSON.
    private static bool IsReadFault(Exception e) =>
        e is IOException or UnauthorizedAccessException or HttpRequestException or OperationCanceledException or JsonException;

    // The content at the address (a file, or https) and its length when known.
    private static async Task<(Stream, long?)> OpenAsync(Uri uri, CancellationToken cancel)
    {
        // A file's length is always known; an HTTP length is null when the response sends no
        // Content-Length.
        if (uri.IsFile)
        {
            var file = File.OpenRead(uri.LocalPath);
            return (file, file.Length);
        }

        // Returns after the headers so the body streams. A non-success status throws
        // HttpRequestException, which IsReadFault counts.
        var response = (await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancel)).EnsureSuccessStatusCode();
        return (await response.Content.ReadAsStreamAsync(cancel), response.Content.Headers.ContentLength);
    }

    /// <summary>
    /// Adds Installer to the NewVersionInfo members. Download reads it only when NewVersion came
    /// from this feed.
    /// </summary>
    private sealed class Feed : NewVersionInfo
    {
        public string? Installer { get; set; }
    }
}
