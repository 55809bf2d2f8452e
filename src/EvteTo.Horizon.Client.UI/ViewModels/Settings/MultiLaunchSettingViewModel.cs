/*
 * Lists the server's entitlements that allow multi-launch, each wrapped in an item that reads and
 * writes its on/off mode. A per-farm stored setting, when the entitlement has one, takes
 * precedence over the entitlement's own flag. Changes are written to both and saved through the
 * server preferences.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using Microsoft.Extensions.Localization;
using System.Linq;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
	public class MultiLaunchSettingViewModel : BindableBase
	{
		private IApplicationResources applicationResources;
		private IStringLocalizer localizer;
		private ObservableCollection<object> multiLaunchEntitlements;

		public Geometry Image => this.applicationResources.Lookup<Geometry>("MultiLaunchIcon/2px");
		public string Title => this.localizer["MultiLaunch.Text"];

		public ObservableCollection<object> MultiLaunchEntitlements
		{
			get
			{
				return this.multiLaunchEntitlements ?? (this.multiLaunchEntitlements = new ObservableCollection<object>());
			}
		}

		public MultiLaunchSettingViewModel(
			IApplicationResources applicationResources,
			IStringLocalizer localizer,
			IServer server,
			IPreference preference,
			IServerPreference serverPreference)
		{
			this.applicationResources = applicationResources;
			this.localizer = localizer;
			// Only entitlements with CanMultiLaunch get an item; the list is filled once, in the
			// constructor.
			foreach (IEntitlement entitlement in server.GetEntitlements().Where(item => item.CanMultiLaunch))
			{
				this.MultiLaunchEntitlements.Add(new MultiLaunchItemViewModel(entitlement, preference, serverPreference));
			}
		}
	}

	public class MultiLaunchItemViewModel : BindableBase
	{
		private IEntitlement entitlement;
		private string appPreferredIcon;
		/// <summary>
		/// Set only when the entitlement has a non-empty OriginId; otherwise null, and the mode
		/// comes from the entitlement alone.
		/// </summary>
		private ISessionPreference farmPrefs;
		private IServerPreference serverPrefs;
		private IPreference preference;

		public string Name => entitlement?.Name;

		public bool IsMultiLaunchModeOn
		{
			get
			{
				// A null result, either because there is no farm setting or because farm prefs are
				// absent, falls back to the entitlement's own flag.
				bool? val = farmPrefs?.GetMultiSessionEnabled(entitlement.Id);
				if (val == null)
					return entitlement.IsMultiLaunchMode;
				else
					return (bool)val;
			}
			set
			{
				// Updates the entitlement as well, so the fallback path reads the same value when
				// no farm setting exists.
				this.entitlement.IsMultiLaunchMode = value;
				farmPrefs?.SetMultiSessionEnabled(entitlement.Id, value);
				// Saving happens only when a farm setting was written; otherwise nothing is
				// persisted here.
				if (farmPrefs != null)
					preference.SaveServer(serverPrefs);
				this.RaisePropertyChanged("IsMultiLaunchModeOn");
			}
		}

		public bool IsMultiLaunchEnforcedOn
		{
			get
			{
				return entitlement.IsMultiLaunchEnforcedOn;
			}
		}

		public string Image
		{
			get
			{
				// Re-read on each access; if the file isn't on disk, a bundled default image path
				// is used instead.
				appPreferredIcon = entitlement.GetAppPreferredIcon();
				if (File.Exists(appPreferredIcon))
				{
					return appPreferredIcon;
				}
				else
				{
					return "/Assets/application.png";
				}
			}
		}

		public MultiLaunchItemViewModel(IEntitlement entitlement, IPreference preference, IServerPreference serverPreference)
		{
			this.entitlement = entitlement;
			this.preference = preference;
			this.serverPrefs = serverPreference;
			if (!string.IsNullOrEmpty(entitlement.OriginId))
			{
				farmPrefs = serverPreference.GetFarm(entitlement.OriginId);
			}
		}
	}
}
