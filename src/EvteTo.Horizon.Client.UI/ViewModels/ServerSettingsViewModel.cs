/*
 * Builds the per-server settings page, which opens either as a Prism navigation target or as a
 * dialog. Both entry points read a server, a requested SettingType and an item name, then call
 * Initialize. Initialize reloads the preferences, rebuilds SettingItems from group policies and
 * the server's entitlements, and picks SelectedItem. The server preference captured there is saved
 * on OnNavigatedFrom. DialogMode tracks whether the dialog path is active, and GoBackCommand uses
 * the journal taken in OnNavigatedTo.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.UI.ViewModels.Settings;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class ServerSettingsViewModel : BindableBase, INavigationAware, IDialogAware
    {
        private readonly IContentDialogService contentDialogService;
        private readonly IEventAggregator eventAggregator;
        private readonly IMonitorService monitorService;
        private readonly IPreference preference;
        private readonly IGroupPolicies groupPolicies;
        private readonly IStringLocalizer localizer;
        private readonly ILogger logger;
        private readonly IApplicationResources applicationResources;
        private readonly IRtavService rtavService;
        private readonly IPrinterService printerService;
        private readonly IAudioOutService audioOutService;
        private readonly IClientService clientService;

        /// <summary>
        /// Set only in OnNavigatedTo, and GoBack depends on it.
        /// </summary>
        private IRegionNavigationJournal journal;
        private IServer server;
        private ObservableCollection<object> settingItems;
        private object selectedItem;
        /// <summary>
        /// The server's own preference object, taken in Initialize, handed to several child view
        /// models, and written back in OnNavigatedFrom.
        /// </summary>
        private IServerPreference serverPreference;
        private bool dialogMode;

        public event Action<IDialogResult> RequestClose;

        public ServerSettingsViewModel(
            IPreference preference,
            IGroupPolicies groupPolicies,
            IClientService clientService,
            IContentDialogService contentDialogService,
            IStringLocalizer localizer,
            ILogger logger,
            IApplicationResources applicationResources,
            IRtavService rtavService,
            IPrinterService printerService,
            IEventAggregator eventAggregator,
            IMonitorService monitorService,
            IAudioOutService audioOutService)
        {
            this.preference = preference;
            this.groupPolicies = groupPolicies;
            this.clientService = clientService;
            this.contentDialogService = contentDialogService;
            this.localizer = localizer;
            this.logger = logger;
            this.applicationResources = applicationResources;
            this.rtavService = rtavService;
            this.printerService = printerService;
            this.eventAggregator = eventAggregator;
            this.monitorService = monitorService;
            this.audioOutService = audioOutService;
        }

        /// <summary>
        /// Created on first access and then reused; Initialize clears and refills this one
        /// instance.
        /// </summary>
        public ObservableCollection<Object> SettingItems => settingItems ?? (settingItems = new ObservableCollection<Object>());

        public Object SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }

        public DelegateCommand GoBackCommand => goBackCommand ?? (goBackCommand = new DelegateCommand(GoBack));
        private DelegateCommand goBackCommand;

        private void GoBack()
        {
            this.journal.GoBack();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Accepts every request, so Prism reuses this instance, and OnNavigatedTo
            // re-initializes it each time.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Persists the server preference that the child view models may have edited.
            preference.SaveServer(serverPreference);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            journal = navigationContext.NavigationService.Journal;

            // Notified before Initialize; on this path the flag keeps whatever value the last
            // dialog open or close left.
            RaisePropertyChanged(nameof(DialogMode));
            server = navigationContext.Parameters.GetValue<IServer>("server");
            var selectedItemType = navigationContext.Parameters.GetValue<SettingType>("selectedItemType");
            var selectedItemName = navigationContext.Parameters.GetValue<string>("selectedItemName");
            Initialize(server, selectedItemType, selectedItemName);
        }

        public string Title => Properties.Resources.ApplicationName;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            DialogMode = false;
        }

        public bool DialogMode
        {
            get => dialogMode;
            set => SetProperty(ref dialogMode, value);
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {            
            // Marks the dialog path before loading, then reads the same three parameters that the
            // navigation path reads.
            DialogMode = true;
            server = parameters.GetValue<IServer>("server");
            var selectedItemType = parameters.GetValue<SettingType>("selectedItemType");
            var selectedItemName = parameters.GetValue<string>("selectedItemName");
            Initialize(server, selectedItemType, selectedItemName);
        }

        private void Initialize(IServer server, SettingType selectedItemType, string selectedItemName)
        {
            // Reloads the preferences and resets the sharing-directories dirty flag before any
            // child view model is built from them.
            preference.Load();
            preference.IsSharingDirectoriesDirty = false;

            // Captured so that OnNavigatedFrom saves this same object.
            serverPreference = server.ServerPreference;

            SettingItems.Clear();

            StorageDriveViewModel storageDriveViewModel = null;
            StorageSharingSettingViewModel storageSharingSettingViewModel = null;
            DriveSharingSettingViewModel driveSharingSettingViewModel = null;

            // A null DisableSDR counts as enabled. With SDR enabled, DisableSharing true adds the
            // storage-drive item, and false or null adds the storage-sharing item. With SDR
            // disabled, only a non-disabled sharing policy adds the drive-sharing item. For
            // example, DisableSDR true with DisableSharing true adds no storage item.
            if (groupPolicies.DisableSDR != true)
            {
                if (groupPolicies.DisableSharing.GetValueOrDefault())
                {
                    storageDriveViewModel = new (applicationResources, groupPolicies, contentDialogService, logger, localizer, server);
                    SettingItems.Add(storageDriveViewModel);
                }
                else
                {
                    storageSharingSettingViewModel = new(preference, applicationResources, server, groupPolicies, contentDialogService, logger, localizer);
                    SettingItems.Add(storageSharingSettingViewModel);
                }
            }
            else if (!groupPolicies.DisableSharing.GetValueOrDefault())
            {
                driveSharingSettingViewModel = new(preference, applicationResources, server, localizer, logger);
                SettingItems.Add(driveSharingSettingViewModel);
            }

            SessionsViewModel sessionsViewModel = null;
            // Added only when UsbRedirInstalled is exactly true; null counts as not installed.
            if (groupPolicies.UsbRedirInstalled == true)
            {
                sessionsViewModel = new(applicationResources, groupPolicies, contentDialogService, logger, localizer, server);
                SettingItems.Add(sessionsViewModel);
            }

            // The Blast, RTAV and VIP items are added unconditionally.
            BlastSettingViewModel blastSettingViewModel = new(preference, applicationResources, groupPolicies, clientService);
            SettingItems.Add(blastSettingViewModel);

            RtavSettingViewModel rtavSettingViewModel = new(applicationResources, localizer, rtavService, audioOutService, preference, groupPolicies);
            // Uses the backing field directly; it is non-null because SettingItems.Clear() above
            // created it.
            settingItems.Add(rtavSettingViewModel);

            VIPSettingViewModel vipSettingViewModel = new(applicationResources, localizer, printerService);
            settingItems.Add(vipSettingViewModel);


            ApplicationSettingViewModel applicationSettingViewModel = null;
            // Added only when at least one entitlement is an application. GetEntitlements is
            // called again for each check here and for the loop below.
            if (server.GetEntitlements().Any(item => item.IsApplication))
            {
                applicationSettingViewModel = new(preference, groupPolicies, serverPreference, localizer, applicationResources,
                       eventAggregator, monitorService, server);
                SettingItems.Add(applicationSettingViewModel);
            }

            MultiLaunchSettingViewModel multiLaunchSettingViewModel = null;
            // Added only when some entitlement supports multi-launch.
            if (server.GetEntitlements().Any(e => e.CanMultiLaunch))
            {
                multiLaunchSettingViewModel = new(applicationResources, localizer, server, preference, serverPreference);
                SettingItems.Add(multiLaunchSettingViewModel);
            }

            // The shortcuts, geolocation and calls items are also added unconditionally, so the
            // list is never empty.
            ShortcutsSettingViewModel shortcutSettingViewModel = new(applicationResources, groupPolicies, server, serverPreference);
            SettingItems.Add(shortcutSettingViewModel);

            GeolocationSharingSettingViewModel geolocationSharingSettingViewModel = new(preference, applicationResources, server);
            SettingItems.Add(geolocationSharingSettingViewModel);

            CallsSharingViewModel callsSharingViewModel = new(preference, applicationResources, server);
            SettingItems.Add(callsSharingViewModel);

            DesktopSettingViewModel selectedDesktopViewModel = null;
            foreach (var entitlement in server.GetEntitlements())
            {
                // Only plain desktop entitlements get an item.
                if (entitlement.IsApplication || entitlement.IsApplicationSession || entitlement.IsCollaboration)
                {
                    continue;
                }

                // In Ws1 mode, a desktop is listed only when LookupSession finds a session for it.
                if (server.IsWs1Mode && server.LookupSession(entitlement.Id) == null)
                {
                    continue;
                }

                var desktopSettingViewModel = new DesktopSettingViewModel (entitlement, applicationResources, serverPreference.GetDesktop(entitlement.Id),
                                                                         server.ParametricPreference, localizer, eventAggregator, monitorService, groupPolicies, server);
                settingItems.Add(desktopSettingViewModel);
                // The match is by Name, so if several desktops share a name, the last one wins.
                // IsCollaboration is already false here because of the skip above.
                if ((selectedItemType == SettingType.Desktop) && (entitlement.Name == selectedItemName) && !entitlement.IsCollaboration)
                {
                    selectedDesktopViewModel = desktopSettingViewModel;
                }
            }

            // Maps the requested type to the view model built above. A type whose item was not
            // added gives null; for example, Application on a server with no application
            // entitlements.
            switch (selectedItemType)
            {
                case SettingType.Application:
                    SelectedItem = applicationSettingViewModel;
                    break;
                case SettingType.Desktop:
                    SelectedItem = selectedDesktopViewModel;
                    break;
                case SettingType.Sessions:
                    SelectedItem = sessionsViewModel;
                    break;
                case SettingType.Blast:
                    SelectedItem = blastSettingViewModel;
                    break;
                case SettingType.OnScreenKeyboard:
                    SelectedItem = shortcutSettingViewModel;
                    break;
                case SettingType.Sharing:
                    // Repeats the storage branching above so the selection is the item that was
                    // actually added. With SDR and sharing both disabled, this gives null.
                    if (groupPolicies.DisableSDR != true)
                    {
                        if (!groupPolicies.DisableSharing.GetValueOrDefault())
                        {
                            SelectedItem = storageSharingSettingViewModel;
                        }
                        else
                        {
                            SelectedItem = storageDriveViewModel;
                        }
                    }
                    else
                    {
                        SelectedItem = driveSharingSettingViewModel;
                    }
                    break;
                case SettingType.GeolocationSharing:
                    SelectedItem = geolocationSharingSettingViewModel;
                    break;
                case SettingType.RtavMediaOptimization:
                    SelectedItem = rtavSettingViewModel;
                    break;
                case SettingType.EvtetoIntegratedPrinting:
                    SelectedItem = vipSettingViewModel;
                    break;
                case SettingType.CallsSharing:
                    SelectedItem = callsSharingViewModel;
                    break;
                case SettingType.MultiLaunch:
                    SelectedItem = multiLaunchSettingViewModel;
                    break;
                default:
                    // Any other type selects the first item, which always exists here.
                    SelectedItem = SettingItems.FirstOrDefault();
                    break;
            }

            // A null choice from the switch falls back to the first item.
            SelectedItem ??= SelectedItem = SettingItems.FirstOrDefault();
        }
    }
}
