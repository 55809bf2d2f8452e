/*
 * Binds the location-sharing switch to the stored preference and pushes each change to all current
 * sessions. The setting is offered only when the OS is not Windows Server 2012 R2.
 */
using Prism.Mvvm;
using System.Windows.Media;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
	public class GeolocationSharingSettingViewModel : BindableBase
	{
		private IPreference preference;
		private IApplicationResources applicationResources;
		private IServer server;

		public Geometry Image => this.applicationResources.Lookup<Geometry>("LocationIcon/2px");

		public IPreference Preference
		{
			get => this.preference;
		}

		public bool GeoSharingAllowed
		{
			get
			{
				return this.preference.GeoSharingAllowed;
			}

			set
			{
				// Only a real change is saved and sent, so setting the same value again doesn't
				// notify the sessions.
				if (value != this.preference.GeoSharingAllowed)
				{
					this.preference.GeoSharingAllowed = value;
					// Sessions opened later aren't touched here; only those listed right now get
					// the new value.
					foreach (var session in this.server?.Sessions)
					{
						session.SetGeolocationRedirectionEnabled(value);
					}
				}
			}
		}

		public string Title { get; } = Properties.Resources.Geolocation_Title;

		public bool IsLocationSettingAvailable { get; } = !OSVersionHelper.IsWindowsServer2012R2;

		public GeolocationSharingSettingViewModel(
			IPreference preference,
			IApplicationResources applicationResources,
			IServer server)
		{
			this.preference = preference;
			this.applicationResources = applicationResources;
			this.server = server;
		}
	}
}
