/*
 * Backs a settings page for the folders shared with remote sessions. The folder list shown on the
 * page and Preference.SharingDirectories are kept in step: each add or remove updates both. The
 * home folder is a special entry whose presence follows the SharingHomeDirectory flag, so picking
 * or removing it goes through IsShareHomeFolder. Apply sends the saved directory list to every
 * open session. FolderItems must be read before the add, remove and lookup helpers run, because
 * they use the backing list directly.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Infra;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
	public class DriveSharingSettingViewModel : BindableBase
	{
		private readonly IStringLocalizer localizer;
		private readonly ILogger logger;

		private IPreference preference;
		private IApplicationResources applicationResources;
		private IServer server;

		private DelegateCommand addCommand;
		private DelegateCommand removeCommand;
		private DelegateCommand applyCommand;
		/// <summary>
		/// Built on first read of FolderItems and left null until then; addFolder, removeFolder and
		/// getFolder all depend on it existing.
		/// </summary>
		private ObservableCollection<object> folderItems;
		private SharingItem selectedItem;
		private bool isShareHomeFolder;
		/// <summary>
		/// Captured once in the constructor, so Apply always sends the removable-access value as it
		/// was when the page was opened.
		/// </summary>
		private bool oldSharingAccessRemovable;

		public Geometry Image => this.applicationResources.Lookup<Geometry>("ShareIcon/2px");

		public IPreference Preference
		{
			get
			{
				return this.preference;
			}
		}

		/// <summary>
		/// Joins two environment variables with no separator, e.g. "C:" and "\Users\me" give
		/// "C:\Users\me". Paths are compared with this string exactly, so a differently cased path
		/// counts as another folder.
		/// </summary>
		public string HomePath => Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");

		public ImageSource HomeIcon => ImageUtils.GetFolderIconImageSource(this.HomePath);

		public string ShareLocalFilesPath
		{
			get
			{
				return Properties.Resources.DriveSharing_ShareLocalFiles + " " + this.HomePath;
			}
		}

		public ObservableCollection<object> FolderItems
		{
			get
			{
				if (this.folderItems == null)
				{
					this.folderItems = new ObservableCollection<object>();
					// ToList snapshots the preference so the loop doesn't enumerate the live
					// setting.
					foreach (string item in this.Preference.SharingDirectories.ToList())
					{
						var icon = ImageUtils.GetFolderIconImageSource(item);
						if (icon == null)
						{
							// A missing icon is only logged; the entry is still added with a null
							// Icon.
							this.logger.For().Error("ImageSource of icon {FolderName} is null", item);
						}

						this.folderItems.Add(new SharingItem()
						{
							Icon = icon,
							FolderPath = item
						});
					}
				}
				return this.folderItems;
			}
		}

		public SharingItem SelectedItem
		{
			get
			{
				return this.selectedItem;
			}
			set
			{
				this.SetProperty(ref this.selectedItem, value);
			}
		}

		public DelegateCommand AddCommand
		{
			get
			{
				return this.addCommand ?? (this.addCommand = new DelegateCommand(this.addSharingFolder));
			}
		}

		private void addSharingFolder()
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Choosing the home folder sets the flag instead, and the flag's setter adds the
				// list entry, so the two can't drift apart.
				if (folderBrowserDialog.SelectedPath == this.HomePath)
				{
					this.IsShareHomeFolder = true;
					return;
				}

				// Skips a folder that is already listed, so duplicates never reach the preference.
				if (this.getFolder(folderBrowserDialog.SelectedPath) == null)
				{
					this.addFolder(folderBrowserDialog.SelectedPath);
				}
			}
		}

		private void addFolder(string folderPath)
		{
			var icon = ImageUtils.GetFolderIconImageSource(folderPath);
			if (icon == null)
			{
				logger.For().Error("ImageSource of icon {FolderName} is null", folderPath);
			}

			this.folderItems.Add(new SharingItem()
			{
				Icon = icon,
				FolderPath = folderPath
			});
			// Copies the list, appends and assigns it back rather than changing it in place, so
			// the preference setter runs and can store the change.
			List<string> list = this.Preference.SharingDirectories.ToList();
			list.Add(folderPath);
			this.Preference.SharingDirectories = list;
		}

		public DelegateCommand RemoveCommand
		{
			get
			{
				return this.removeCommand ?? (this.removeCommand = new DelegateCommand(this.removeSelectedFolder));
			}
		}

		private void removeSelectedFolder()
		{
			SharingItem item = this.SelectedItem;
			// With nothing selected, item is null and removeFolder is called with a null path.
			if (item?.FolderPath == this.HomePath)
			{
				this.IsShareHomeFolder = false;
				return;
			}

			this.removeFolder(item?.FolderPath);
		}

		private void removeFolder(string folderPath)
		{
			SharingItem item = this.getFolder(folderPath);
			if (item != null)
			{
				this.folderItems.Remove(item);
			}
			// The preference is rewritten even when no list entry matched.
			List<string> list = this.Preference.SharingDirectories.ToList();
			list.Remove(folderPath);
			this.Preference.SharingDirectories = list;
		}

		public DelegateCommand ApplyCommand
		{
			get
			{
				return this.applyCommand ?? (this.applyCommand = new DelegateCommand(this.applySharingItems));
			}
		}

		private void applySharingItems()
		{
			foreach (ISession session in this.server.Sessions)
			{
				// Each session gets its own copy of the directory list.
				session.ApplyFolderRedirectionSetting(this.oldSharingAccessRemovable, this.preference.SharingDirectories.ToList());
			}
		}

		public bool IsShareHomeFolder
		{
			get
			{
				// Reads the preference, not the backing field, so the value reflects the stored
				// setting.
				return this.Preference.SharingHomeDirectory;
			}
			set
			{
				this.Preference.SharingHomeDirectory = value;
				// The backing field may already hold the new value while the preference differed,
				// so the change event is raised again explicitly at the end.
				this.SetProperty(ref this.isShareHomeFolder, value);
				// Adds or removes the home entry only when the list disagrees with the flag, which
				// also keeps the setter from adding the folder twice.
				if (value && this.getFolder(this.HomePath) == null)
				{
					this.addFolder(this.HomePath);
				}
				else if (!value && this.getFolder(this.HomePath) != null)
				{
					this.removeFolder(this.HomePath);
				}
				this.RaisePropertyChanged("IsShareHomeFolder");
			}
		}

		private SharingItem getFolder(string path)
		{
			// Linear search by exact string match; returns the first hit or null.
			foreach (SharingItem item in this.folderItems)
			{
				if (item.FolderPath == path)
				{
					return item;
				}
			}
			return null;
		}

		public string Title { get; } = Properties.Resources.StorageDrive_Text;

		public DriveSharingSettingViewModel(
			IPreference preference,
			IApplicationResources applicationResources,
			IServer server,
			IStringLocalizer localizer,
			ILogger logger)
		{
			this.preference = preference;
			this.oldSharingAccessRemovable = preference.SharingAccessRemovable;
			this.applicationResources = applicationResources;
			this.server = server;
			this.localizer = localizer;
			this.logger = logger;
		}
	}

	public class SharingItem
	{
		public ImageSource Icon { get; set; }
		public string FolderPath { get; set; }
	}
}
