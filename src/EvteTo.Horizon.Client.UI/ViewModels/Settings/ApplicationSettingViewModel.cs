/*
 * View model for the application settings page, binding protocol choice, local IME, display
 * scaling, file association, reconnect behavior and monitor selection to the user and per-server
 * preference stores. Most setters write the preference and then push the value to the server or to
 * every live application session, while group policies can override or lock some of these values.
 * The monitor selection is a lazily built collection whose edits are validated and saved, and the
 * validation message decides whether the apply command, which publishes an event, is enabled.
 * While a view is attached, display changes from the monitor service re-raise the monitor-related
 * properties so the bindings reload them.
 */
using Microsoft.Extensions.Localization;
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class ApplicationSettingViewModel : BindableBase, INotifyPropertyChanged
    {
        private readonly IGroupPolicies groupPolicies;
        private readonly IPreference preference;
        private readonly IEventAggregator eventAggregator;
        private readonly IMonitorService monitorService;
        private readonly IApplicationResources applicationResources;
        private readonly IServer server;
        private readonly IServerPreference serverPreference;

        private DelegateCommand<Flyout>? resetCommand;
        private DelegateCommand<Flyout>? cancelResetCommand;
        private DelegateCommand? applyDisplaySettingCommand;
        private ObservableCollection<IMonitor>? selectedScreens;
        private string? monitorSelectionErrorMessage;
        private RemoteProtocolViewModel selectedProtocol;

        AttachableBehavior<DependencyObject>? attachedView;

        /// <summary>
        /// Created once on first read; the DisplayChanged handler is subscribed only between attach
        /// and detach, so the view model receives display events only while a view holds the
        /// behavior.
        /// </summary>
        public IAttachableBehavior AttachedView =>
            attachedView ??= new AttachableBehavior<DependencyObject>
            {
                AttachAction = _ => monitorService.DisplayChanged += OnSystemDisplaySettingsChanged,
                DetachAction = _ => monitorService.DisplayChanged -= OnSystemDisplaySettingsChanged
            };

        public List<RemoteProtocolViewModel> SupportedProtocols { get; }

        public RemoteProtocolViewModel SelectedProtocol
        {
            get => selectedProtocol;

            set
            {
                // SetProperty raises a change only for a different value, but the two writes below
                // run on every assignment, including repeats of the current protocol.
                SetProperty(ref selectedProtocol, value);
                serverPreference.AppPreferredProtocol = value.Protocol;
                server.GlobalPreferredProtocol = value.Protocol;
            }
        }

        public bool LocalIMEEnabled
        {
            get => serverPreference.IsLocalIMEEnabled;
            set
            {
                // Returning early keeps a repeated binding write from re-sending the same value to
                // every session.
                if (value == serverPreference.IsLocalIMEEnabled)
                {
                    return;
                }

                serverPreference.IsLocalIMEEnabled = value;
                // With a null server the loop runs over an empty collection; only sessions flagged
                // as applications receive the new setting.
                foreach (var session in server?.Sessions.Where(s => s.IsApplication) ?? [])
                {
                    session.SetLocalIMEEnable(value);
                }
            }
        }

        public bool AllowDisplayScaling
        {
            // A non-null group policy value wins over the user preference. The setter compares
            // against the stored preference, not this getter, so it can still save a value while a
            // policy masks it.
            get => groupPolicies.AllowDisplayScaling ?? serverPreference.IsAppScalingEnabled;

            set
            {
                if (serverPreference.IsAppScalingEnabled == value)
                {
                    return;
                }

                serverPreference.IsAppScalingEnabled = value;
                foreach (var session in server?.Sessions.Where(s => s.IsApplication) ?? [])
                {
                    session.AllowDisplayScaling = value;
                }
            }
        }

        /// <summary>
        /// The scaling control is editable only when no policy value exists.
        /// </summary>
        public bool IsAllowDisplayScalingEnabled => groupPolicies.AllowDisplayScaling is null;

        /// <summary>
        /// A choice is offered only when more than one protocol was collected in the constructor.
        /// </summary>
        public bool AppProtocolSelectable => SupportedProtocols.Count > 1;

        public RemoteProtocol AppProtocol
        {
            get
            {
                // Precedence runs parametric preference, then the per-server app preference, then
                // the global one. If that yields RDP it is recomputed without the parametric
                // value, so parametric RDP with no app preference and global X gives X.
                var protocol = server.ParametricPreference?.AppProtocol ?? serverPreference.AppPreferredProtocol ?? server.GlobalPreferredProtocol;
                if (protocol == RemoteProtocol.RDP)
                {
                    protocol = serverPreference.AppPreferredProtocol ?? server.GlobalPreferredProtocol;
                }

                // When every source is null, the enum's default value is returned.
                return protocol.GetValueOrDefault();
            }

            set
            {
                serverPreference.AppPreferredProtocol = value;
                server.GlobalPreferredProtocol = value;
            }
        }

        public bool IsFileAssociationEnabled
        {
            get => serverPreference.IsFileRedirEnabled;
            set
            {
                // The preference is stored first; the register and unregister calls are not
                // awaited, so the setter returns before they finish.
                serverPreference.IsFileRedirEnabled = value;

                if (value)
                {
                    server!.RegisterAppAssociationsAsync();
                }
                else
                {
                    server!.UnregisterAppAssociationsAsync();
                }
            }
        }

        /// <summary>
        /// Hidden when either policy is explicitly true; a null policy counts as allowed.
        /// </summary>
        public bool IsFileAssociationVisible => groupPolicies.DisableSharing != true &&
                                                groupPolicies.DisableFileRedirection != true;

        public DelegateCommand<Flyout> ResetCommand => resetCommand ??= new DelegateCommand<Flyout>(Reset);

        public DelegateCommand<Flyout> CancelResetCommand => cancelResetCommand ??= new DelegateCommand<Flyout>(CancelReset);

        /// <summary>
        /// A null flyout is tolerated; the reset of all application sessions still runs.
        /// </summary>
        private void Reset(Flyout resetFlyout)
        {
            resetFlyout?.Hide();
            server?.ResetAllApplicationSessions();
        }

        private void CancelReset(Flyout resetFlyout)
        {
            resetFlyout?.Hide();
        }

        public string Title { get; } = Properties.Resources.ApplicationSetting_Text;

        public Geometry Image => applicationResources.Lookup<Geometry>("AppsIcon/2px");

        /// <summary>
        /// Yields false when groupPolicies is null or the call does not return true.
        /// </summary>
        public bool IsAppReconnectBehaviorLocked => groupPolicies?.IsAppReconnectBehaviorLocked() == true;

        public ApplicationReconnectBehavior AppReconnectBehavior
        {
            // The effective behavior is computed from the preference and the group policies, with
            // null passed as the second argument.
            get => preference.CalculateAppReconnectBehavior(groupPolicies, null);
            set
            {
                // While locked, assignments are silently dropped and the getter keeps returning
                // the computed value.
                if (IsAppReconnectBehaviorLocked)
                {
                    return;
                }

                preference.AppReconnectBehavior = value;
            }
        }

        public bool IsSelectiveMonitorVisible => monitorService.AllMonitors.Length > 1;

        public string? MonitorSelectionErrorMessage
        {
            get => monitorSelectionErrorMessage;
            set
            {
                SetProperty(ref monitorSelectionErrorMessage, value);
                // Each change of the message re-evaluates the apply command's CanExecute.
                ApplyDisplaySettingCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<IMonitor>? SelectedScreens
        {
            get
            {
                if (selectedScreens is null)
                {
                    // Stored monitor indices are mapped through monitorService.At, and indices for
                    // which it returns null are dropped. The collection is built already filled,
                    // so no CollectionChanged fires and the preference is not rewritten here.
                    selectedScreens = new ObservableCollection<IMonitor>(
                        from index in (preference?.AppSelectedMonitors).OrEmpty()
                        select new { index, monitor = monitorService.At(index) }
                        into a
                        select a.monitor
                        into m
                        where m != null
                        select m);
                    selectedScreens.CollectionChanged += OnSelectedScreenChanged;
                }

                return selectedScreens;
            }
            set
            {
                // The old collection is unhooked and cleared before the new one is stored and
                // subscribed.
                ResetSelectedScreens();

                SetProperty(ref selectedScreens, value);
                if (selectedScreens != null)
                {
                    selectedScreens.CollectionChanged += OnSelectedScreenChanged;
                }
            }
        }

        public IList<IMonitor> Screens
        {
            get
            {
                // Reading the monitor list discards the cached selection, so the next
                // SelectedScreens read rebuilds it from the preference against the current
                // monitors.
                ResetSelectedScreens();
                return monitorService.AllMonitors;
            }
        }

        public DelegateCommand ApplyDisplaySettingCommand => applyDisplaySettingCommand ??=
            new DelegateCommand(
                () => eventAggregator.GetEvent<ApplicationDisplayChangedEvent>().Publish(),
                () => string.IsNullOrEmpty(MonitorSelectionErrorMessage));

        public ApplicationSettingViewModel(IPreference preference,
                                           IGroupPolicies groupPolicies,
                                           IServerPreference serverPreference,
                                           IStringLocalizer localizer,
                                           IApplicationResources applicationResources,
                                           IEventAggregator eventAggregator,
                                           IMonitorService monitorService,
                                           IServer server)
        {
            this.preference = preference;
            this.groupPolicies = groupPolicies;
            this.serverPreference = serverPreference;
            this.applicationResources = applicationResources;
            this.eventAggregator = eventAggregator;
            this.monitorService = monitorService;
            this.server = server;

            // The list is filled once here and is not rebuilt afterwards.
            SupportedProtocols = new List<RemoteProtocolViewModel>();

            //There might exist Application Pools entitled to the user with different Preferred Protocol. 
            //To support such case, we add every unique protocol into the list view preference.
            foreach (var item in server.GetEntitlements().Where(item => item.IsApplication))
            {
                foreach (var protocol in item.SupportedProtocols)
                {
                    //Only add protocol if it wasn't added yet to the list.
                    if (!SupportedProtocols.Where(p => p.Protocol == protocol).Any())
                    {
                        SupportedProtocols.Add(new RemoteProtocolViewModel(
                            protocol,
                            protocol == item.DefaultProtocol,
                            localizer));
                    }
                }
            }

            //The preference of application protocol should follow the priority list: 
            //serverPreference.AppPreferredProtocol > server.GlobalPreferredProtocol > first supported protocol
            var preferredProtocol = serverPreference.AppPreferredProtocol ?? server.GlobalPreferredProtocol;

            // With exactly one protocol it is selected regardless of preference; otherwise the
            // preferred match or the first entry, and null when the list is empty. The field is
            // set directly, so nothing is written back and no change is raised.
            selectedProtocol = SupportedProtocols.Count != 1
                             ? SupportedProtocols.FirstOrDefault(p => p.Protocol == preferredProtocol) ?? SupportedProtocols.FirstOrDefault()
                             : SupportedProtocols.ElementAt(0);
        }

        private void ResetSelectedScreens()
        {
            if (selectedScreens != null)
            {
                // Unhooking before Clear keeps the clear from running the change handler, which
                // would otherwise validate and save an empty selection.
                selectedScreens.CollectionChanged -= OnSelectedScreenChanged;
                selectedScreens.Clear();
                selectedScreens = null;
            }
        }

        private void OnSelectedScreenChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only a valid selection is saved, so the stored preference keeps the last valid set
            // of indices.
            if (monitorService.IsValidateMonitors(selectedScreens?.Select(s => s.Index).ToList(), out string? errorMessage))
            {
                preference.AppSelectedMonitors = selectedScreens?.Select(m => m.Index).ToList();
            }
            // The message is assigned whatever the result, so the validator's output for a valid
            // selection replaces any earlier error.
            MonitorSelectionErrorMessage = errorMessage;
        }

        private void OnSystemDisplaySettingsChanged(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsSelectiveMonitorVisible));
            // Screens is raised before SelectedScreens so the list read drops the cached selection
            // and the selection read that follows rebuilds it for the new monitors.
            RaisePropertyChanged(nameof(Screens));
            RaisePropertyChanged(nameof(SelectedScreens));
        }
    }
}
