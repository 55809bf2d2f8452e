/*
 * Presents the launch items of the server passed in through Prism navigation, switching between
 * the full list and an ordered favorites subset, keeping a selection and its keyboard focus, and
 * exposing toolbar commands for disconnect, settings, refresh, plugin files and app resumption.
 * The constructor subscribes to aggregator events for browse requests, client update notices, file
 * install progress and logout. OnNavigatedTo rebuilds EntitlementItems from the server, derives
 * DisplayEntitlementItems, restores the selection and subscribes to icon-ready events, whose token
 * OnNavigatedFrom disposes. DisplayEntitlementItems is either the same instance as
 * EntitlementItems or a separate filtered copy, so removals from it in favorite view leave the
 * master list intact. FavoriteDropHandler writes a drag-and-drop reordering back to the server as
 * its favorite list.
 */
using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.UI.Contracts;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class EntitlementsViewModel : BindableBase, INavigationAware
    {
        private readonly IApplicationService applicationService;
        private readonly IServerService serverService;
        private readonly IClientService clientService;
        private readonly IEventAggregator eventAggregator;
        private readonly IFileInstallationService fileInstallationService;
        private readonly IServerSettingsViewService serverSettingsViewService;
        private readonly IAutoUpdateService autoUpdateService;
        private readonly IGroupPolicies groupPolicies;
        private readonly ILogger logger;
        private readonly IPreference preference;
        private readonly IStringLocalizer localizer;
        private IServerPreference serverPreference;

        private EntitlementItem selectedItem;
        private DelegateCommand refreshEntitlementsCommand;

        private IServer server;
        private DelegateCommand defaultCommand;
        private DelegateCommand cancelAppResumptionCommand;
        private DelegateCommand fileInstallationCommand;
        private DelegateCommand logOffCommand;
        private DelegateCommand<ModernWpf.Controls.AppBarButton> signOutCommand;
        private DelegateCommand settingsCommand;
        private DelegateCommand startAppResumptionCommand;
        private DelegateCommand<EntitlementItem> toggleLaunchItemFavoriteCommand;
        private IAttachableBehavior entitlementsListView;
        private FavoriteDropHandler favoriteDropHandler;
        private ObservableCollection<EntitlementItem> displayEntitlementItems;
        private bool isShowResumptionPrompt;
        private bool selectedItemAutoFocused;
        /// <summary>
        /// Created anew on each OnNavigatedTo and disposed in OnNavigatedFrom, so each visit to the
        /// view holds one icon-ready subscription.
        /// </summary>
        private Prism.Events.SubscriptionToken iconsReadyToken;

        public IAttachableBehavior EntitlementsListView
        {
            // Created lazily; the view attaches its ListView to it, and the browse-event handler
            // uses that attached ListView to scroll the selection into view.
            get => this.entitlementsListView ??= new AttachableBehavior<System.Windows.Controls.ListView>();
        }

        public bool ClientHasNewVersion
        {
            // CompareTo yields an int?; when NewVersion is null both comparisons give null, and
            // null > 0 is false, so the result is false. The build string is turned into version
            // form first, e.g. "1.2(345)" becomes "1.2-345", and a version equal to the skipped
            // one is never reported.
            get => this.autoUpdateService.NewVersion?.CompareTo(this.preference.SkippedVersion) != 0 && this.autoUpdateService.NewVersion?.CompareTo(this.clientService.ProductBuild.Replace("(", "-").Replace(")", string.Empty)) > 0;
        }

        public bool IsCustomizedOverflowIcon =>
            this.ClientHasNewVersion || this.PluginUpdateNewVersionVisible;

        /// <summary>
        /// Hidden while a client update is pending, so the auto-update entry and the new-version
        /// indication are not offered together.
        /// </summary>
        public bool AutoUpdateVisiable => this.groupPolicies.AutoUpdateAllowed != false && !this.ClientHasNewVersion;

        public IApplicationCommands AppCommands { get; private set; }

        public ObservableCollection<EntitlementItem> EntitlementItems { get; private set; }

        public bool SelectedItemAutoFocused
        {
            get => this.selectedItemAutoFocused;
            set => this.SetProperty(ref this.selectedItemAutoFocused, value);
        }

        public FavoriteDropHandler FavoriteDropHandler
        {
            // Runs after a drop has reordered DisplayEntitlementItems and stores those ids, in
            // their new order, as the server's favorite list; UpdateDisplayEntitlementItems later
            // sorts favorites by position in that list.
            get => this.favoriteDropHandler ??= new FavoriteDropHandler(() =>
                    {
                        this.server.SetFavoriteList(this.DisplayEntitlementItems.Select(s => s.Id).ToList());
                    });
        }

        /// <summary>
        /// Setting the view source should always be done in the view / xaml, however due to a bug
        /// in XamlDesignerSerializationManager it is not possible to use a DocumentCollection type,
        /// so bind the list when the server has been opened.
        /// </summary>
        public ObservableCollection<EntitlementItem> DisplayEntitlementItems
        {
            get => this.displayEntitlementItems;
            private set => this.SetProperty(ref this.displayEntitlementItems, value);
        }

        public EntitlementItem SelectedItem
        {
            get => this.selectedItem;
            set => this.SetProperty(ref this.selectedItem, value);
        }

        public Uri ServerUri
        {
            get => this.server?.Uri;
        }

        public CertificateState ServerTrustState
        {
            get => this.server?.ServerTrustState ?? CertificateState.None;
        }

        public string SignedInUserName
        {
            get => this.server?.SignedInUserName;
        }

        public string SignedInUPN
        {
            get => this.server?.SignedInUPN;
        }

        public DelegateCommand DefaultCommand
        {
            // Launches the current selection; with nothing selected the command does nothing.
            get => this.defaultCommand ??= new DelegateCommand(() => this.SelectedItem?.LaunchCommand.Execute());
        }

        public DelegateCommand LogOffCommand
        {
            // Differs from SignOutCommand only in the flag passed to RequestDisconnect and in not
            // closing a flyout.
            get => this.logOffCommand ??= new DelegateCommand(() => this.serverService.RequestDisconnect(this.server, false));
        }

        public DelegateCommand<ModernWpf.Controls.AppBarButton> SignOutCommand
        {
            get => this.signOutCommand ??= new DelegateCommand<ModernWpf.Controls.AppBarButton>(appBarButton =>
                        {
                            // Hide the OverflowMenu
                            appBarButton?.Flyout.Hide();
                            this.serverService.RequestDisconnect(this.server, true);
                        });
        }

        public DelegateCommand<EntitlementItem> ToggleLaunchItemFavoriteCommand
        {
            get => this.toggleLaunchItemFavoriteCommand ??= new DelegateCommand<EntitlementItem>(this.ToggleLaunchItemFavorite);
        }

        /// <summary>
        /// Does not change IsFavorite itself; it only drops an item whose flag is already false,
        /// and only in favorite view, where the display list is a separate copy, so the master list
        /// is untouched. UpdateSelectedItem then moves the selection off the removed item, falling
        /// back to the first remaining one.
        /// </summary>
        public void ToggleLaunchItemFavorite(EntitlementItem item)
        {
            if (this.IsFavoriteView && item?.IsFavorite == false)
            {
                this.DisplayEntitlementItems.Remove(item);
                this.UpdateSelectedItem();
            }
        }

        public bool IsFavoriteModeDisabled
        {
            get => this.server?.IsAnonymousAuthenticated == true || this.groupPolicies.HideFavoriteInToolbar == true;
        }

        public bool IsHideServerInfo
        {
            get => this.server?.IsHideServerInfo == true;
        }

        public bool IsFavoriteView
        {
            // Both conditions must hold, so when favorites are disabled the all-items view is
            // shown even if "FavoriteView" is stored on the server.
            get => this.server?.LastUsedViewType.IsFavoriteView() == true
                    && !this.IsFavoriteModeDisabled;
            set
            {
                // The order matters: the display list is rebuilt before the selection is
                // re-resolved against it, and focus is forced last on whatever was selected.
                this.server.LastUsedViewType = value ? "FavoriteView" : "AllView";
                this.RaisePropertyChanged();
                this.UpdateDisplayEntitlementItems();
                this.UpdateSelectedItem();
                this.ForceSelectedItemGetFocus();
            }
        }

        /// <summary>
        /// This and PluginUpdateNewVersionVisible depend on AreFilesUpToDate in opposite ways, so
        /// at most one of the two is true.
        /// </summary>
        public bool PluginUpdateVisible => this.fileInstallationService.PluginsAvailable && this.fileInstallationService.AreFilesUpToDate;

        public bool PluginUpdateNewVersionVisible => !this.fileInstallationService.AreFilesUpToDate;

        public DelegateCommand RefreshEntitlementsCommand
        {
            get => this.refreshEntitlementsCommand ??= new DelegateCommand(() => this.server?.RequestRefreshLaunchItemList(false));
        }

        public DelegateCommand SettingsCommand
        {
            get => this.settingsCommand ??= new DelegateCommand(this.ShowSettings);
        }

        private void ShowSettings()
        {
            // Prefers the selection, then the first item; general user settings open only when
            // there is no item at all.
            var menuItem = this.SelectedItem ?? this.EntitlementItems?.FirstOrDefault();

            if (menuItem is not null)
            {
                menuItem.SettingsCommand.Execute();
            }
            else
            {
                this.serverSettingsViewService.NavigateToPage(this.server, SettingType.GeneralUserSettings, null);
            }
        }

        public bool IsDoNotShowPromptChecked
        {
            // Maps the check box to two of the reconnect behaviors; unchecking always writes
            // ShowPrompt, replacing whatever other value was stored. The setter raises no change
            // notification.
            get => this.preference.AppReconnectBehavior == ApplicationReconnectBehavior.DontReopen;
            set
            {
                if (value == true)
                {
                    this.preference.AppReconnectBehavior = ApplicationReconnectBehavior.DontReopen;
                }
                else
                {
                    this.preference.AppReconnectBehavior = ApplicationReconnectBehavior.ShowPrompt;
                }
            }
        }

        public bool IsShowResumptionPrompt
        {
            get => this.isShowResumptionPrompt;
            set => this.SetProperty(ref this.isShowResumptionPrompt, value);
        }

        public bool SettingVisibility
        {
            get => this.groupPolicies.HideSettingsInToolbar != true;
        }

        public DelegateCommand FileInstallationCommand
        {
            get => this.fileInstallationCommand ??= new DelegateCommand(() => this.fileInstallationService.ShowDialog());
        }

        public DelegateCommand CancelAppResumptionCommand
        {
            get => this.cancelAppResumptionCommand ??= new DelegateCommand(this.CancelAppResumption);
        }

        private void CancelAppResumption()
        {
            // The prompt is hidden before the event is published, with the current server as
            // payload; StartAppResumption follows the same order.
            this.IsShowResumptionPrompt = false;
            this.eventAggregator.GetEvent<CancelAppResumptionEvent>().Publish(this.server);
        }

        public DelegateCommand StartAppResumptionCommand
        {
            get => this.startAppResumptionCommand ??= new DelegateCommand(this.StartAppResumption);
        }

        private void StartAppResumption()
        {
            this.IsShowResumptionPrompt = false;
            this.eventAggregator.GetEvent<OpenApplicationsEvent>().Publish(this.server);
        }

        private EntitlementItem GetEntitlementByItem(string item)
        {
            return this.EntitlementItems.Where(x => x.Name.CompareNoCase(item) == 0 || x.Id.CompareNoCase(item) == 0).FirstOrDefault();
        }

        /// <summary>
        /// The existing selection is first re-resolved by Id in the display list, since rebuilt
        /// lists hold new instances; if absent, the item whose Id equals lastUsedDesktop is chosen,
        /// else the first, else null. Example: selected "A" is not a favorite, lastUsedDesktop is
        /// "B" and is one, so favorite view selects B.
        /// </summary>
        public void UpdateSelectedItem(string lastUsedDesktop = null)
        {
            if (this.SelectedItem is not null)
            {
                this.SelectedItem = this.DisplayEntitlementItems.FirstOrDefault(item => item.Id == this.selectedItem.Id);
            }

            if (this.SelectedItem is null)
            {
                this.SelectedItem = this.DisplayEntitlementItems.FirstOrDefault(item => item.Id == lastUsedDesktop)
                    ?? this.DisplayEntitlementItems.FirstOrDefault();
            }
        }

        /// <summary>
        /// Each of these three properties reads AreFilesUpToDate, so all are re-raised together.
        /// </summary>
        private void RequeryPluginUpdate()
        {
            this.RaisePropertyChanged("PluginUpdateNewVersionVisible");
            this.RaisePropertyChanged("PluginUpdateVisible");
            this.RaisePropertyChanged("IsCustomizedOverflowIcon");
        }

        private void InvalidatePluginUpdate()
        {
            // Files are refreshed before notifying so bindings read the updated state.
            this.fileInstallationService.UpdateFiles();
            this.RequeryPluginUpdate();
        }

        public EntitlementsViewModel(
            IApplicationService applicationService,
            IServerService serverService,
            IClientService clientService,
            IEventAggregator eventAggregator,
            IApplicationCommands applicationCommands,
            IPreference preference,
            IGroupPolicies groupPolicies,
            ILogger logger,
            IAutoUpdateService autoUpdateService,
            IFileInstallationService fileInstallationService,
            IStringLocalizer localizer,
            IServerSettingsViewService serverSettingsViewService)
        {
            this.applicationService = applicationService;
            this.serverService = serverService;
            this.clientService = clientService;
            this.eventAggregator = eventAggregator;
            this.preference = preference;
            this.groupPolicies = groupPolicies;
            this.logger = logger;
            this.autoUpdateService = autoUpdateService;
            this.fileInstallationService = fileInstallationService;
            this.serverSettingsViewService = serverSettingsViewService;
            this.localizer = localizer;

            this.AppCommands = applicationCommands;
            this.EntitlementItems = new ObservableCollection<EntitlementItem>();

            // Starts as the same instance as the master list, matching the all-items view.
            this.DisplayEntitlementItems = this.EntitlementItems;

            // Ignored when the main window cannot be shown. The item is looked up in the display
            // list by Id, so an entitlement not present there, such as a non-favorite in favorite
            // view, is brought forward without a selection change.
            this.eventAggregator.GetEvent<EntitlementBrowseEvent>().Subscribe(args =>
            {
                if (!applicationService.CanShowMainWindow)
                {
                    return;
                }
                applicationService.OnClientShow();

                var entitlement = args?.Server.LookupEntitlement(args.Entitlement);
                var item = this.DisplayEntitlementItems.FirstOrDefault(item => item.Id == entitlement.Id);
                if (item is not null)
                {
                    this.SelectedItem = item;
                    this.ForceSelectedItemGetFocus();
                    this.EntitlementsListView.GetAssociatedObject<System.Windows.Controls.ListView>().ScrollIntoView(this.SelectedItem);
                }

            }, ThreadOption.UIThread);

            this.eventAggregator.GetEvent<NewVersionAvailableEvent>().Subscribe(version =>
            {
                // Each of these three properties depends on NewVersion or the skipped version, so
                // update and skip events raise the same set.
                this.RaisePropertyChanged("ClientHasNewVersion");
                this.RaisePropertyChanged("AutoUpdateVisiable");
                this.RaisePropertyChanged("IsCustomizedOverflowIcon");
            }, ThreadOption.UIThread);

            this.eventAggregator.GetEvent<NewVersionSkipEvent>().Subscribe(() =>
            {
                this.RaisePropertyChanged("ClientHasNewVersion");
                this.RaisePropertyChanged("AutoUpdateVisiable");
                this.RaisePropertyChanged("IsCustomizedOverflowIcon");
            }, ThreadOption.UIThread);

            // The last argument keeps a strong reference to the handler; the other subscriptions
            // here use Prism's default weak reference, living only as long as this view model.
            this.eventAggregator.GetEvent<FileInstallInfoAllReadyEvent>().Subscribe(_ =>
            {
                this.fileInstallationService.InitFiles();
                this.RequeryPluginUpdate();
            }, ThreadOption.UIThread, true);

            this.eventAggregator.GetEvent<FileInstallAllDoneEvent>().Subscribe(_ =>
            {
                this.InvalidatePluginUpdate();
            }, ThreadOption.UIThread, true);

            this.eventAggregator.GetEvent<ServerLoggedOutEvent>().Subscribe(s =>
            {
                // Clearing the selection prevents the next OnNavigatedTo from restoring an item
                // that belonged to the logged-out session.
                this.SelectedItem = null;
            }, ThreadOption.UIThread);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            iconsReadyToken.Dispose();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Captured before the list is cleared so the selection can be restored by Id after
            // rebuilding.
            var beforeItem = this.SelectedItem;
            this.RequeryPluginUpdate();

            // Cleared even when no server is passed or the server is in Ws1 mode, which leaves the
            // list empty.
            this.EntitlementItems.Clear();

            this.server = navigationContext.Parameters.GetValue<IServer>("server");

            this.preference.Load();
            this.serverPreference = this.server?.ServerPreference;

            if (this.server is not null && !this.server.IsWs1Mode)
            {
                // Get Entitlements and build a list of viewmodels
                foreach (var entitlement in this.server.GetEntitlements())
                {
                    // Session specific app is not support. It may be launched successfully if there
                    // is proper SSO linkage which is not supported in Metro client. To open the
                    // session from the client system just doesn't make sense.
                    if (!entitlement.IsApplicationSession)
                    {
                        this.EntitlementItems.Add(new EntitlementItem(entitlement, this.server, this.serverService, this.eventAggregator, this.localizer, this.groupPolicies, this.logger, this.serverSettingsViewService));
                    }
                }

                // Raised before the display list is derived because both values depend on the
                // newly assigned server.
                this.RaisePropertyChanged(nameof(this.IsFavoriteView));
                this.RaisePropertyChanged(nameof(this.IsFavoriteModeDisabled));
                this.UpdateDisplayEntitlementItems();

                // The field is set without notification; UpdateSelectedItem immediately maps it to
                // the matching new instance and raises the change.
                this.selectedItem = beforeItem;
                this.UpdateSelectedItem(this.server.LastUsedDesktop);
                this.ForceSelectedItemGetFocus();

                // Evaluated after the list is built and the selection restored, for the server
                // just navigated to.
                this.IsShowResumptionPrompt = this.server.ShouldShowResumptionPrompt();
            }

            this.RaisePropertyChanged(nameof(this.ServerUri));
            this.RaisePropertyChanged(nameof(this.IsHideServerInfo));
            this.RaisePropertyChanged(nameof(this.ServerTrustState));
            this.RaisePropertyChanged(nameof(this.SignedInUPN));
            this.RaisePropertyChanged(nameof(this.SignedInUserName));
            this.RaisePropertyChanged(nameof(this.IsDoNotShowPromptChecked));

            this.iconsReadyToken =
                eventAggregator.GetEvent<EntitlementIconsReadyEvent>().Subscribe(s =>
                {
                    // Events for other servers are ignored; for this server every item reloads its
                    // icon.
                    if (s.Uri == this.server?.Uri)
                    {
                        foreach (var item in this.EntitlementItems)
                        {
                            item.UpdateIcon();
                        }
                    }
                }, ThreadOption.UIThread);
        }

        private void UpdateDisplayEntitlementItems()
        {
            var favoriteList = this.server?.GetFavoriteList();
            // Favorites are ordered by position in the stored list; an Id missing from it gets -1
            // and sorts first. Example: stored [C, A], favorites A, B, C gives B, C, A. Favorite
            // view always builds a new collection, so changes to it do not reach EntitlementItems.
            this.DisplayEntitlementItems = this.IsFavoriteView ?
                new ObservableCollection<EntitlementItem>(this.EntitlementItems.Where(item => item.IsFavorite).OrderBy(s => favoriteList.IndexOf(s.Id)))
                : this.EntitlementItems;
        }

        private void ForceSelectedItemGetFocus()
        {
            // Setting false before true guarantees a change notification even when the value was
            // already true, so a view trigger bound to it fires again.
            this.SelectedItemAutoFocused = false;
            this.SelectedItemAutoFocused = true;
        }
    }

    /// <summary>
    /// Keeps the library's default drop behavior, which moves the dragged items, and adds a
    /// callback afterwards.
    /// </summary>
    internal class FavoriteDropHandler : DefaultDropHandler
    {
        private Action onEndDrop;

        public FavoriteDropHandler(Action onEndDrop)
        {
            this.onEndDrop = onEndDrop;
        }

        public override void Drop(IDropInfo dropInfo)
        {
            // The callback runs after the base drop so it sees the collection in its final order.
            base.Drop(dropInfo);
            this.onEndDrop?.Invoke();
        }
    }
}
