/*
 * View model for one desktop's settings page, covering protocol, layout, resolution, DPI scaling,
 * monitor selection and input options. Each value comes from group policies, the stored session
 * preference, the entitlement or the live session that the server finds for the entitlement id. A
 * policy value takes precedence over the others and, for several options, locks the control.
 * Otherwise setters write the preference and, for input options, push the change straight into a
 * running session. Resolution and scaling changes also publish aggregator events, and are copied
 * onto the entitlement when resolution/DPI sync is allowed. Monitor selection is revalidated on
 * each collection change, and its error message gates the apply command.
 */
using Microsoft.Extensions.Localization;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using Prism.Commands;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class DesktopSettingViewModel : BindableBase
    {
        private readonly IMonitorService monitorService;
        private readonly IGroupPolicies groupPolicies;
        private readonly IApplicationResources applicationResources;
        private readonly IStringLocalizer localizer;
        private readonly IEventAggregator eventAggregator;
        private readonly IServer server;
        private readonly IEntitlement entitlement;
        private readonly ISessionPreference desktopPreference;
        private ResolutionViewModel resolution;
        private DpiScalingViewModel scaling;
        private List<ResolutionViewModel> resolutions;
        private List<DpiScalingViewModel> scalings;
        /// <summary>
        /// Holds the layout list and the preferred layout, and performs ApplyDisplaySetting; it is
        /// built in the constructor from the same preference and policies.
        /// </summary>
        private readonly DesktopLayouts desktopLayouts;
        /// <summary>
        /// Built lazily from the saved monitor indexes; set back to null by ResetSelectedScreens so
        /// that the next read rebuilds it.
        /// </summary>
        private ObservableCollection<IMonitor> selectedScreens;
        private DelegateCommand applyDisplaySettingCommand;
        private string monitorSelectionErrorMessage;
        private RemoteProtocolViewModel selectedProtocol;
        private AttachableBehavior<DependencyObject> attachedView;

        /// <summary>
        /// Created once on first access. The view attaches it so that DisplayChanged is subscribed
        /// only while the view is attached; detaching removes the handler, so the monitor service
        /// no longer holds or calls this instance.
        /// </summary>
        public IAttachableBehavior AttachedView =>
            attachedView ?? (attachedView = new AttachableBehavior<DependencyObject>
            {
                AttachAction = d =>
                {
                    monitorService.DisplayChanged += OnSystemDisplaySettingsChanged;
                },
                DetachAction = d =>
                {
                    monitorService.DisplayChanged -= OnSystemDisplaySettingsChanged;
                }
            });

        /// <summary>
        /// The protocol picker is offered only when the entitlement lists at least two protocols.
        /// </summary>
        public bool ProtocolSelectable => SupportedProtocols.Count > 1;

        public RemoteProtocolViewModel SelectedProtocol
        {
            get => selectedProtocol;
            // Besides storing the choice, this writes the protocol to the preference and re-raises
            // every visibility property that tests for RDP, because those are computed getters
            // with no notification of their own.
            set
            {
                SetProperty(ref selectedProtocol, value);
                desktopPreference.Protocol = value.Protocol;
                //dependent properties
                RaisePropertyChanged(nameof(IsCustomRemoteSettingsVisible));
                RaisePropertyChanged(nameof(IsCustomizeRemoteResolutionComboboxVisible));
                RaisePropertyChanged(nameof(IsAllowDisplayScalingVisiable));
                RaisePropertyChanged(nameof(IsSyncToggleKeyVisible));
                RaisePropertyChanged(nameof(IsLocalIMEVisible));
                RaisePropertyChanged(nameof(IsEnableRelativeMouseVisible));
                RaisePropertyChanged(nameof(SyncToggleKeysWarningVisible));
                RaisePropertyChanged(nameof(IsSelectiveMonitorVisible));
            }
        }

        public IList<RemoteProtocolViewModel> SupportedProtocols { get; }

        public List<DesktopLayoutViewModel> DesktopLayouts => desktopLayouts.FullDesktopLayouts;

        /// <summary>
        /// The value lives in desktopLayouts rather than in a field here, so the getter always
        /// reflects its preferred layout; the four properties raised below read this value.
        /// </summary>
        public DesktopLayoutViewModel SelectedDesktopLayout
        {
            get => desktopLayouts.PreferredDesktopLayoutViewModel;
            set
            {
                desktopLayouts.PreferredDesktopLayoutViewModel = value;
                RaisePropertyChanged(nameof(IsCustomRemoteSettingsVisible));
                RaisePropertyChanged(nameof(IsSelectiveMonitorVisible));
                RaisePropertyChanged(nameof(IsCustomizeRemoteResolutionComboboxVisible));
                RaisePropertyChanged(nameof(IsAllowDisplayScalingVisiable));
            }
        }

        /// <summary>
        /// The layout can be edited only when the policy does not fix a layout.
        /// </summary>
        public bool DesktopLayoutEnabled => !groupPolicies.DesktopLayout.HasValue;

        /// <summary>
        /// Hidden for the first entry of FullDesktopLayouts and for RDP; both conditions must fail
        /// for the custom controls to appear.
        /// </summary>
        public bool IsCustomRemoteSettingsVisible =>
            SelectedDesktopLayout != desktopLayouts.FullDesktopLayouts.First() && SelectedProtocol.Protocol != RemoteProtocol.RDP;

        /// <summary>
        /// Compares the stored preference layout by enum order, so FullScreen and anything ordered
        /// before it qualify; a single monitor always hides monitor selection.
        /// </summary>
        public bool IsSelectiveMonitorVisible =>
            SelectedProtocol.Protocol != RemoteProtocol.RDP && desktopPreference.DesktopLayout <= DesktopLayout.FullScreen &&
            monitorService.AllMonitors.Length > 1;

        public string MonitorSelectionErrorMessage
        {
            get => monitorSelectionErrorMessage;
            // Changing the message re-evaluates ApplyDisplaySettingCommand, whose CanExecute
            // requires this to be null or empty.
            private set
            {
                SetProperty(ref monitorSelectionErrorMessage, value);
                ApplyDisplaySettingCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Built once; the 0×0 entry comes first and is the fallback whenever a stored size matches
        /// no entry.
        /// </summary>
        public List<ResolutionViewModel> Resolutions =>
            resolutions ?? (resolutions = new List<ResolutionViewModel>
            {
                new ResolutionViewModel(0, 0, localizer),
                new ResolutionViewModel(640, 480, localizer),
                new ResolutionViewModel(800, 600, localizer),
                new ResolutionViewModel(1024, 768, localizer),
                new ResolutionViewModel(1280, 720, localizer),
                new ResolutionViewModel(1280, 800, localizer),
                new ResolutionViewModel(1280, 1024, localizer),
                new ResolutionViewModel(1600, 900, localizer),
                new ResolutionViewModel(1600, 1200, localizer),
                new ResolutionViewModel(1920, 1080, localizer),
                new ResolutionViewModel(1920, 1200, localizer),
                new ResolutionViewModel(2048, 1536, localizer),
                new ResolutionViewModel(2560, 1080, localizer),
                new ResolutionViewModel(2560, 1440, localizer),
                new ResolutionViewModel(3840, 2160, localizer),
                new ResolutionViewModel(7680, 4320, localizer)
            });

        public ResolutionViewModel Resolution
        {
            get => resolution;
            // A null value stores 0×0. With sync allowed the size is also written to the
            // entitlement, and the event always carries the entitlement with the final width and
            // height; the scaling-visibility property is raised because it depends on
            // Resolution.Width.
            set
            {
                SetProperty(ref resolution, value);
                int width = resolution?.Width ?? 0;
                int height = resolution?.Height ?? 0;
                desktopPreference.ResolutionWidth = width;
                desktopPreference.ResolutionHeight = height;
                if (groupPolicies.AllowResolutionDpiSync == true)
                {
                    entitlement.PreferredRemoteResolution = new DesktopSize(width, height);
                }

                eventAggregator.GetEvent<RemoteResolutionChangedEvent>().Publish(
                    new RemoteResolutionChangedEventArgs
                    {
                        Entitlement = entitlement,
                        Width = width,
                        Height = height
                    });
                RaisePropertyChanged(nameof(IsAllowDisplayScalingVisiable));
            }
        }

        public bool IsCustomizeRemoteResolutionComboboxVisible =>
            IsCustomRemoteSettingsVisible && !groupPolicies.LockedScreenSize.HasValue;

        /// <summary>
        /// Percent values; 0 comes first and is the fallback when no stored DPI matches. Each is
        /// converted to DPI as percent × 96 / 100.
        /// </summary>
        public List<DpiScalingViewModel> Scalings =>
            scalings ?? (scalings = new List<DpiScalingViewModel>
            {
                new DpiScalingViewModel(0, localizer),
                new DpiScalingViewModel(100, localizer),
                new DpiScalingViewModel(125, localizer),
                new DpiScalingViewModel(150, localizer),
                new DpiScalingViewModel(175, localizer),
                new DpiScalingViewModel(200, localizer),
                new DpiScalingViewModel(250, localizer),
                new DpiScalingViewModel(300, localizer),
                new DpiScalingViewModel(350, localizer),
                new DpiScalingViewModel(400, localizer),
                new DpiScalingViewModel(450, localizer),
                new DpiScalingViewModel(500, localizer)
            });

        public DpiScalingViewModel Scaling
        {
            get => scaling;
            // Example: 125 gives 125 × 96 / 100 = 120 DPI, 150 gives 144, and null or 0 gives 0.
            // The DPI is stored and published before the field changes, so handlers of the event
            // still see the old Scaling on this view model.
            set
            {
                int dpi = (value?.Scaling ?? 0) * 96 / 100;
                desktopPreference.RemoteSystemDPI = dpi;
                if (groupPolicies.AllowResolutionDpiSync == true)
                {
                    entitlement.PreferredRemoteSystemDPI = dpi;
                }

                eventAggregator.GetEvent<RemoteDpiScalingChangedEvent>().Publish(
                    new RemoteDpiScalingChangedEventArgs
                    {
                        Entitlement = entitlement,
                        DPI = dpi
                    });
                SetProperty(ref scaling, value);
            }
        }

        public bool AutoConectToThisDesktop
        {
            get => entitlement.IsAutoConnect;
            set => entitlement.IsAutoConnect = value;
        }

        /// <summary>
        /// Auto-connect is locked whenever server.IsWs1Mode is set.
        /// </summary>
        public bool IsAutoConectToThisDesktopEnabled => !server.IsWs1Mode;
        public bool AllowDisplayScaling
        {
            // A policy value wins; otherwise the stored preference is shown.
            get => groupPolicies.AllowDisplayScaling ?? desktopPreference.AllowDisplayScaling;
            set
            {
                // The comparison is against the stored preference, not the getter, so with a
                // policy in force a write still reaches the preference and the running session.
                if (desktopPreference.AllowDisplayScaling != value)
                {
                    desktopPreference.AllowDisplayScaling = value;
                    //apply the display scale to current session
                    ISession currentSession = server?.LookupSession(entitlement.Id);
                    if (currentSession != null)
                    {
                        currentSession.AllowDisplayScaling = value;
                    }
                }
            }
        }

        public bool LocalIMEEnabled
        {
            get => desktopPreference.IsLocalIMEEnabled;
            // Writes only when the value differs from the stored one; a running session for this
            // entitlement gets the new state at once, and no session means the change is stored
            // only.
            set
            {
                if (value != desktopPreference.IsLocalIMEEnabled)
                {
                    // Save LocalIME setting to user preferences DB
                    desktopPreference.IsLocalIMEEnabled = value;

                    // Update LocalIME setting of current entitlement session
                    ISession currentSession = server?.LookupSession(entitlement.Id);
                    if (currentSession != null)
                    {
                        currentSession.SetLocalIMEEnable(value);
                    }
                }
            }
        }
        
        public bool IsLocalIMEVisible => SelectedProtocol.Protocol != RemoteProtocol.RDP;

        public bool IsAllowDisplayScalingEnabled => !groupPolicies.AllowDisplayScaling.HasValue;

        /// <summary>
        /// Shown for non-RDP protocols when the layout is FullScreen or the resolution is the 0×0
        /// entry.
        /// </summary>
        public bool IsAllowDisplayScalingVisiable =>
            SelectedProtocol.Protocol != RemoteProtocol.RDP && (SelectedDesktopLayout.DesktoLayout == DesktopLayout.FullScreen ||
             Resolution.Width == 0);  // use applicaiton setting
        
        public bool AutoSyncToggleKeys
        {
            // Without a policy this reads true only when the stored mode equals NumLock, CapsLock
            // and ScrollLock combined; a mode holding only NumLock reads false.
            get => groupPolicies.AutoSyncToggleKeys ?? desktopPreference.AutoSyncToggleKeysMode == (int)(ToggleKey.NumLock | ToggleKey.CapsLock | ToggleKey.ScrollLock);
            set
            {
                // Ignored while a policy fixes the value. Otherwise it stores either all three
                // keys or None, forwards the mode to a running session, then re-raises the warning
                // because it depends on this value.
                if (IsAutoSyncToggleKeysEnabled)
                {
                    var mode = value ? ToggleKey.NumLock | ToggleKey.CapsLock | ToggleKey.ScrollLock : ToggleKey.None;
                    desktopPreference.AutoSyncToggleKeysMode = (int)mode;
                    //apply the toggle keys sync mode to current session
                    ISession currentSession = server?.LookupSession(entitlement.Id);
                    if (currentSession != null)
                    {
                        currentSession.SetAutoSyncToggleKeysMode(mode);
                    }

                    RaisePropertyChanged(nameof(AutoSyncToggleKeys));
                    RaisePropertyChanged(nameof(SyncToggleKeysWarningVisible));
                }
            }
        }

        public bool SyncToggleKeysWarningVisible
        {
            // The warning shows only for a non-RDP protocol with sync on and a running session
            // that reports it cannot sync toggle keys; with no session it stays hidden.
            get
            {
                if (SelectedProtocol.Protocol == RemoteProtocol.RDP)
                {
                    return false;
                }
                else if (AutoSyncToggleKeys)
                {
                    ISession currentSession = server?.LookupSession(entitlement.Id);
                    return currentSession is { IsSyncToggleKeysSupported: false };
                }

                return false;
            }
        }

        public bool IsSyncToggleKeyVisible => SelectedProtocol.Protocol != RemoteProtocol.RDP;

        public bool IsAutoSyncToggleKeysEnabled => !groupPolicies.AutoSyncToggleKeys.HasValue;

        public bool IsEnableRelativeMouseVisible
        {
            // Requires a running session that supports relative mouse, so the option disappears
            // when no session is open.
            get
            {
                if (SelectedProtocol.Protocol == RemoteProtocol.RDP)
                {
                    return false;
                }

                var currentSession = server?.LookupSession(entitlement.Id);
                return (currentSession != null) && currentSession.IsRelativeMouseSupported;
            }
        }

        public bool RelativeMouseEnabled
        {
            // A policy value wins; otherwise the state is read from the running session, and false
            // is shown when none exists.
            get
            {
                if (groupPolicies.EnableRelativeMouse.HasValue)
                {
                    return groupPolicies.EnableRelativeMouse.Value;
                }
                ISession currentSession = server?.LookupSession(entitlement.Id);
                return currentSession != null && currentSession.RelativeMouseEnabled;
            }
            // The value is applied to the running session only and is not written to the
            // preference. Raising the property makes the UI re-read the session, so with no
            // session the toggle falls back to false.
            set
            {
                if (!IsEnableRelativeMouseLocked)
                {
                    ISession currentSession = server?.LookupSession(entitlement.Id);
                    if (currentSession != null)
                    {
                        currentSession.RelativeMouseEnabled = value;
                    }

                    RaisePropertyChanged(nameof(RelativeMouseEnabled));
                }
            }
        }

        public bool IsEnableRelativeMouseLocked => groupPolicies.EnableRelativeMouse.HasValue;

        public Geometry Image => applicationResources.Lookup<Geometry>("DesktopIcon/2px");

        public string Title => entitlement.Name;

        public IList<IMonitor> Screens
        {
            // Reading the monitor list discards the current selection, so the next SelectedScreens
            // read rebuilds it against the current monitors.
            get
            {
                ResetSelectedScreens();
                return monitorService.AllMonitors;
            }
        }

        public ObservableCollection<IMonitor> SelectedScreens
        {
            get
            {
                // Saved indexes are resolved through monitorService.At, and indexes that yield
                // null are dropped. The handler is attached only after filling, so loading the
                // saved selection does not run validation or write the preference back.
                if (this.selectedScreens == null)
                {
                    this.selectedScreens = new ObservableCollection<IMonitor>();
                    foreach (var monitor in desktopPreference.SelectedMonitors
                            .OrEmpty()
                            .Select(index => new { index, monitor = monitorService.At(index) })
                            .Select(a => a.monitor))
                    {
                        if (monitor != null)
                        {
                            this.selectedScreens.Add(monitor);
                        }
                    }
                    this.selectedScreens.CollectionChanged += OnSelectedScreenChanged;
                }
                return this.selectedScreens;
            }
            // The old collection is detached and cleared before the swap so that its handler
            // cannot fire; the new collection, if any, gets the handler.
            set
            {
                ResetSelectedScreens();
                SetProperty(ref selectedScreens, value);
                if (this.selectedScreens != null)
                {
                    this.selectedScreens.CollectionChanged += OnSelectedScreenChanged;
                }
            }
        }

        /// <summary>
        /// Created once; it runs desktopLayouts.ApplyDisplaySetting and is enabled only while no
        /// monitor-selection error is set.
        /// </summary>
        public DelegateCommand ApplyDisplaySettingCommand => applyDisplaySettingCommand ??
                                                             (applyDisplaySettingCommand =
                                                                 new DelegateCommand(() =>
                                                                     {
                                                                         desktopLayouts.ApplyDisplaySetting();
                                                                     },
                                                                     () => string.IsNullOrEmpty(MonitorSelectionErrorMessage)));

        public DesktopSettingViewModel(
            IEntitlement entitlement,
            IApplicationResources applicationResources,
            ISessionPreference desktopPreference,
            IParametricPreference parametricPreference,
            IStringLocalizer localizer,
            IEventAggregator eventAggregator,
            IMonitorService monitorService,
            IGroupPolicies groupPolicies,
            IServer server)
        {
            this.entitlement = entitlement;
            this.applicationResources = applicationResources;
            this.desktopPreference = desktopPreference;
            this.localizer = localizer;
            this.eventAggregator = eventAggregator;
            this.server = server;
            this.desktopLayouts = new DesktopLayouts(localizer, eventAggregator, entitlement, groupPolicies, desktopPreference);
            this.monitorService = monitorService;
            this.groupPolicies = groupPolicies;
            // One entry per protocol that the entitlement supports, with its default protocol
            // flagged.
            this.SupportedProtocols = new List<RemoteProtocolViewModel>();
            foreach (RemoteProtocol protocol in entitlement.SupportedProtocols)
            {
                SupportedProtocols.Add(new RemoteProtocolViewModel(protocol, protocol == entitlement.DefaultProtocol, localizer));
            }

#pragma warning disable 618
            // Picks the only protocol if there is one, else the saved preference, else the
            // entitlement default, else the first entry. The field is assigned directly, so the
            // setter's preference write and notifications are not run here.
            this.selectedProtocol = SupportedProtocols.Count == 1 ? SupportedProtocols[0] :
                SupportedProtocols.FirstOrDefault(p => p.Protocol == desktopPreference.Protocol) ??
                SupportedProtocols.FirstOrDefault(p => p.Protocol == entitlement.DefaultProtocol) ??
                SupportedProtocols.ElementAt(0);
#pragma warning restore 618
            // With sync allowed, the starting values come from the entitlement, otherwise from the
            // preference. Fields are set directly, so construction publishes no events and
            // rewrites no preferences. Example: a stored DPI of 144 matches the 150 entry, while
            // 130 matches none and falls back to the 0 entry.
            if (groupPolicies.AllowResolutionDpiSync == true)
            {
                resolution = Resolutions.FirstOrDefault(r =>
                        r.Width == entitlement.PreferredRemoteResolution.Width && r.Height == entitlement.PreferredRemoteResolution.Height) ??
                    Resolutions.First();
                scaling = Scalings.FirstOrDefault(s => s.Scaling * 96 / 100 == entitlement.PreferredRemoteSystemDPI) ?? Scalings.First();
            }
            else
            {
                resolution = Resolutions.FirstOrDefault(r =>
                        r.Width == desktopPreference.ResolutionWidth && r.Height == desktopPreference.ResolutionHeight) ??
                    Resolutions.First();
                scaling = Scalings.FirstOrDefault(s => s.Scaling * 96 / 100 == desktopPreference.RemoteSystemDPI) ?? Scalings.First();
            }
        }

        private void ResetSelectedScreens()
        {
            if (this.selectedScreens != null)
            {
                // Unhooking before Clear keeps the clear from triggering validation that would
                // overwrite the saved monitors with an empty list.
                this.selectedScreens.CollectionChanged -= OnSelectedScreenChanged;
                this.selectedScreens.Clear();
                this.selectedScreens = null;
            }
        }

        private void OnSelectedScreenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The chosen indexes are saved only when validation passes, but the returned message
            // is published either way, so a failed selection keeps the previous saved monitors and
            // disables the apply command.
            if (this.monitorService.IsValidateMonitors(this.selectedScreens?.Select(s => s.Index).ToList(), out string errorMessage))
            {
                this.desktopPreference.SelectedMonitors = this.selectedScreens?.Select(m => m.Index).ToList();
            }
            this.MonitorSelectionErrorMessage = errorMessage;
        }

        private void OnSystemDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Screens is raised before SelectedScreens so that the reset done by its getter
            // happens before the selection is rebuilt from the saved indexes against the new
            // monitor set.
            this.RaisePropertyChanged(nameof(IsSelectiveMonitorVisible));
            this.RaisePropertyChanged(nameof(Screens));
            this.RaisePropertyChanged(nameof(SelectedScreens));
        }
    }
}
