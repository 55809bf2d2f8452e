/*
 * Drives the client's main window and tray menu by turning server, session and UI lifecycle
 * callbacks into page navigation in the "MainRegion" region, modal content dialogs and calls back
 * into the server service. Startup shows the window, checks its handle, initializes the client and
 * server services, auto-connects when the client was started without parameters, and last starts
 * the helper services. The About, Settings, Show and Exit commands either bring the main window
 * forward and navigate inside it, or, when policy or mode forbid the main window, open a separate
 * dialog window that is remembered and reused. ShutdownServices stops each helper service and
 * clears its field, so the quit and exit paths can both call it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ModernWpf.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models;
using EvteTo.Horizon.Client.Models.Requests;
using EvteTo.Horizon.Client.Preferences;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.ViewModels;
using EvteTo.Horizon.Client.UI.Views;

namespace EvteTo.Horizon.Client.UI.Services
{
	internal class MainAppService : BaseApplicationService
	{
		private readonly IEventAggregator eventAggregator;
		private readonly IRegionService regionService;
		private readonly IContentDialogService contentDialogService;
		private readonly IFileInstallationService fileInstallationService;
		private readonly ILogger logger;
		private readonly IStringLocalizer localizer;
		private readonly IParametricLauncher parametricLauncher;
		private readonly IJumpListService jumpListService;
		private readonly IServerSettingsViewService serverSettingsViewService;
		/// <summary>
		/// Helper services that are not readonly, so ShutdownServices can set them to null once
		/// they are stopped; the null-conditional calls later then skip them.
		/// </summary>
		private IAboutViewService aboutViewService;
		private IAutoUpdateService autoUpdateService;
		private IHotKeyService hotKeyService;
		private IProcessIdentity processIdentity;
		private INotificationService notificationService;
		private DelegateCommand aboutCommand;
		private DelegateCommand exitCommand;
		private DelegateCommand settingsCommand;
		private DelegateCommand showClientCommand;
		/// <summary>
		/// Separate About and Settings windows, used only when CanShowMainWindow is false; keeping
		/// them lets a second click reactivate the open window instead of opening another.
		/// </summary>
		private IDialogWindowEx aboutDialog;
		private IDialogWindowEx settingsDialog;
		/// <summary>
		/// True while a minimized launch has not yet been changed by the user; while set,
		/// OnClientShow does not restore the minimized window.
		/// </summary>
		private bool isLaunchMinimized;

		/// <summary>
		/// The main window is allowed only when no desktop-name policy is set and the current
		/// server is not in WS1 mode; a null server or null mode counts as allowed because of the
		/// "!= true" test.
		/// </summary>
		protected override ILogger Logger => logger;

		// Process shared properties

		public override bool CanShowMainWindow =>
				string.IsNullOrEmpty(groupPolicies.DesktopName) && serverService?.Current?.IsWs1Mode != true;

		// General properties
		public bool CanShowSettings => groupPolicies.HideSettingsInNotificationMenu != true
				&& regionService.IsActiveView("MainRegion", "EntitlementsView");

		/// <summary>
		/// Settings are offered only when policy does not hide them and the entitlements page is
		/// the active page in the main region.
		/// </summary>
		public ImageSource NotifyIcon => app.Icon;

		// Commands
		public DelegateCommand ShowContextMenuCommand
		{
			// Built anew on every get rather than cached; it raises a change for CanShowSettings,
			// which depends on the active view and otherwise raises no notification, so the menu
			// reflects the current page when it opens.
			get
			{
				return new DelegateCommand(() =>
				{
					RaisePropertyChanged(nameof(CanShowSettings));
				});
			}
		}

		/// <summary>
		/// Created on first use and cached in aboutCommand, so bindings always get the same
		/// instance.
		/// </summary>
		public DelegateCommand AboutCommand => aboutCommand ?? (aboutCommand = new DelegateCommand(() =>
				{
					if (CanShowMainWindow)
					{
                        // A standalone About window left over from a time when the main window was
                        // not allowed is closed, so About is not shown twice.
                        if (aboutDialog?.IsWindow == true)
                        {
                            aboutDialog.Close();
                        }

                        // Clearing isLaunchMinimized before OnClientShow lets that call restore a
                        // window that was launched minimized.
                        serverService.IsBackground = false;
						isLaunchMinimized = false;
						OnClientShow();

						// Navigation is skipped when About is already the active page, so the page
						// is not reloaded.
						if (!regionService.IsActiveView("MainRegion", "AboutView"))
						{
							aboutViewService.NavigateToPage();
						}
					}
					else
					{
						// The main window is not allowed, so About lives in its own dialog window:
						// reactivate the existing one, or create one and keep it in aboutDialog.
						if (aboutDialog?.IsWindow == true)
						{
							aboutDialog.Activate();
						}
						else
						{
							aboutDialog = aboutViewService.ShowDialog();
						}
					}
				}));

		public DelegateCommand ShowClientCommand => showClientCommand ?? (showClientCommand = new DelegateCommand(() =>
				{
					logger.For().Info($"The user clicked 'Show EvteTo Horizon Client'.");

					if (CanShowMainWindow)
					{
						// Same foreground steps as the About and Settings commands: leave
						// background mode, drop the minimized-launch hold, then show.
						serverService.IsBackground = false;
						isLaunchMinimized = false;
						OnClientShow();
					}
					else
					{
						logger.For().Info($"The main window can not be shown.");
					}
				}));

		/// <summary>
		/// The async lambda makes the command fire-and-forget; the client shuts down only after
		/// RequestClientExitAsync returns true.
		/// </summary>
		public DelegateCommand ExitCommand => exitCommand ?? (exitCommand = new DelegateCommand(async () =>
				{
					logger.For().Info($"The user clicked 'Exit', will exit the client.");

					if (await RequestClientExitAsync())
					{
						serverService.Shutdown(true);
					}
				}));

		public DelegateCommand SettingsCommand => settingsCommand
				?? (settingsCommand = new DelegateCommand(() =>
				{
					logger.For().Info($"The user clicked 'Settings'.");

					// The command checks CanShowSettings again, so a menu item that is stale
					// cannot open settings from a page other than the entitlements page.
					if (!CanShowSettings)
					{
						logger.For().Debug("We can't show settings.");
						return;
					}

					if (CanShowMainWindow)
					{
						if (settingsDialog?.IsWindow == true)
						{
							settingsDialog.Close();
						}

						serverService.IsBackground = false;
						isLaunchMinimized = false;
						OnClientShow();

						// Opens the shared settings pages for the current server inside the main
						// window.
						serverSettingsViewService.NavigateToPage(
							serverService.Current, pages: SettingType.Shared, parameter: null);
					}
					else
					{
						if (settingsDialog?.IsWindow == true)
						{
							settingsDialog.Activate();
						}
						else
						{
							// Without the main window, settings for the current server open in a
							// separate window that is kept in settingsDialog for reuse.
							settingsDialog = serverSettingsViewService.ShowDialog(serverService.Current,
									pages: SettingType.Shared, parameter: null);
						}
					}
				}));

		/// <summary>
		/// Stores the injected services; the logger comes from the application. Nothing is started
		/// here; Startup does that.
		/// </summary>
		public MainAppService(
				IApplication app,
				IAboutViewService aboutViewService,
				IRegionService regionService,
				IEventAggregator eventAggregator,
				IFileInstallationService fileInstallationService,
				IStringLocalizer localizer,
				IClientService clientService,
				IServerService serverService,
				IContentDialogService contentDialogService,
				INotificationService notificationService,
				IServerSettingsViewService serverSettingsViewService,
				IProcessIdentity processIdentity,
				IParametricLauncher parametricLauncher,
				IAutoUpdateService autoUpdateService,
				IJumpListService jumpListService,
				IHotKeyService hotKeyService)
				: base(app, clientService, serverService)
		{
			logger = app.GetLogger<MainAppService>();
			this.eventAggregator = eventAggregator;
			this.fileInstallationService = fileInstallationService;
			this.aboutViewService = aboutViewService;
			this.regionService = regionService;
			this.contentDialogService = contentDialogService;
			this.notificationService = notificationService;
			this.processIdentity = processIdentity;
			this.autoUpdateService = autoUpdateService;
			this.localizer = localizer;
			this.parametricLauncher = parametricLauncher;
			this.jumpListService = jumpListService;
			this.serverSettingsViewService = serverSettingsViewService;
			this.hotKeyService = hotKeyService;
		}

		/// <summary>
		/// The main window is passed as both owner arguments. ConfigureAwait(true) resumes on the
		/// UI thread, so callers can touch views after awaiting. showInTaskbar is false for the
		/// desktop logoff, reset and restart confirmations.
		/// </summary>
		protected async Task<ContentDialogResult> ShowContentDialogAsync(
				ContentDialog dialog, bool showInTaskbar = true)
		{
			return await contentDialogService.ShowAsync(dialog, MainWindow, MainWindow, false, showInTaskbar).ConfigureAwait(true);
		}

		private void RequestAutoConnectToServer()
		{
			// A policy server URL takes priority: if it builds a non-null HTTPS URI, the user's
			// auto-connect preference is never read.
			var uri = groupPolicies.ServerURL.BuildHttpsUri();

			if (uri != null)
			{
				logger.For().Debug("Forced to connect to server '{ServerURL}' by policy setting.", groupPolicies.ServerURL);
			}
			else if ((uri = preference.AutoConnectServer) != null)
			{
				logger.For().Debug("Connect to user configured auto connect server '{AutoConnectServer}'.", preference.AutoConnectServer);
			}

			if (uri != null)
			{
				// The URI is resolved to a server object first, and a connect request for it is
				// queued with the server service.
				var server = serverService.Resolve(uri);

				serverService.RequestConnect(new ServerConnectRequest(server, serverService));
			}
		}

		private async Task<bool> RequestClientExitAsync()
		{
			// Exit without asking when there is no current server or it has no meaningful
			// sessions; the "!= true" test treats a null server as having none.
			if (serverService.Current?.MeaningfulSessions.Any() != true)
			{
				return true;
			}

			var dialog = contentDialogService.CreateReadableContentDialog(
							Properties.Resources.ExitApplicationConfirm_Title,
							Properties.Resources.ExitApplicationConfirm_Text);
			dialog.PrimaryButtonText = Properties.Resources.YES_Text;
			dialog.CloseButtonText = Properties.Resources.NO_Text;
			dialog.DefaultButton = ContentDialogButton.Primary;

			var ret = await contentDialogService.ShowAsync(dialog, MainWindow, MainWindow, false, true).ConfigureAwait(true);

			// Only the Yes (primary) button confirms; No, Escape or a hidden dialog all return
			// false and the client keeps running.
			return ret == ContentDialogResult.Primary;
		}

		private void StartServices()
		{
			logger.For().Info("Starting services...");

			// The process-identity service forwards launch arguments it receives to the parametric
			// launcher with sendImmediately false; StartAsync is not awaited.
			processIdentity?.StartAsync(args =>
			{
				parametricLauncher.Invoke(args, sendImmediately: false);
			});

			// The grab-desktop hotkey is bound to the main window handle, which is why
			// StartServices runs only after Startup has verified a non-zero handle.
			hotKeyService?.RegisterGrabDesktopHotKey(MainWindow.Handle());
	jumpListService?.SetUpAsync();
			autoUpdateService?.Startup(groupPolicies.AutoUpdateURL);
			notificationService?.ShowIcon(this);
		}

		private void ShutdownServices()
		{
			logger.For().Info($"Shuting down all services...");

			// Each service is stopped and then set to null, so a second call, for example from
			// OnClientQuit followed by OnExit, finds null fields and does nothing.
			processIdentity?.Stop();
			processIdentity = null;

			autoUpdateService?.Shutdown();
			autoUpdateService = null;

			notificationService?.HideIcon();
			notificationService = null;

			hotKeyService?.UnregisterGrabDesktopHotKey(MainWindow.Handle());
			hotKeyService = null;
		}

		public override void Startup()
		{
			// A minimized launch forces the window minimized before it is shown. The first
			// StateChanged event, such as the user restoring it, clears the flag so later show
			// requests restore it normally.
			isLaunchMinimized = app.IsLaunchMinimized;

			if (isLaunchMinimized)
			{
				MainWindow.WindowState = WindowState.Minimized;
				MainWindow.StateChanged += (s, e) => isLaunchMinimized = false;
			}

			// The window must be shown before its handle is read; Show throws
			// InvalidOperationException if the window was already closed, and the client then
			// quits.
			if (!MainWindow.IsVisible)
			{
				try
				{
					logger.For().Debug($"Showing main window ...");
					MainWindow.Show();
				}
				catch (System.InvalidOperationException ex)
				{
					logger.For().Exception(ex, "The main window has been closed.");

					OnClientQuit();
					return;
				}
			}

			logger.For().Debug("Starting {service} ...", nameof(MainAppService));

			// A null MainWindow gives a zero handle, which, like a failed client Initialize, quits
			// the client before any server work starts.
			nint handle = MainWindow?.Handle() ?? IntPtr.Zero;
			clientService.MainWindowHandle = handle;

			if (handle == IntPtr.Zero || !clientService.Initialize())
			{
				OnClientQuit();
				return;
			}

			// Order matters: the server service starts first, then the optional auto-connect, then
			// the helper services that need the window handle.
			serverService.Startup();

			// Only automatically connect to auto connect server for running client.
			if (app.ParametricType == ParametricType.None)
			{
				RequestAutoConnectToServer();
			}

			StartServices();
		}

		public override void Shutdown()
		{
			// Read before serverService.Shutdown runs, so the toast decision uses the background
			// flag as it was when shutdown was requested.
			bool isForceQuitOnSwitchToExternal = serverService.IsBackground;

			// When the server service declines to shut down, the client keeps running; a
			// foreground client with application sessions tells the user it is staying in the
			// background.
			if (!serverService.Shutdown())
			{
				if (!isForceQuitOnSwitchToExternal && serverService.Current?.MeaningfulSessions.Any(s => s.IsApplication) == true)
				{
					notificationService.SendToastNotification(Properties.Resources.RunInBackground_Title, Properties.Resources.RunInBackground_Text);
				}
				return;
			}

			processIdentity?.Stop();
		}

		/// <summary>
		/// Helper services are stopped before the base exit logic runs.
		/// </summary>
		public override void OnExit()
		{
			ShutdownServices();
			base.OnExit();
		}

		// UI Events
		public override void OnClientShow()
		{
			base.OnClientShow();

			// Once the native window is gone, a show request is only logged.
			if (MainWindow?.IsWindow() != true)
			{
				logger.For().Debug($"The main window has been closed. Can't show it again.");
				return;
			}

			logger.For().Debug($"The client is requested to show main window.");

			if (MainWindow?.IsVisible == false)
			{
				MainWindow?.Show();
			}

			// A window from a minimized launch stays minimized until the user changes its state;
			// otherwise it is restored before being brought to the front.
			if (!isLaunchMinimized && MainWindow?.WindowState == WindowState.Minimized)
			{
				MainWindow?.RestoreWindow();
			}

			MainWindow?.SetForeground();
		}

		public override void OnClientHide()
		{
			base.OnClientHide();

			// Same guard as OnClientShow: hide only while the native window still exists.
			if (MainWindow?.IsWindow() != true)
			{
				logger.For().Debug($"The main window has been closed. Can't hide it again.");
				return;
			}

			logger.For().Debug($"The client is requested to hide main window.");

			if (MainWindow?.IsVisible == true)
			{
				MainWindow?.Hide();
			}
		}

		public override void OnClientQuit()
		{
			// Services stop first, then any standalone About window is closed, and then the base
			// quit logic runs.
			ShutdownServices();

			if (aboutDialog?.IsWindow == true)
			{
				aboutDialog.Close();
			}

			base.OnClientQuit();
		}

		public override void OnClientAbout()
		{
			base.OnClientAbout();

			regionService.NavigateTo("AboutView", "MainRegion");
		}

		public override void OnClientSettings()
		{
			base.OnClientSettings();

			regionService.NavigateTo("ClientSettingsView", "MainRegion");
		}

		public override void OnNewServerAdding()
		{
			base.OnNewServerAdding();

			regionService.NavigateTo("NewServerView", "MainRegion");
		}

		public override void OnNewServerCancelled()
		{
			base.OnNewServerCancelled();

			regionService.NavigateTo("ServersView", "MainRegion");
		}

		// Authentication events
		public override void OnServerAuthenticate(IAuthenticationScreen screen)
		{
			base.OnServerAuthenticate(screen);

			// The authentication screen is passed to the view it names, under the "screen" key.
			var parameters = new NavigationParameters();

			parameters.Add("screen", screen);

			regionService.NavigateTo(screen.Name, "MainRegion", parameters);
		}

		public override void OnServerAuthenticating(ServerAuthenticatingEventArgs args)
		{
			base.OnServerAuthenticating(args);

			// The server and its authentication endpoint go to AuthenticatingView under the
			// "server" and "endpoint" keys.
			var parameters = new NavigationParameters();

			parameters.Add("server", args.Server);
			parameters.Add("endpoint", args.AuthenticationEndpoint);

			regionService.NavigateTo("AuthenticatingView", "MainRegion", parameters);
		}

		public override void OnServerAuthenticationFailed(ServerAuthenticationFailedEventArgs args)
		{
			base.OnServerAuthenticationFailed(args);

			var parameters = new NavigationParameters();

			// The failed server and its error are handed to AuthenticationFailedView.
			parameters.Add("server", args.Server);
			parameters.Add("error", args.Error);

			regionService.NavigateTo("AuthenticationFailedView", "MainRegion", parameters);
		}

		public override void OnServerCertificateError(ServerCertificateErrorEventArgs args)
		{
			base.OnServerCertificateError(args);

			var parameters = new NavigationParameters();

			// The whole certificate-error argument is passed to CertificateErrorView under "args".
			parameters.Add("args", args);

			regionService.NavigateTo("CertificateErrorView", "MainRegion", parameters);
		}

		// Connectivity events
		public override void OnServerConnected(IServer server)
		{
			base.OnServerConnected(server);
			// Connecting can change the current server and its WS1 mode, so bindings on
			// CanShowMainWindow are refreshed.
			RaisePropertyChanged(nameof(CanShowMainWindow));
		}

		public override void OnServerConnecting(IServer server)
		{
			base.OnServerConnecting(server);

			// Any open content dialog is hidden before the connecting page is shown, and the
			// client is then brought to the foreground.
			contentDialogService.Hide(MainWindow);

			var parameters = new NavigationParameters();

			parameters.Add("server", server);
			regionService.NavigateTo("ConnectingView", "MainRegion", parameters);

			OnClientShow();
		}

		public override void OnServerConnectionFailed(ConnectionFailedEventArgs args)
		{
			base.OnServerConnectionFailed(args);

			var parameters = new NavigationParameters();

			// The failure details go to ConnectFailedView under "args".
			parameters.Add("args", args);

			regionService.NavigateTo("ConnectFailedView", "MainRegion", parameters);
		}

		public override async void OnServerDisconnectRequest(ServerDisconnectRequestEventArgs args)
		{
			base.OnServerDisconnectRequest(args);

			// Only a logged-in server gets a confirmation, sign-out or log-off depending on
			// args.SignOut. Of the results, only the secondary button is handled here, and it
			// cancels pending server actions.
			if (args.Server.IsLoggedIn)
			{
				ContentDialogResult ret;

				if (args.SignOut)
				{

					ret = await ShowContentDialogAsync(new SignoutConfirmView { DataContext = new SignoutConfirmViewModel(args.Server) }).ConfigureAwait(true);
				}
				else
				{
					ret = await ShowContentDialogAsync(new ServerLogOffConfirmView { DataContext = new ServerLogOffConfirmViewModel(args.Server) }).ConfigureAwait(true);
				}

				if (ret == ContentDialogResult.Secondary)
				{
					serverService.CancelPendingActions();
				}
			}
			else
			{
				logger.For().Debug("Don't show confirm but just disconnect a not logged in server.");

				// A server that is not logged in is disconnected at once without a prompt.
				args.Server.Disconnect();
			}
		}

		public override async void OnServerEntitlementNotFound()
		{
			base.OnServerEntitlementNotFound();

			var context = new ContentDialogContextView() { DataContext = new ContentDialogContextViewModel(groupPolicies, Properties.Resources.LaunchItemNotFound_Text) };
			var dialog = contentDialogService.CreateReadableContentDialog(Properties.Resources.ItemNotFound_Title, context);
			dialog.PrimaryButtonText = Properties.Resources.OK_Text;
			dialog.DefaultButton = ContentDialogButton.Primary;

			// Any result except None counts as acknowledged; in WS1 mode the server service is
			// then told the launch was cancelled.
			if (await ShowContentDialogAsync(dialog).ConfigureAwait(true) != ContentDialogResult.None)
			{
				if (serverService.Current?.IsWs1Mode == true)
				{
					serverService.Cancelled();
				}
			}
		}

		public override void OnServerEntitlements(IServer server)
		{
			base.OnServerEntitlements(server);

			var parameters = new NavigationParameters();

			parameters.Add("server", server);

			regionService.NavigateTo("EntitlementsView", "MainRegion", parameters);
		}

		public override async void OnServerError(ServerGeneralErrorEventArgs args)
		{
			base.OnServerError(args);

			var context = new ContentDialogContextView() { DataContext = new ContentDialogContextViewModel(groupPolicies, args.Message) };
			// The dialog title is chosen from the error kind. The server, which may be null, is
			// disconnected only after the user closes the dialog.
			var dialog = contentDialogService.CreateReadableContentDialog(GetErrorTitle(args.Kind), context);
			dialog.PrimaryButtonText = Properties.Resources.OK_Text;
			dialog.DefaultButton = ContentDialogButton.Primary;

			await ShowContentDialogAsync(dialog).ConfigureAwait(true);
			
			args.Server?.Disconnect();
		}

		public override async void OnServerIdleTimeout(IServer server)
		{
			base.OnServerIdleTimeout(server);

			// The flag is reset before any branch runs, including the branch where policy
			// suppresses the dialog.
			server.GetStuffBackConfirmed = false;

			ContentDialog dialog;

			if (groupPolicies.DisableClientIdleTimeOutMessage == true)
			{
				logger.For().Debug("Don't pop up the idle timeout dialog as the GPO DisableClientIdleTimeOutMessage is enabled.");
			}
			else if (server?.IsReauthAvailable != true || (server.IsSamlAuthenticated && serverService.IsBackground && serverService.Current?.HasDesktopSession == true))
			{
				logger.For().Debug("Pop up session disconnected dialog as current login type doesn't support reauth.");

				await ShowContentDialogAsync(new ApplicationSessionsDisconnectedView()).ConfigureAwait(true);
			}
			else if (serverService.IsBackground)
			{
				// In the background with no desktop session no dialog is shown; a null
				// HasDesktopSession falls through to the reconnect prompt.
				if (serverService.Current?.HasDesktopSession == false)
				{
					logger.For().Debug("Don't pop up idle timeout dialog as client will quit immediately");
				}
				else
				{
					dialog = new ReconnectConfirmView { DataContext = new ReconnectConfirmViewModel(server) };
					await ShowContentDialogAsync(dialog).ConfigureAwait(true);
				}
			}
			else
			{
				dialog = new ReconnectConfirmView { DataContext = new ReconnectConfirmViewModel(server) };
				await ShowContentDialogAsync(dialog).ConfigureAwait(true);
			}
		}

		public override async void OnServerIdleTimeoutWarn(IdleTimeoutWarningEventArgs args)
		{
			base.OnServerIdleTimeoutWarn(args);

			// The warning closes itself one second before the idle timeout; for example, a prompt
			// time of 30 seconds gives 29000 ms, and a prompt time of 1 gives 0 ms, so it hides
			// almost immediately.
			var milliseconds = (args.PromptTimeBeforeIdleTimeout - 1) * 1000;

			var dialog = new IdleTimeoutWarningView();

			// The timer is not awaited; when the delay ends, the hide is sent back to the UI
			// thread because the continuation runs on the thread pool.
			Task.Run(async () =>
			{
				await Task.Delay(milliseconds).ContinueWith(
						(task, args) =>
						{
							app.RunOnUIThread(() => dialog.Hide(), false);
						},
						TaskContinuationOptions.NotOnCanceled);
			});

			await ShowContentDialogAsync(dialog).ConfigureAwait(true);
		}

		public override void OnServerLoaded(IServer server)
		{
			base.OnServerLoaded(server);

			// 'HasInvalidCredential' events may trigger server settings.
			if (regionService.IsActiveView("MainRegion", "ServerSettingsView"))
			{
				return;
			}

			var parameters = new NavigationParameters();

			parameters.Add("server", server);

			regionService.NavigateTo("EntitlementsView", "MainRegion", parameters);
		}

		public override void OnServerLoggedIn(IServer server)
		{
			base.OnServerLoggedIn(server);

			// File installation starts at login and is stopped again in OnServerLoggingOut.
			fileInstallationService.Start(server);
		}

		public override void OnServerLoggedOut(IServer server)
		{
			base.OnServerLoggedOut(server);

			// Logging out can change the current server's WS1 mode, so CanShowMainWindow is
			// refreshed before the server list is shown.
			RaisePropertyChanged(nameof(CanShowMainWindow));
			regionService.NavigateTo("ServersView", "MainRegion");
		}

		public override async void OnServerLoggingOffDesktop(LogoffDesktopRequestEventArgs args)
		{
			base.OnServerLoggingOffDesktop(args);

			var dialog = contentDialogService.CreateReadableContentDialog(Properties.Resources.LogoffDesktopConfirm_Title, Properties.Resources.LogoffDesktopConfirm_Text);
			dialog.PrimaryButtonText = Properties.Resources.OK_Text;
			dialog.CloseButtonText = Properties.Resources.Cancel_Text;
			dialog.DefaultButton = ContentDialogButton.Primary;

			// The logoff request goes to the server only when OK is chosen; Cancel or dismissal
			// does nothing.
			var ret = await ShowContentDialogAsync(dialog, false).ConfigureAwait(true);

			if (ret == ContentDialogResult.Primary)
			{
				args.Server.LogoffDesktop(args.EntitlementId);
			}
		}

		public override void OnServerLoggingOut(IServer server)
		{
			base.OnServerLoggingOut(server);

			// Before the logging-out page appears, file installation stops, open content dialogs
			// are hidden and any standalone settings window is closed.
			fileInstallationService.Stop();

			contentDialogService.Hide(MainWindow);

			if (settingsDialog?.IsWindow == true)
			{
				settingsDialog.Close();
			}

			regionService.NavigateTo("LoggingOutView", "MainRegion");
		}

		public override void OnServerNotInComplianceError(NotInComplianceErrorEventArgs args)
		{
			base.OnServerNotInComplianceError(args);

			var parameters = new NavigationParameters();

			// The compliance message and server are handed to NotInComplianceErrorView.
			parameters.Add("message", args.ErrorMessage);
			parameters.Add("server", args.Server);

			regionService.NavigateTo("NotInComplianceErrorView", "MainRegion", parameters);
		}

		public override void OnServerReAuthCanceled(IServer server)
		{
			base.OnServerReAuthCanceled(server);

			var parameters = new NavigationParameters();

			// A cancelled reauth returns to the entitlements page of the same server.
			parameters.Add("server", server);

			regionService.NavigateTo("EntitlementsView", "MainRegion", parameters);
		}

		public override void OnServerRefreshed(IServer server)
		{
			base.OnServerRefreshed(server);

			// 'HasInvalidCredential' events may trigger server settings.
			if (regionService.IsActiveView("MainRegion", "ServerSettingsView"))
			{
				return;
			}

			// Unlike OnServerLoaded, this shows the refreshing page and passes no parameters.
			regionService.NavigateTo("RefreshingView", "MainRegion");
		}

		public override async void OnServerResetingDesktop(ResetDesktopRequestEventArgs args)
		{
			base.OnServerResetingDesktop(args);

			var dialog = contentDialogService.CreateReadableContentDialog(Properties.Resources.ResetDesktopConfirm_Text, Properties.Resources.ResetDesktopDescription_Text);
			dialog.PrimaryButtonText = Properties.Resources.OK_Text;
			dialog.CloseButtonText = Properties.Resources.Cancel_Text;
			dialog.DefaultButton = ContentDialogButton.Primary;

			// Same confirmation pattern as logoff: only OK sends the reset to the server.
			var ret = await ShowContentDialogAsync(dialog, false).ConfigureAwait(true);

			if (ret == ContentDialogResult.Primary)
			{
				args.Server.ResetDesktop(args.EntitlementId);
			}
		}

		public override async void OnServerRestartingDesktop(RestartDesktopRequestEventArgs args)
		{
			base.OnServerRestartingDesktop(args);

			var dialog = contentDialogService.CreateReadableContentDialog(Properties.Resources.RestartDesktopConfirm_Text, Properties.Resources.RestartDesktopDescription_Text);
			dialog.PrimaryButtonText = Properties.Resources.OK_Text;
			dialog.CloseButtonText = Properties.Resources.Cancel_Text;
			dialog.DefaultButton = ContentDialogButton.Primary;

			// Only OK sends the restart to the server.
			var ret = await ShowContentDialogAsync(dialog, false).ConfigureAwait(true);

			if (ret == ContentDialogResult.Primary)
			{
				args.Server.RestartDesktop(args.EntitlementId);
			}
		}

		public override void OnServerRestrictClientVersionWarn(ClientVersionWarningEventArgs args)
		{
			base.OnServerRestrictClientVersionWarn(args);

			// An empty or null warning sends no notification.
			if (!string.IsNullOrEmpty(args.Warning))
			{
				notificationService?.SendNotification(args.Title, args.Warning);
			}
		}

		public override void OnServerSettings(NavigationParameters parameters)
		{
			base.OnServerSettings(parameters);

			regionService.NavigateTo("ServerSettingsView", "MainRegion", parameters);
		}

		public override void OnServerShortcutsConfirm(IServer server)
		{
			base.OnServerShortcutsConfirm(server);

			// In the background no prompt appears and the server gets no answer about shortcut
			// installation.
			if (serverService.IsBackground)
			{
				logger.For().Debug("Ignore installing shortcuts due to the client is in background.");
			}
			else
			{
				// The prompt runs on the UI thread; a None result, such as a hidden dialog, sends
				// no answer, and otherwise the primary button means install.
				app.RunOnUIThread(async () =>
				{
					var ret = await ShowContentDialogAsync(new ShortcutInstallConfirmView()).ConfigureAwait(true);

					if (ret != ContentDialogResult.None)
					{
						server.UserConfirmedShortcutsInstall(ret == ContentDialogResult.Primary);
					}
				}, true);
			}
		}

		public override async void OnServerSwitchProtocol(SwitchProtocolEventArgs args)
		{
			base.OnServerSwitchProtocol(args);

			// The launch ends here: the list shows behind the prompt.
			OnSessionLaunchCancelled(args.Server);

			// The prompt gets the entitlement and its existing protocol so the user can choose how
			// to continue.
			var dialog = new SwitchProtocolView { DataContext = new SwitchProtocolViewModel(args.EntitlementId, args.ExistingProtocol, args.Server) };

			await ShowContentDialogAsync(dialog).ConfigureAwait(true);
		}

		public override async void OnServerTimeout(BrokerTimeoutEventArgs args)
		{
			base.OnServerTimeout(args);

			var server = args.Server;

			// The timeout dialog is awaited before the logout handling below; when policy
			// suppresses it, the handling runs at once.
			if (groupPolicies.DisableServerSessionTimeOutMessage != true)
			{
				await ShowContentDialogAsync(
						new BrokerSessionTimeoutView
						{
							DataContext = new BrokerSessionTimeoutViewModel(
										localizer, server.HasMeaningfulForeverSession, args.Message)
						}).ConfigureAwait(true);
			}
			else
			{
				logger.LogDebug("No server session time out message to pop up because the GPO DisableServerSessionTimeOutMessage is enabled.");
			}

			// Without a meaningful forever session the server is logged out and the logged-out
			// page is shown; with one, the login is kept and only the tray icon is hidden.
			if (!server.HasMeaningfulForeverSession)
			{
				regionService.NavigateTo("LoggedOutView", "MainRegion");
				serverService.LoggedOut(server);
			}
			else
			{
				logger.For().Debug("Don't log off from server as client has meaningful forever session running.");

				notificationService.HideIcon();
			}
		}

		public override async void OnServerTimeoutWarn(BrokerSessionTimeoutWarningEventArgs args)
		{
			// When policy disables timeout messages, the base handler is not called either; with
			// policy allowing, only a positive WarningTime shows the warning dialog.
			if (groupPolicies.DisableServerSessionTimeOutMessage != true)
			{
				base.OnServerTimeoutWarn(args);

				if (args.WarningTime > 0)
				{
					await ShowContentDialogAsync(
							new BrokerSessionTimeoutWarningView
							{
								DataContext = new BrokerSessionTimeoutWarningViewModel(localizer, args.WarningTime, args.WarningMessage)
							}).ConfigureAwait(true);
				}
			}
			else
			{
				logger.LogDebug("No server session time out warning to pop up because the GPO DisableServerSessionTimeOutMessage is enabled.");
			}
		}

		public override void OnServerUnlocking(IServer server)
		{
			base.OnServerUnlocking(server);

			// Open dialogs are hidden and the authenticating page is shown with only the server;
			// no endpoint is passed, unlike OnServerAuthenticating.
			contentDialogService.Hide(MainWindow);

			var parameters = new NavigationParameters();

			parameters.Add("server", server);

			regionService.NavigateTo("AuthenticatingView", "MainRegion", parameters);
		}

		public override async void OnServerWarning(ServerGeneralWarningEventArgs args)
		{
			base.OnServerWarning(args);

			var context = new ContentDialogContextView() { DataContext = new ContentDialogContextViewModel(groupPolicies, args.Message) };
			// The broker message is shown under a fixed warning title; nothing happens to the
			// server after the dialog closes.
			var dialog = contentDialogService.CreateReadableContentDialog(Properties.Resources.BrokerWarning_Title, context);
			dialog.PrimaryButtonText = Properties.Resources.OK_Text;
			dialog.DefaultButton = ContentDialogButton.Primary;

			await ShowContentDialogAsync(dialog).ConfigureAwait(true);
		}

		// General session event
		public override void OnSessionConnected(ISession session)
		{
			base.OnSessionConnected(session);

			// Sessions in prelaunch mode are not reported to the server service as connected.
			if (!session.InPrelaunchMode)
			{
				serverService.SessionConnected(session.Server);
			}
		}

		public override void OnSessionLaunchCancelled(IServer server)
		{
			base.OnSessionLaunchCancelled(server);

			var parameters = new NavigationParameters();

			parameters.Add("server", server);

			regionService.NavigateTo("EntitlementsView", "MainRegion", parameters);
		}

		public override void OnSessionLaunchFailed(LaunchFailedEventArgs args)
		{
			base.OnSessionLaunchFailed(args);

			var parameters = new NavigationParameters();

			parameters.Add("message", args.ErrorMessage);
			parameters.Add("server", args.Server);
			regionService.NavigateTo("LaunchFailedView", "MainRegion", parameters);
		}

		public override void OnSessionLaunching(SessionLaunchingEventArgs args)
		{
			base.OnSessionLaunching(args);

			// Open dialogs are hidden so the launching page is not covered; it gets the server and
			// the entitlement being launched.
			contentDialogService.Hide(MainWindow);

			var parameters = new NavigationParameters();
			parameters.Add("server", args.Server);
			parameters.Add("launchItem", args.Entitlement);

			regionService.NavigateTo("LaunchingView", "MainRegion", parameters);
		}

		// SC Events
		public override async void OnSmartCardRemoved(IServer server)
		{
			base.OnSmartCardRemoved(server);

			// The server is disconnected before the smart-card removal notice is shown, so the
			// disconnect does not wait for the user.
			server.Disconnect();

			await ShowContentDialogAsync(new SmartCardRemovalView()).ConfigureAwait(true);
		}
	}
}
