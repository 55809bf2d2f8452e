/*
 * Backs the USB devices settings page: it picks the server sessions worth showing, wraps each as a
 * desktop or application settings view model, and keeps one selected. Selecting a session runs
 * that session's device loading command, and Sessions selects one automatically whenever it is
 * read. So each binding read of Sessions rebuilds the view models and reloads devices for the
 * first one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Remote.ViewModels.Settings;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class SessionsViewModel : BindableBase
    {
        private readonly IContentDialogService contentDialogService;
        private IApplicationResources applicationResources;
        private IGroupPolicies groupPolicies;
        private ILogger logger;
        private IStringLocalizer localizer;
        private IServer server;
        private SessionSettingViewModel selectedSession;

        public Geometry Image
        {
            get { return applicationResources.Lookup<Geometry>("UsbIcon/2px"); }
        }

        private IEnumerable<ISession> MeaningfulSessions
        {
            // A session counts only when it is not a collaboration session, is not prelaunched,
            // has remotable content, and is either a desktop or has at least one running
            // application.
            get
            {
                return server.Sessions.Where(s => !s.IsCollaboration && !s.InPrelaunchMode &&
                                                  s.HasRemotableContent &&
                                                  (s.IsDesktop || s.RunningApplications.Any()));
            }
        }
        public List<SessionSettingViewModel> Sessions
        {
            get
            {
                List<SessionSettingViewModel> sessions = new List<SessionSettingViewModel>();
                // Ordering by IsApplication puts desktops (false) before applications (true), so a
                // desktop, when present, becomes the default selection; a session that is neither
                // desktop nor application is skipped.
                foreach (var session in MeaningfulSessions.OrderBy(s => s.IsApplication))
                {
                    if (session.IsDesktop)
                    {
                        sessions.Add(new DesktopSessionViewModel(groupPolicies, contentDialogService, logger, localizer, session));
                    }
                    else if (session.IsApplication)
                    {
                        sessions.Add(new ApplicationSessionViewModel(groupPolicies, contentDialogService, logger, localizer, session));
                    }
                }
                // With no matching sessions this sets null, and the setter then skips the loading
                // command.
                SelectedSession = sessions.FirstOrDefault();
                return sessions;
            }
        }
        public bool HasMeaningfulSession
        {
            get { return MeaningfulSessions.Any(); }
        }
        public SessionSettingViewModel SelectedSession
        {
            get => selectedSession;
            set
            {
                // The command runs before the value is stored and on every assignment, even when
                // the same session is set again.
                value?.LoadingDevicesCommand.Execute();
                SetProperty(ref selectedSession, value);
            }
        }
        public string Title { get; } = Resources.USBDevices_Text;

        public SessionsViewModel(IApplicationResources applicationResources,
                                 IGroupPolicies groupPolicies,
                                 IContentDialogService contentDialogService,
                                 ILogger logger,
                                 IStringLocalizer localizer,
                                 IServer server)
        {
            this.applicationResources = applicationResources;
            this.groupPolicies = groupPolicies;
            this.contentDialogService = contentDialogService;
            this.logger = logger;
            this.localizer = localizer;
            this.server = server;
        }
    }
}
