using System.Globalization;
using System.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Services;

namespace EvteTo.Horizon.Client.UI
{
    public partial class MainApplication
    {
        // Everything the view models and services receive in their constructors.
        private void RegisterTypes()
        {
            var c = Container;

            // Made first: Run reads Preference as soon as RegisterTypes returns, and IPreference
            // below hands out this same instance.
            Preference = new Preference(AppDataDir);

            // Services that ask for IApplication receive this object itself, not a copy made by
            // the container.
            c.RegisterInstance<IApplication>(this);
            c.RegisterInstance<IGroupPolicies>(policies);
            c.RegisterInstance<IPreference>(Preference);
            // A null name gives the root logger, since GetLogger falls back to logConfig.Logger
            // for null or empty names.
            c.RegisterInstance<ILogger>(GetLogger(null));
            // Reading AppResources creates the ApplicationResources on first use and keeps it.
            c.RegisterInstance<IApplicationResources>(AppResources);
            // Made here, on the UI thread, so that ThreadOption.UIThread reaches it.
            c.RegisterInstance<IEventAggregator>(new EventAggregator());
            c.RegisterInstance<IStringLocalizer>(new ResourceManagerStringLocalizer(
                new DottedKeyResourceManager(Properties.Resources.ResourceManager), typeof(MainApplication).Assembly,
                "EvteTo.Horizon.Client.UI.Properties.Resources", new ResourceNamesCache(), GetLogger(nameof(IStringLocalizer))));

            // Singletons are built on their first Resolve, not here, so their registration order
            // does not matter. Each one can take any of the instances registered above.
            c.RegisterSingleton<IRegionManager, RegionManager>();
            c.RegisterSingleton<IDialogServiceEx, DialogServiceEx>();
            c.RegisterSingleton<IRegionService, RegionService>();
            c.RegisterSingleton<IContentDialogService, ContentDialogService>();
            c.RegisterSingleton<INotificationService, NotificationService>();
            c.RegisterSingleton<IServerSettingsViewService, ServerSettingsViewService>();
            c.RegisterSingleton<IAboutViewService, AboutViewService>();
            c.RegisterSingleton<IAutoUpdateService, AutoUpdateService>();
            c.RegisterSingleton<IJumpListService, JumpListService>();
            c.RegisterSingleton<IFileInstallationService, FileInstallationService>();
            c.RegisterSingleton<IHotKeyService, HotkeyService>();
            c.RegisterSingleton<IInfoBarService, InfoBarService>();
            c.RegisterSingleton<ILauncherService, LauncherService>();
            c.RegisterSingleton<IApplicationCommands, ApplicationCommands>();

            // IApplicationService is not registered here: SetApplicationMode picks its
            // implementation after the command line is read.
            c.RegisterSingleton<IServerService, ServerService>();
            c.RegisterSingleton<IClientService, ClientService>();
            c.RegisterSingleton<IParametricLauncher, ParametricLauncher>();
            c.RegisterSingleton<IProcessIdentity, ProcessIdentity>();
            c.RegisterSingleton<IMonitorService, MonitorService>();
            c.RegisterSingleton<IPrinterService, PrinterService>();
            c.RegisterSingleton<IRtavService, RtavService>();
            c.RegisterSingleton<IAudioOutService, AudioOutService>();
            c.RegisterSingleton<ISupportInformation, SupportInformation>();
            c.RegisterSingleton<IAuthenticationEndpointService, AuthenticationEndpointService>();

            // The main region starts on the server list, unless something else is shown or asked for by then
            // (with arguments, Run comes before the window sets its region: MainWindow.OnLoaded calls SetReady again).
            c.Resolve<IRegionService>().SetReady("MainRegion", "ServersView");
        }

        // The localizer's keys are spelt with dots ("Resolution.Format"); in the resx they are "Resolution_Format",
        // the generated property's name, so that "BrokerSessionTimedout.Text" and Resources.BrokerSessionTimedout_Text share one entry.
        private sealed class DottedKeyResourceManager(ResourceManager resources) : ResourceManager
        {
            /// <summary>
            /// Every dot becomes an underscore ("Resolution.Format" becomes "Resolution_Format"); a
            /// key already spelt with underscores is passed through unchanged.
            /// </summary>
            public override string? GetString(string name, CultureInfo? culture) => resources.GetString(name.Replace('.', '_'), culture);
        }
    }
}
