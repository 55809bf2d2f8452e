/*
 * Tracks the installation file list of one server and decides when to show the installation
 * window. Start attaches a server, keeps its preference object and subscribes to
 * FileInstallInfoAllReadyEvent on the UI thread. Stop disposes that subscription, closes any open
 * view and clears all server state so a later Start can attach again. When the event arrives, the
 * file list is loaded once. The first event of a minimized launch is skipped, and group policy or
 * the user's delay setting then decides whether the window pops up. ShowDialog refreshes the list
 * and shows the window on request. Only one FileInstallationView is open at a time; later requests
 * restore and activate it.
 */
using System.Windows;
using Microsoft.Extensions.Logging;
using Prism.Common;
using Prism.Events;
using Prism.Services.Dialogs;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Views;

namespace EvteTo.Horizon.Client.UI.Services;

/// <summary>
/// Used for facilitating and displaying dialogs for desktop/application installation files.
/// </summary>
public class FileInstallationService : IFileInstallationService
{
    /// <summary>
    /// Subscription tokens (disposable) that need to be cleared when the current Server is reset.
    /// </summary>
    private List<SubscriptionToken?> subscriptionTokens = new();

    private readonly IApplication app;
    private readonly IContentDialogService contentDialogService;
    private readonly IEventAggregator eventAggregator;
    private readonly IGroupPolicies groupPolicies;
    private readonly ILogger logger;

    private IServerPreference? preference;
    private IServer? server;

    private FileInstallationView? installationView;
    private IList<IInstallationFileInfo>? files;

    private bool launchMinimized;

    public FileInstallationService(IApplication app, IContentDialogService contentDialogService,
                                   IEventAggregator eventAggregator, IGroupPolicies groupPolicies)
    {
        this.app = app;
        this.contentDialogService = contentDialogService;
        this.eventAggregator = eventAggregator;
        this.groupPolicies = groupPolicies;

        logger = app.GetLogger<FileInstallationService>();
    }

    private bool IsDelayingFileInstallation()
    {
        // Relies on preference being set by Start. The result is true while the stored delay time
        // lies in the future.
        return DateTime.UtcNow < preference!.PluginUpdateDelayToTime;
    }


    #region IFileInstallationService Members

    /// <summary>
    /// True only when a list has been loaded and has at least one entry.
    /// </summary>
    public bool PluginsAvailable=> files?.Any() == true;

    /// <summary>
    /// A list that was never loaded counts as up to date; only an entry whose UpToDate equals false
    /// makes this false.
    /// </summary>
    public bool AreFilesUpToDate => files is null ||
                                    !files.Any(info => info.UpToDate == false);

    public IList<IInstallationFileInfo>? Files => files;

    public void InitFiles()
    {
        // Keeps the first list it got, while UpdateFiles below always replaces it with a fresh one
        // from the server.
        files ??= server?.GetInstallationFileInfo();
    }

    public void UpdateFiles()
    {
        files = server?.GetInstallationFileInfo();
    }

    private bool CanAutoPopupInstallDialog()
    {
        // A group policy value overrides the user's delay. With false the window never pops up
        // automatically. With true the delay is ignored, so out-of-date files pop it up even
        // inside a one-week delay.
        if (groupPolicies.AllowPluginUpdate.HasValue)
        {
            if (groupPolicies.AllowPluginUpdate == false)
            {
                return false;
            }

            return !AreFilesUpToDate;
        }

        // With no policy set, a delay time still in the future suppresses the automatic popup.
        if (IsDelayingFileInstallation())
        {
            return false;
        }

        return !AreFilesUpToDate;
    }

    private void ShowInstallDialog(bool showUpToDate)
    {
        // A second request while the view is open reuses it instead of opening another window.
        if (installationView is null)
        {
            //Create a new file installation view.
            installationView = new FileInstallationView {Owner = app.MainWindow};

            var parameters = new DialogParameters {{"ShowUpToDate", showUpToDate}};

            //Call the view model's method.
            MvvmHelpers.ViewAndViewModelAction<IDialogAware>(installationView.DataContext,
                                                             d =>
                                                                 d.OnDialogOpened(parameters));
            // Clearing the field on close lets the next call create a new view.
            installationView.Closed += (s, e) =>
                                       {
                                           //Allow a new file installation view to be opened.
                                           installationView = null;
                                       };

            //Display the dialog.
            installationView.Show();
        }
        else
        {
            if (installationView.WindowState == WindowState.Minimized)
            {
                installationView.RestoreWindow();
            }

            installationView.Activate();
        }
    }

    public void ShowDialog()
    {
        if (server is null)
        {
            return;
        }

        // A manual open always refetches the list, whereas the automatic popup uses whatever
        // InitFiles cached.
        UpdateFiles();
        ShowInstallDialog(true);
    }

    private void OnInstallAllInfoReady(FileInstallInfoAllReadyEventArgs args)
    {
        InitFiles();

        //Sent when first launch with minimized window. 
        if (app.IsLaunchMinimized && launchMinimized == false)
        {
            launchMinimized = true;
            return;
        }

        if (!CanAutoPopupInstallDialog())
        {
            return;
        }

        ShowInstallDialog(false);
    }

    public void DelayInstall(DelayToMethod delayTo)
    {
        if (preference == null)
        {
            return;
        }

        // JustThisTime stores the current time, which is already past on the next check, so the
        // delay ends at once. OneWeek stores now plus 7 days, so IsDelayingFileInstallation stays
        // true for a week. Any other value leaves the stored time unchanged.
        if (delayTo == DelayToMethod.JustThisTime)
        {
            preference.PluginUpdateDelayToTime = DateTime.UtcNow;
        }
        else
        {
            var delayTime = DateTime.UtcNow;
            if (delayTo == DelayToMethod.OneWeek)
            {
                try
                {
                    //Set the next popup time to one week later.        
                    delayTime = DateTime.UtcNow.AddDays(7);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Set delay configuration error.");
                }

                preference.PluginUpdateDelayToTime = delayTime;
            }
        }
    }

    public bool InstallFiles(IList<string> installationIds)
    {
        if (server == null)
        {
            return false;
        }

        if (installationIds.Count == 0)
        {
            return false;
        }

        //If performed installation, assume will be no user attention to UpTodate status.
        preference!.PluginUpdateDelayToTime = DateTime.UnixEpoch;

        //Queue installation files.
        return server.StartFileInstallation(installationIds);
    }

    public void Start(IServer server)
    {
        //Ensuring no duplicate subscription to PubSub events
        if (this.server != null)
        {
            return;
        }

        if (server != null)
        {
            // Passing true keeps a strong reference to the handler in the aggregator, which is why
            // the token must be disposed in Stop to end the subscription.
            subscriptionTokens.Add(eventAggregator
                                  .GetEvent<FileInstallInfoAllReadyEvent>()
                                  .Subscribe(OnInstallAllInfoReady, ThreadOption.UIThread, true));

            this.server = server;

            //Keep track of server preference in lifetime of object
            preference = server.ServerPreference;
        }
    }

    public void Stop()
    {
        subscriptionTokens.ForEach(token =>
                                   {
                                       token?.Dispose();
                                   });
        subscriptionTokens.Clear();

        if (installationView != null)
        {
            installationView.Close();
            installationView = null;
        }

        // With server cleared, ShowDialog and InstallFiles return early and Start will accept a
        // new server.
        files = null;
        preference = null;
        server = null;
    }

    #endregion
}
