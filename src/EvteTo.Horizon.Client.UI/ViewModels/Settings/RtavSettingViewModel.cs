/*
 * Drives the webcam, microphone and speaker choice page. Each device list is built once from the
 * services with pseudo-entries in front: "All" for webcams, All and Default for microphones,
 * Default and All for speakers. The constructor then picks each current choice by matching the
 * service's saved preference against those lists. Setters write the choice back to the services
 * only while a real device exists; when none exists, a placeholder entry is shown and nothing is
 * saved. Bluetooth settings let a group policy override the user preference.
 */
using Microsoft.Extensions.Localization;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Infra;
using EvteTo.Horizon.Client.Models;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
	public class RtavSettingViewModel : BindableBase
	{
		private const string DeviceIdAll = "All";
		private const string MicrophoneStr = "microphone";

		private IPreference preference;
		private IGroupPolicies groupPolicies;
		private IApplicationResources applicationResources;
		private IStringLocalizer localizer;

		private IRtavService rtavService;
		private IAudioOutService audioOutService;

		private bool webcamAvailable;
		private IList<IRtavDeviceInfo> webcamList;
		private IRtavDeviceInfo preferredWebcam;

		private bool microphoneAvailable;
		private IList<IRtavDeviceInfo> microphoneList;
		private IRtavDeviceInfo preferredMicrophone;

		private bool audioOutDeviceAvailable;
		private IList<IAudioOutDeviceInfo> audioOutDeviceList;
		private IAudioOutDeviceInfo preferredAudioOutDevice;

		private bool preferredDeviceChanged;

		public IPreference Preference
		{
			get
			{
				return this.preference;
			}
		}

		public IGroupPolicies GroupPolicies
		{
			get
			{
				return this.groupPolicies;
			}
		}

		private void InitWebcamRelatedInfo()
		{
			if (this.WebcamList?.Count > 0)
			{
				this.WebcamAvailable = true;
				// Index 0 is the "All" pseudo-entry, so with no saved webcam the page shows All;
				// the setter maps All back to null, keeping the round trip consistent.
				this.preferredWebcam = WebcamList[0];
				if (rtavService.PreferredWebcam is not null)
				{
					foreach (var device in this.WebcamList)
					{
						// Matched by Id, because the service's object need not be the same
						// instance as the list entry.
						if (device.Id == rtavService.PreferredWebcam.Id)
						{
							preferredWebcam = device;
							break;
						}
					}
				}
			}
			else
			{
				this.WebcamAvailable = false;
				// Adding the placeholder makes the list non-empty, so later reads of WebcamList
				// return it instead of rebuilding.
				this.preferredWebcam = rtavService.NoInstalledWebcamDevice;
				this.WebcamList.Add(this.preferredWebcam);
			}
		}

		private void InitMicrophoneRelatedInfo()
		{
			if (this.MicrophoneList?.Count > 0)
			{
				this.MicrophoneAvailable = true;
				var preferred = this.rtavService.PreferredMicrophone;
				if (preferred == null)
				{
					this.preferredMicrophone = MicrophoneList[0];
				}
				else
				{
					// First pass matches on a non-null Id only.
					this.preferredMicrophone = MicrophoneList.FirstOrDefault(d => d.Id != null && d.Id == preferred.Id);
					if (this.preferredMicrophone == null)
					{
						// Second pass also accepts entries whose Id equals the saved one including
						// both null, but then MicrophoneOption must agree too; if neither pass
						// finds a match, the first entry (All) is used.
						this.preferredMicrophone = MicrophoneList.FirstOrDefault(d => d.Id == preferred.Id && d.MicrophoneOption == preferred.MicrophoneOption);
						if (this.preferredMicrophone == null)
						{
							this.preferredMicrophone = MicrophoneList[0];
						}
					}
				}
			}
			else
			{
				this.MicrophoneAvailable = false;
				this.preferredMicrophone = rtavService.NoInstalledMicrophoneDevice;
				this.MicrophoneList.Add(this.preferredMicrophone);
			}
		}

		private void InitAudioOutRelatedInfo()
		{
			// Entries 0 and 1 are always Default and All, so more than two means at least one real
			// speaker, e.g. Count 3 is one device.
			if (this.AudioOutDeviceList?.Count > 2)
			{
				this.AudioOutDeviceAvailable = true;
				if (this.audioOutService.DeviceSelectOption == AudioOutDeviceSelectOption.DefaultDevice)
				{
					this.preferredAudioOutDevice = this.AudioOutDeviceList[0];
				}
				else if (this.audioOutService.DeviceSelectOption == AudioOutDeviceSelectOption.AllDevice)
				{
					this.preferredAudioOutDevice = this.AudioOutDeviceList[1];
				}
				else
				{
					// Custom mode: the first list device whose Description matches any saved
					// preferred device wins; without a match it falls back to Default.
					foreach (var device in this.AudioOutDeviceList)
					{
						foreach (var preferred in this.audioOutService.PreferredDeviceList)
						{
							if (preferred.Description == device.Description)
							{
								this.preferredAudioOutDevice = device;
								return;
							}
						}
					}
					this.preferredAudioOutDevice = this.AudioOutDeviceList[0];
					return;
				}
			}
			else
			{
				this.AudioOutDeviceAvailable = false;
				// With no real speakers, only the two pseudo-entries exist, and the saved option
				// still picks between them.
				this.preferredAudioOutDevice = (this.audioOutService.DeviceSelectOption == AudioOutDeviceSelectOption.AllDevice
					? this.AudioOutDeviceList[1] : this.AudioOutDeviceList[0]);
			}
		}

		public Geometry Image => this.applicationResources.Lookup<Geometry>("VideoCameraIcon/2px");

		public string PreferredWebcamTitle => string.Format(localizer["RtavPreferredDeviceTitle.Format"],
			localizer["RtavWebcamStr.Text"]);

		public string PreferredMicrophoneTitle => string.Format(localizer["RtavPreferredDeviceTitle.Format"],
			localizer["RtavMicrophoneStr.Text"]);

		public IList<IRtavDeviceInfo> WebcamList
		{
			get
			{
				// A non-empty list is cached; an empty one is rebuilt from the service on each
				// read.
				if (this.webcamList?.Count > 0)
				{
					return this.webcamList;
				}

				if (this.webcamList == null)
				{
					this.webcamList = new List<IRtavDeviceInfo>();
				}

				if (this.rtavService.WebcamList?.Count > 0)
				{
					// The "All" entry reuses the speaker "All" caption as its text.
					this.webcamList.Add(new RtavDeviceInfo(DeviceIdAll, localizer["AudioOutDeviceAll.Text"]));
					foreach (var webcam in this.rtavService.WebcamList)
					{
						this.webcamList.Add(webcam);
					}
				}

				return this.webcamList;
			}
		}

		public IRtavDeviceInfo PreferredWebcam
		{
			get
			{
				return this.preferredWebcam;
			}
			set
			{
				this.SetProperty(ref this.preferredWebcam, value);
				// With no webcam present only the placeholder is selectable, so nothing is sent to
				// the service.
				if (this.WebcamAvailable)
				{
					if (value.Id == DeviceIdAll)
					{
						this.rtavService.PreferredWebcam = null;
					}
					else
					{
						this.rtavService.PreferredWebcam = value;
					}
				}
			}
		}

		public bool WebcamAvailable
		{
			get
			{
				return this.webcamAvailable;
			}
			private set
			{
				this.SetProperty(ref this.webcamAvailable, value);
			}
		}

		public IList<IRtavDeviceInfo> MicrophoneList
		{
			get
			{
				if (this.microphoneList?.Count > 0)
				{
					return this.microphoneList;
				}

				if (this.microphoneList == null)
				{
					this.microphoneList = new List<IRtavDeviceInfo>();
				}

				if (this.rtavService.MicrophoneList?.Count > 0)
				{
					this.microphoneList.Add(this.rtavService.AllMicrophoneDevice);
					this.microphoneList.Add(this.rtavService.DefaultMicrophoneDevice);
					foreach (var microphone in this.rtavService.MicrophoneList)
					{
						this.microphoneList.Add(microphone);
					}
				}

				return this.microphoneList;
			}
		}

		public IRtavDeviceInfo PreferredMicrophone
		{
			get
			{
				return this.preferredMicrophone;
			}
			set
			{
				this.SetProperty(ref this.preferredMicrophone, value);
				if (this.MicrophoneAvailable)
				{
					this.rtavService.PreferredMicrophone = value;
				}
			}
		}

		public bool MicrophoneAvailable
		{
			get
			{
				return this.microphoneAvailable;
			}
			private set
			{
				this.SetProperty(ref this.microphoneAvailable, value);
			}
		}

		public IList<IAudioOutDeviceInfo> AudioOutDeviceList
		{
			get
			{
				// After first creation the list always holds the two pseudo-entries, so this
				// cached path is taken from then on.
				if (this.audioOutDeviceList?.Count > 0)
				{
					return this.audioOutDeviceList;
				}

				if (this.audioOutDeviceList == null)
				{
					this.audioOutDeviceList = new List<IAudioOutDeviceInfo>();
					this.audioOutDeviceList.Add(this.audioOutService.DefaultDevice);
					this.audioOutDeviceList.Add(this.audioOutService.AllDevice);
				}

				var audioOutDeviceList = this.audioOutService.DeviceList;
				if (audioOutDeviceList?.Count > 0)
				{
					foreach (var audioOutDevice in audioOutDeviceList)
					{
						this.audioOutDeviceList.Add(audioOutDevice);
					}
				}

				return this.audioOutDeviceList;
			}
		}

		public IAudioOutDeviceInfo PreferredAudioOutDevice
		{
			get
			{
				return this.preferredAudioOutDevice;
			}
			set
			{
				// Computed before SetProperty, because afterwards the field already equals value.
				// This is a reference comparison.
				this.PreferredDeviceChanged = this.preferredAudioOutDevice != value;
				this.SetProperty(ref this.preferredAudioOutDevice, value);
				if (this.AudioOutDeviceAvailable)
				{
					if (value.Equals(this.audioOutService.DefaultDevice))
					{
						this.audioOutService.PreferredDeviceList = null;
						this.audioOutService.DeviceSelectOption = AudioOutDeviceSelectOption.DefaultDevice;
					}
					else if (value.Equals(this.audioOutService.AllDevice))
					{
						// All stores the service's full current device list as the preferred
						// devices.
						this.audioOutService.PreferredDeviceList = this.audioOutService.DeviceList;
						this.audioOutService.DeviceSelectOption = AudioOutDeviceSelectOption.AllDevice;
					}
					else
					{
						// Any other choice becomes a one-item preferred list in Custom mode.
						IList<IAudioOutDeviceInfo> list = new List<IAudioOutDeviceInfo>();
						list.Add(value);
						this.audioOutService.PreferredDeviceList = list;
						this.audioOutService.DeviceSelectOption = AudioOutDeviceSelectOption.Custom;
					}
				}
			}
		}

		public bool AudioOutDeviceAvailable
		{
			get
			{
				return this.audioOutDeviceAvailable;
			}
			private set
			{
				this.SetProperty(ref this.audioOutDeviceAvailable, value);
			}
		}

		public bool PreferredDeviceChanged
		{
			get
			{
				return this.preferredDeviceChanged;
			}
			set
			{
				this.SetProperty(ref this.preferredDeviceChanged, value);
			}
		}

		public string Title { get; } = Properties.Resources.Rtav_Title;

		public RtavSettingViewModel(
			IApplicationResources applicationResources,
			IStringLocalizer localizer,
			IRtavService rtavService,
			IAudioOutService audioOutService,
			IPreference preference,
			IGroupPolicies groupPolicies)
		{
			this.applicationResources = applicationResources;
			this.localizer = localizer;
			this.rtavService = rtavService;
			this.audioOutService = audioOutService;
			this.preference = preference;
			this.groupPolicies = groupPolicies;

			// Order doesn't matter between the three, but each must run after the services are
			// assigned, because the list getters read them.
			InitWebcamRelatedInfo();
			InitMicrophoneRelatedInfo();
			InitAudioOutRelatedInfo();
		}

		public bool BluetoothVisibility
		{
			get => !OSVersionHelper.IsWindowsServer2012R2;
		}

		public bool ShowBluetoothInDesktopToolbarMenuIsEnabled
		{
			// The user can change the setting only when no group policy value is set.
			get => groupPolicies.ShowBluetoothIcon == null;
		}

		public bool ShowBluetoothInDesktopToolbarMenuIsOn
		{
			get
			{
				bool? val = this.groupPolicies.ShowBluetoothIcon;
				if (val == null)
				{
					return this.Preference.ShowBluetoothIcon;
				}
				else
				{
					return val.GetValueOrDefault();
				}
			}
			set
			{
				// While a policy is set, assignments are ignored and the getter keeps returning
				// the policy value.
				if (this.groupPolicies.ShowBluetoothIcon == null)
				{
					this.Preference.ShowBluetoothIcon = value;
					this.RaisePropertyChanged("ShowBluetoothInDesktopToolbarMenuIsOn");
				}
			}
		}
	}
}
