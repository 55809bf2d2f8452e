/*
 * Wraps one entitlement, a desktop or an application from a server, as a bindable item that backs
 * launch and context-menu actions. Launch, shortcut and favorite actions call the server or
 * entitlement directly. Logoff, reset and restart only publish request events through the event
 * aggregator for other handlers to act on. Menu visibility combines group-policy hide flags with
 * what the entitlement supports. For desktops, protocol and layout choices come from the server's
 * per-desktop session preference. The constructor builds a DesktopLayouts helper only for
 * desktops, so members that use it or the preference assume a desktop.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.ViewModels.Settings;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class EntitlementItem : BindableBase
    {
        private readonly IServer server;
        private readonly IServerService serverService;
        private readonly IEventAggregator eventAggregator;
        private readonly IServerSettingsViewService serverSettingsViewService;
        private IEntitlement entitlement;
        private DesktopLayouts desktopLayouts;
        private ILogger logger;
        private DelegateCommand<DesktopLayoutViewModel> setCustomDesktopLayoutCommand;
        private DelegateCommand<object> setDesktopLayoutCommand;
        private DelegateCommand settingsCommand;
        private IStringLocalizer localizer;

        private IGroupPolicies groupPolicies;

        /// <summary>
        /// This is looked up from the server preference by entitlement id on every access. For
        /// applications it is null, so members that dereference it are only meaningful for
        /// desktops.
        /// </summary>
        private ISessionPreference desktopPreference => entitlement.IsApplication ? null : server.ServerPreference.GetDesktop(entitlement?.Id);

        private RemoteProtocolViewModel blastProtocolViewModel;
        private RemoteProtocolViewModel pcoipProtocolViewModel;
        private RemoteProtocolViewModel rdpProtocolViewModel;
        private DelegateCommand launchCommand;
        private DelegateCommand logoffCommand;
        private DelegateCommand resetCommand;
        private DelegateCommand restartCommand;
        private DelegateCommand<object> setProtocolCommand;
        private string appPreferredIcon;
        private DelegateCommand createShortcutCommand;
        private DelegateCommand addToStartMenuCommand;

        public DelegateCommand LaunchCommand => launchCommand ?? (launchCommand = new DelegateCommand(LaunchProtocolSession));

        private void LaunchProtocolSession()
        {
            // If a session for this desktop already exists, the user is switched to it and no
            // second launch is requested. Applications always get a new launch request.
            if (!entitlement.IsApplication)
            {
                var session = server.LookupSession(entitlement.Id);
                if (session != null)
                {
                    session.SwitchTo();
                    return;
                }
            }
            // The order is fixed: the service is told about the launch, then the launch request
            // goes to the server, and then EntitlementRequestEvent is published with the server.
            serverService.EntitlementLaunching(server, entitlement);
            server.RequestEntitlementAction(new EntitlementLaunchRequest(serverService) { Entitlement = entitlement.Id });
            eventAggregator.GetEvent<EntitlementRequestEvent>().Publish(server);
        }

        public DelegateCommand LogoffCommand => logoffCommand ?? (logoffCommand = new DelegateCommand(Logoff));
        public DelegateCommand SettingsCommand => settingsCommand ?? (settingsCommand = new DelegateCommand(ShowSettings));

        private void ShowSettings()
        {
            // The settings page is chosen by entitlement kind and identified by the raw Name.
            serverSettingsViewService.NavigateToPage(server, IsApplication ? SettingType.APP : SettingType.DESKTOP, Name);
        }


        private void Logoff()
        {
            // This does not log off by itself. It only publishes the entitlement id and server for
            // a subscriber to handle.
            eventAggregator.GetEvent<LogoffDesktopRequestEvent>().Publish(new LogoffDesktopRequestEventArgs
            {
                EntitlementId = entitlement.Id,
                Server = server
            });
        }

        public DelegateCommand ResetCommand => resetCommand ?? (resetCommand = new DelegateCommand(Reset));

        private void Reset()
        {
            eventAggregator.GetEvent<ResetDesktopRequestEvent>().Publish(new ResetDesktopRequestEventArgs
            {
                EntitlementId = entitlement.Id,
                Server = server
            });
        }
        public DelegateCommand RestartCommand => restartCommand ?? (restartCommand = new DelegateCommand(Restart));

        private void Restart()
        {
            eventAggregator.GetEvent<RestartDesktopRequestEvent>().Publish(new RestartDesktopRequestEventArgs
            {
                EntitlementId = entitlement.Id,
                Server = server
            });
        }  // end of Restart

        public bool IsDesktop => entitlement?.IsDesktop ?? false;
        public bool IsCollaboration => entitlement?.IsCollaboration ?? false;
        public bool IsApplication => entitlement?.IsApplication ?? false;

        public DelegateCommand<object> SetProtocolCommand => setProtocolCommand ?? (setProtocolCommand = new DelegateCommand<object>(SetProtocol));

        /// <summary>
        /// Save the protocol preference.
        /// </summary>
        private void SetProtocol(object e)
        {
            if (entitlement == null)
            {
                return;
            }
            // The command parameter is cast to RemoteProtocol, so a parameter of any other type
            // throws. The choice is written into the desktop's session preference.
            desktopPreference.Protocol = (RemoteProtocol)e;
        }

        public string Name => entitlement?.Name;

        /// <summary>
        /// Line-breaking characters are replaced only in this display text. Name stays raw for
        /// settings lookup and ToString.
        /// </summary>
        public string DisplayName => entitlement?.Name?.ReplaceLineBreakingChars();

        public string Id => entitlement?.Id;

        public string Image
        {
            get
            {
                // The first match wins: the application's preferred icon file if it exists on
                // disk, otherwise the generic application asset, then the Windows 365,
                // collaboration and plain desktop assets. The icon path is recomputed on every
                // read, which is why UpdateIcon only needs to raise Image.
                if (entitlement?.IsApplication == true)
                {
                    appPreferredIcon = entitlement.GetAppPreferredIcon();

                    if (File.Exists(appPreferredIcon))
                    {
                        return appPreferredIcon;
                    }

                    return "/Assets/application.png";
                }

                if (entitlement?.Source == EntitlementSource.WINDOWS_365)
                {
                    return "/Assets/windows365.png";
                }

                if (IsCollaboration)
                {
                    return "/Assets/collab_desktop.png";
                }

                return "/Assets/desktop.png";
            }
        }

        public RemoteProtocolViewModel ProtocolBlast => blastProtocolViewModel;

        public RemoteProtocolViewModel ProtocolPCoIP => pcoipProtocolViewModel;

        public RemoteProtocolViewModel ProtocolRDP => rdpProtocolViewModel;

        public bool BlastVisibility => entitlement.SupportedProtocols.Contains(RemoteProtocol.BLAST);
        public bool PcoipVisibility => entitlement.SupportedProtocols.Contains(RemoteProtocol.PCOIP);
        public bool RDPVisibility => entitlement.SupportedProtocols.Contains(RemoteProtocol.RDP);



        public bool CanLogoffVisibility => !IsApplication;
        /// <summary>
        /// A policy flag of null or false keeps the item, and it also needs the entitlement to
        /// allow reset.
        /// </summary>
        public bool CanResetVisibility => groupPolicies.HideResetDesktopInDesktopContextMenu != true && (entitlement?.CanReset ?? false);
        public bool CanRestartVisibility => groupPolicies.HideRestartDesktopInDesktopContextMenu != true && (entitlement?.CanRestart ?? false);
        /// <summary>
        /// This and the next two properties pick the application or the desktop policy flag by
        /// entitlement kind. A null flag counts as not hidden.
        /// </summary>
        public bool SettingVisibility => !(entitlement.IsApplication ? groupPolicies.HideSettingsInAppContextMenu == true : groupPolicies.HideSettingsInDesktopContextMenu == true);
        public bool CreateShortcutToDesktopVisibility => !(entitlement.IsApplication ? groupPolicies.HideCreateShortcutToDesktopInAppContextMenu == true : groupPolicies.HideCreateShortcutToDesktopInDesktopContextMenu == true);
        public bool AddToStartMenuVisibility => !(entitlement.IsApplication ? groupPolicies.HideAddToStartMenuInAppContextMenu == true : groupPolicies.HideAddToStartMenuInDesktopContextMenu == true);
        public bool DisplayVisibility => groupPolicies.HideDisplayInDesktopContextMenu != true;

        /// <summary>
        /// The separator is shown when at least one of the two shortcut items below it is visible.
        /// </summary>
        public bool SeparatorBeforeCreateShortcutVisibility => CreateShortcutToDesktopVisibility || AddToStartMenuVisibility;

        public bool DesktopProtocolSelectable => entitlement.SupportedProtocols.Count > 1;
        /// <summary>
        /// With exactly one supported protocol, that protocol is used whatever the preference says.
        /// Otherwise the stored preference, or DefaultProtocol when there is none, is returned only
        /// if it is supported; if it is not, FirstOrDefault yields the enum's default value.
        /// Example: supported {BLAST, PCOIP}, no preference, default PCOIP gives PCOIP.
        /// </summary>
        public RemoteProtocol Protocol => entitlement.SupportedProtocols.Count == 1
                                          ? entitlement.SupportedProtocols.ElementAt(0)
                                          : entitlement.SupportedProtocols.FirstOrDefault(p => p == (desktopPreference.Protocol ?? entitlement.DefaultProtocol));

        /// <summary>
        /// The three radio check states are derived from Protocol, so they follow the stored
        /// preference rather than the constructor's default flags.
        /// </summary>
        public bool IsBlastChecked => Protocol == RemoteProtocol.BLAST;
        public bool IsPCoIPChecked => Protocol == RemoteProtocol.PCOIP;
        public bool IsRDPChecked => Protocol == RemoteProtocol.RDP;

        public DelegateCommand CreateShortcutCommand => createShortcutCommand ?? (createShortcutCommand = new DelegateCommand(() => entitlement.CreateDesktopShortcut()));
        public DelegateCommand AddToStartMenuCommand => addToStartMenuCommand ?? (addToStartMenuCommand = new DelegateCommand(() => entitlement.CreateStartMenuShortcut()));

        public EntitlementItem(IEntitlement launchItem, IServer server, IServerService serverService, IEventAggregator eventAggregator, IStringLocalizer localizer, IGroupPolicies groupPolicies, ILogger logger, IServerSettingsViewService serverSettingsViewService)
        {
            entitlement = launchItem;
            this.server = server;
            this.serverService = serverService;
            this.eventAggregator = eventAggregator;
            this.groupPolicies = groupPolicies;
            this.logger = logger;
            this.localizer = localizer;
            this.serverSettingsViewService = serverSettingsViewService;

            // Each protocol view model is marked from the entitlement's DefaultProtocol, not from
            // the stored preference.
            blastProtocolViewModel = new RemoteProtocolViewModel(RemoteProtocol.BLAST, entitlement.DefaultProtocol == RemoteProtocol.BLAST, localizer);
            pcoipProtocolViewModel = new RemoteProtocolViewModel(RemoteProtocol.PCOIP, RemoteProtocol.PCOIP == entitlement.DefaultProtocol, localizer);
            rdpProtocolViewModel = new RemoteProtocolViewModel(RemoteProtocol.RDP, RemoteProtocol.RDP == entitlement.DefaultProtocol, localizer);

            // Only desktops get a DesktopLayouts helper. CustomDesktopLayouts,
            // CustomDesktopLayoutHeader and both layout setters dereference it.
            if (!IsApplication)
            {
                desktopLayouts = new DesktopLayouts(localizer, eventAggregator, launchItem, groupPolicies, desktopPreference);
            }
        }

        public bool IsWindowCustomChecked => !IsApplication && desktopPreference.DesktopLayout == DesktopLayout.Custom;

        public bool IsFavorite
        {
            get => entitlement?.IsFavorite ?? false;
            set
            {
                // The value is written through to the entitlement, and the change is raised here
                // because the getter reads the entitlement.
                entitlement.IsFavorite = value;
                RaisePropertyChanged(nameof(IsFavorite));
            }
        }

        public bool IsFavoriteEnabled => entitlement.IsApplication ? groupPolicies.HideMarkAsFavoriteInAppContextMenu != true : groupPolicies.HideMarkAsFavoriteInDesktopContextMenu != true;

        public List<DesktopLayoutViewModel> CustomDesktopLayouts => desktopLayouts.CustomDesktopLayouts;

        public string CustomDesktopLayoutHeader
        {
            get 
            {
                // The header stays empty unless the preferred layout is Custom. In that case the
                // text comes from that layout view model's ToString.
                if (desktopLayouts.PreferredDesktopLayoutViewModel.DesktoLayout != DesktopLayout.Custom)
                {
                    return "";
                }
                return desktopLayouts.PreferredDesktopLayoutViewModel.ToString();
            }
        }

        public DelegateCommand<DesktopLayoutViewModel> SetCustomDesktopLayoutCommand => setCustomDesktopLayoutCommand ?? (setCustomDesktopLayoutCommand = new DelegateCommand<DesktopLayoutViewModel>(SetCustomDesktopLayout));
        private void SetCustomDesktopLayout(object d)
        {
            // The parameter is cast with as, so any object that is not a DesktopLayoutViewModel
            // sets the preferred layout to null. The selected layout, the custom check and the
            // header all depend on it, so all three are raised.
            desktopLayouts.PreferredDesktopLayoutViewModel = d as DesktopLayoutViewModel;
            RaisePropertyChanged(nameof(SelectedDesktopLayout));
            RaisePropertyChanged(nameof(IsWindowCustomChecked));
            RaisePropertyChanged(nameof(CustomDesktopLayoutHeader));
        }

        public void UpdateIcon()
        {
            if (IsApplication)
            {
                RaisePropertyChanged("Image");
            }
        }

        /// <summary>
        /// The command parameter is cast to DesktopLayout and goes through the
        /// SelectedDesktopLayout setter.
        /// </summary>
        public DelegateCommand<object> SetDesktopLayoutCommand => setDesktopLayoutCommand ?? (setDesktopLayoutCommand = new DelegateCommand<object>(layout => SelectedDesktopLayout = (DesktopLayout)layout));

        public DesktopLayout? SelectedDesktopLayout
        {
            get
            {
                // The stored preference is the starting value, and a group-policy layout overrides
                // it when one is set. Example: preference Window, no policy, collaboration
                // entitlement gives FullScreenMultiMonitors.
                DesktopLayout? layout = desktopPreference.DesktopLayout;

                if (groupPolicies.DesktopLayout != null)
                {
                    layout = groupPolicies.DesktopLayout;
                    logger.LogDebug($"Set to use desktop layout {groupPolicies.DesktopLayout} from group policy.");
                }

                // Collaboration launch item supports fullscreen only.
                if (IsCollaboration && layout == DesktopLayout.Window)
                {
                    return DesktopLayout.FullScreenMultiMonitors;
                }

                return layout;
            }
            set
            {
                // A null value is ignored. Otherwise the matching entry from FullDesktopLayouts
                // becomes the preferred layout, and Find gives null when no entry matches.
                if (value != null)
                {
                    desktopLayouts.PreferredDesktopLayoutViewModel = desktopLayouts.FullDesktopLayouts.Find(d => d.DesktoLayout == value.Value);
                    RaisePropertyChanged(nameof(SelectedDesktopLayout));
                    RaisePropertyChanged(nameof(IsWindowCustomChecked));
                }
            }
        }

        /// <summary>
        /// The user can pick a layout only when group policy does not force one, which matches the
        /// override in the getter.
        /// </summary>
        public bool DesktopLayoutEnabled => groupPolicies.DesktopLayout == null;

        /// <summary>
        /// Returns the raw entitlement name, which is null when there is no entitlement.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
