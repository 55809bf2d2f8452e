/*
 * Runs an update dialog. Update events from the event aggregator each become an AutoUpdateState,
 * and the dialog's text, version details and enable flags are all computed from that state.
 * Commands go the other way: they ask the update service to check, download or abort, and they
 * save a skipped version to preferences. Event subscriptions are made in the constructor and
 * disposed when the attached window closes, which also aborts the service, so one instance serves
 * one window's lifetime. Group policy values, when set, lock the matching options, and an unsecure
 * update URL forces its own state.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class AutoUpdateViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IAutoUpdateService autoUpdateService;

        /// <summary>
        /// True while a check or download runs. It is set by CheckForUpdatesStart and
        /// DownloadInstallCommand and cleared only by the not-found and download-failed events.
        /// </summary>
        private bool disableManualCheckForUpdate = false;
        private double autoUpdateProgress = 0;
        private string newVersionTitle = null;
        private string newVersionReleaseNotes = null;
        private string learnMoreLink = null;

        private IPreference preference;
        private IGroupPolicies groupPolicies;
        private IClientService clientService;

        private DelegateCommand checkForUpdateCommand;
        private DelegateCommand cancelUpdatingCommand;
        private DelegateCommand skipUpdateCommand;
        private DelegateCommand updatesDownloadInstallCommand;
        private AttachableBehavior<Window> autoUpdateView;

        /// <summary>
        /// The dialog's single source of truth: the message, version-info visibility, checking flag
        /// and checkbox enable flags are computed from it rather than stored.
        /// </summary>
        private AutoUpdateState autoUpdateState;

        public AutoUpdateState AutoUpdateState
        {
            get { return autoUpdateState; }
            // Stores the value without an equality check and re-notifies each property derived
            // from the state. A new derived property must be added to this list or the view will
            // not refresh it.
            set
            {
                autoUpdateState = value;
                RaisePropertyChanged(nameof(ShowVersionInfo));
                RaisePropertyChanged(nameof(IsCheckingUpdate));
                RaisePropertyChanged(nameof(AutoUpdateMessage));
                RaisePropertyChanged(nameof(AutoUpdateCheckBoxEnable));
                RaisePropertyChanged(nameof(AutoUpdateMessagePopUpCheckBoxEnable));
            }
        }

        public bool DisableManualCheckForUpdate
        {
            get { return disableManualCheckForUpdate; }
            set { SetProperty(ref disableManualCheckForUpdate, value); }
        }

        // data binding to solve issue: GPO_CheckForUpdate_Manual_Enabled failed after perform update
        public bool IsCheckingUpdate
        {
            get { return this.AutoUpdateState == AutoUpdateState.CheckingUpdate; }
        }

        // IsChecked not working with property with get only. auto update option switch is under auto update dialog, it's visibility could change directly.
        public bool AutoCheckForUpdate
        {
            // Reads the current value from the update service, but the setter writes to the
            // preference object.
            get => autoUpdateService.AutoCheckForUpdate;
            set
            {
                preference.AutoCheckForUpdate = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(AutoUpdateMessagePopUpCheckBoxEnable));
                // Turning the option on starts a check when no version is known yet. If the
                // service already holds a new version, the dialog goes straight to WaitForDownload
                // so the version details show.
                if (value)
                {
                    if (this.autoUpdateService.NewVersion == null)
                    {
                        CheckForUpdateCommand.Execute();
                    }
                    else
                    {
                        AutoUpdateState = AutoUpdateState.WaitForDownload;
                    }
                }
            }
        }

        public string AutoUpdateMessage
        {
            get
            {
                // Picks the localized text for the current state; any state not listed returns an
                // empty string.
                switch (this.AutoUpdateState)
                {
                    case AutoUpdateState.None:
                        return Resources.CheckForUpdateTip_Text;

                    case AutoUpdateState.UrlUnsecure:
                        return Resources.AutoUpdateUrlUnsecure_Text;

                    case AutoUpdateState.CheckingUpdate:
                        return Resources.Connecting_Text;

                    case AutoUpdateState.WaitForDownload:
                        return Resources.AutoUpdateNewVersionFound_Text;

                    // Example: MarketVersion 8.0 and ProductBuild 1234 (5678) give 8.0 - 1234 -
                    // 5678. The opening parenthesis becomes a dash and the closing one is dropped.
                    case AutoUpdateState.NoNewVersion:
                        return string.Format(Resources.AutoUpdateNoVersion_Text,
                                             string.Format("{0} - {1}", clientService.MarketVersion, clientService.ProductBuild.Replace("(", "- ").Replace(")", "")));

                    // The three progress states pass the percent as the second format argument.
                    // NewVersion?.ProductName formats as empty when no version is known.
                    case AutoUpdateState.Downloading:
                        return string.Format(Resources.AutoUpdateDownloading_Text, autoUpdateService.NewVersion?.ProductName, autoUpdateProgress);

                    case AutoUpdateState.Verifying:
                        return string.Format(Resources.AutoUpdateVerifying_Text, autoUpdateService.NewVersion?.ProductName, autoUpdateProgress);

                    case AutoUpdateState.Extracting:
                        return string.Format(Resources.AutoUpdateExtracting_Text, autoUpdateService.NewVersion?.ProductName, autoUpdateProgress);

                    case AutoUpdateState.WaitForInstall:
                        return string.Format(Resources.AutoUpdateDownloadSuccess_Text, autoUpdateService.NewVersion?.ProductName);

                    case AutoUpdateState.DownloadFailed:
                        return string.Format(Resources.AutoUpdateDownloadFailed_Text, autoUpdateService.NewVersion?.ProductName);

                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Counts every state whose enum value is at or above Downloading as an upgrade in
        /// progress, except DownloadFailed. The result therefore depends on where members sit in
        /// the enum's declaration order.
        /// </summary>
        private bool IsUpgrading => this.AutoUpdateState >= AutoUpdateState.Downloading && this.AutoUpdateState != AutoUpdateState.DownloadFailed;
        private bool IsBusy => IsCheckingUpdate || IsUpgrading;

        /// <summary>
        /// A policy value, when present, locks the option. Otherwise the option is editable only
        /// while nothing is checking or upgrading; a null policy object counts as no policy.
        /// </summary>
        public bool AutoUpdateCheckBoxEnable => this.groupPolicies?.AutoCheckForUpdate == null && !IsBusy;
        /// <summary>
        /// The pop-up option also needs automatic checking turned on, which is why
        /// AutoCheckForUpdate's setter re-notifies this flag.
        /// </summary>
        public bool AutoUpdateMessagePopUpCheckBoxEnable => this.groupPolicies?.AutoUpdateMessagePopUp == null && this.AutoCheckForUpdate && !IsBusy;

        /// <summary>
        /// Skipping is allowed when the policy is unset or the policy object is null; only an
        /// explicit false hides it.
        /// </summary>
        public bool AutoUpdateAllowSkip => this.groupPolicies?.AutoUpdateAllowSkip != false;

        // IsChecked not working with property with get only. auto update option switch is under auto update dialog, it's visibility could change directly.
        public bool AutoUpdateMessagePopUp
        {
            // Like AutoCheckForUpdate, this reads the service and writes the preference.
            get { return autoUpdateService.AutoUpdateMessagePopUp; }
            set
            {
                preference.AutoUpdateMessagePopUp = value;
                RaisePropertyChanged();
            }
        }

        public string NewVersionTitle
        {
            get { return newVersionTitle; }
            set { SetProperty(ref newVersionTitle, value); }
        }

        public string NewVersionReleaseNotes
        {
            get { return newVersionReleaseNotes; }
            set { SetProperty(ref newVersionReleaseNotes, value); }
        }

        public string LearnMoreLink
        {
            get { return learnMoreLink; }
            set { SetProperty(ref learnMoreLink, value); }
        }

        public double AutoUpdateProgress
        {
            get { return autoUpdateProgress; }
            set { SetProperty(ref autoUpdateProgress, value); }
        }

        public IAttachableBehavior AutoUpdateView
        {
            // Created once on first access. The attach action wires the window's events, so the
            // behavior must be attached to the dialog window for closing and visibility handling
            // to work.
            get => autoUpdateView ??= new AttachableBehavior<Window>
            {
                AttachAction = new Action<Window>(w =>
                {
                    w.Closing += (s, e) =>
                    {
                        // Closing unsubscribes every aggregator handler and aborts any running
                        // work, so cancelling, skipping and closing by the window frame all end
                        // the same way. After this the instance no longer reacts to update events.
                        registeredEventTokens.ForEach((token) => token.Dispose());
                        registeredEventTokens.Clear();
                        autoUpdateService.Abort();
                    };

                    w.IsVisibleChanged += (s, e) =>
                    {
                        if (w.IsVisible)
                        {
                            // An unset URL leaves the state alone: the null-conditional gives
                            // null, negation keeps null, and null == true is false. Only a URL
                            // that fails IsSecureUrl sets UrlUnsecure, and the test runs each time
                            // the window is shown.
                            if (!groupPolicies.AutoUpdateURL?.IsSecureUrl() == true)
                            {
                                this.AutoUpdateState = AutoUpdateState.UrlUnsecure;
                            }
                        }
                    };
                })
            };
        }

        public DelegateCommand CheckForUpdateCommand
        {
            // Only asks the service to check; the state change comes back later through
            // CheckForUpdatesStartEvent.
            get => checkForUpdateCommand ??= new DelegateCommand(() => autoUpdateService.CheckForUpdates());
        }

        public DelegateCommand CancelUpdatingCommand
        {
            // Closing the window runs the Closing handler, which aborts the service.
            get => cancelUpdatingCommand ??= new DelegateCommand(() => AutoUpdateView.GetAssociatedObject<Window>().Close());
        }

        public DelegateCommand SkipUpdateCommand
        {
            get => skipUpdateCommand ??=
                new DelegateCommand(() =>
                {
                    // Save skipped version.
                    string version = autoUpdateService.GetFormattedVersion();
                    preference.SkippedVersion = version;

                    // The skip event is published before the window closes; closing then aborts
                    // the service and drops the subscriptions.
                    eventAggregator.GetEvent<NewVersionSkipEvent>().Publish();
                    AutoUpdateView.GetAssociatedObject<Window>().Close();
                });
        }

        public DelegateCommand DownloadInstallCommand
        {
            get => updatesDownloadInstallCommand ??=
                new DelegateCommand(() =>
                {
                    // The state is set before Download is called, so the dialog already shows
                    // Downloading and the option checkboxes lock. Later progress events refine the
                    // state, and the failed event re-enables manual checks.
                    this.AutoUpdateState = AutoUpdateState.Downloading;
                    DisableManualCheckForUpdate = true;
                    autoUpdateService.Download();
                });
        }

        public bool ShowVersionInfo => this.AutoUpdateState == AutoUpdateState.WaitForDownload;

        /// <summary>
        /// Holds the tokens for every aggregator subscription made in the constructor; the window's
        /// Closing handler disposes and clears them.
        /// </summary>
        private List<SubscriptionToken> registeredEventTokens = new();

        public AutoUpdateViewModel(IGroupPolicies groupPolicies, IPreference preference, IEventAggregator eventAggregator, IAutoUpdateService autoUpdateService, IClientService clientService)
        {
            this.groupPolicies = groupPolicies;
            this.preference = preference;
            this.eventAggregator = eventAggregator;
            this.autoUpdateService = autoUpdateService;
            this.clientService = clientService;

            // Handlers run on the UI thread because they change bound properties.
            registeredEventTokens.Add(this.eventAggregator.GetEvent<NewVersionAvailableEvent>().Subscribe((INewVersionInfo newVersion) => OnNewVersionAvailable(newVersion), ThreadOption.UIThread));
            registeredEventTokens.Add(this.eventAggregator.GetEvent<AutoUpdateProgressEvent>().Subscribe((progress) => OnAutoUpdateProgress(progress), ThreadOption.UIThread));
            registeredEventTokens.Add(this.eventAggregator.GetEvent<NewVersionDownloadFailedEvent>().Subscribe(() =>
            {
                this.AutoUpdateState = AutoUpdateState.DownloadFailed;
                DisableManualCheckForUpdate = false;
            },
            ThreadOption.UIThread));

            registeredEventTokens.Add(this.eventAggregator.GetEvent<NewVersionDownloadedEvent>().Subscribe(() =>
            {
                this.AutoUpdateState = AutoUpdateState.WaitForInstall;
            },
            ThreadOption.UIThread));

            registeredEventTokens.Add(this.eventAggregator.GetEvent<NewVersionNotFoundEvent>().Subscribe(() =>
            {
                this.AutoUpdateState = AutoUpdateState.NoNewVersion;
                DisableManualCheckForUpdate = false;
            },
            ThreadOption.UIThread));

            registeredEventTokens.Add(this.eventAggregator.GetEvent<CheckForUpdatesStartEvent>().Subscribe(() => CheckForUpdatesStart(), ThreadOption.UIThread));

            // Replays a version the service found before this instance existed, so a newly opened
            // dialog starts in WaitForDownload with the version details filled in.
            if (this.autoUpdateService.NewVersion != null)
            {
                OnNewVersionAvailable(this.autoUpdateService.NewVersion);
            }
        }

        private void CheckForUpdatesStart()
        {
            this.AutoUpdateState = AutoUpdateState.CheckingUpdate;
            DisableManualCheckForUpdate = true;
            RaisePropertyChanged(nameof(AutoUpdateMessage));
        }

        private void OnNewVersionAvailable(INewVersionInfo newVersion)
        {
            // Example: product X, market version 8.1, build version 2.0 and build number 123 give
            // X - 8.1 - 2.0 - 123.
            NewVersionTitle = $"{newVersion.ProductName} - {newVersion.MarketVersion} - {newVersion.BuildVersion} - {newVersion.BuildNumber}";
            NewVersionReleaseNotes = newVersion.WhatIsNew;
            LearnMoreLink = newVersion.LearnMoreLink;
            this.AutoUpdateState = AutoUpdateState.WaitForDownload;
            RaisePropertyChanged(nameof(IsCheckingUpdate));
            RaisePropertyChanged(nameof(AutoUpdateMessage));
        }

        private void OnAutoUpdateProgress(AutoUpdateProgressEventArgs progress)
        {
            // Maps the reported action to a state. It assigns only on a change because each
            // assignment re-notifies every derived property; actions other than these three leave
            // the state as it is.
            if (progress.Action == AutoUpdateAction.Download
                && this.AutoUpdateState != AutoUpdateState.Downloading)
            {
                this.AutoUpdateState = AutoUpdateState.Downloading;
            }
            else if (progress.Action == AutoUpdateAction.Verify
                     && this.AutoUpdateState != AutoUpdateState.Verifying)
            {
                this.AutoUpdateState = AutoUpdateState.Verifying;
            }
            else if (progress.Action == AutoUpdateAction.Extract
                     && this.AutoUpdateState != AutoUpdateState.Extracting)
            {
                this.AutoUpdateState = AutoUpdateState.Extracting;
            }
            // The percent is stored after any state change, so the message is raised again here.
            // Otherwise the text would keep the previous percent: a switch to Verifying at 40
            // would first show the old download percent.
            AutoUpdateProgress = progress.Percent;
            RaisePropertyChanged(nameof(AutoUpdateMessage));
        }
    }
}
