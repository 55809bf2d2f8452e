/*
 * Backs the drive sharing settings page: the list of shared folders, the home folder switch,
 * removable storage access and a per-session view. The shared folder list lives in the
 * preference's SharingDirectories, and FolderItems rebuilds its display collection from it. Adding
 * or removing a folder updates both the collection and the preference, then pushes the directories
 * and the removable access flag to every server session. The home folder is handled through
 * IsShareHomeFolder, so the SharingHomeDirectory flag and the home entry in the list move
 * together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Remote.ViewModels.Settings;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class StorageSharingSettingViewModel : BindableBase
    {
        private readonly IContentDialogService contentDialogService;
        private readonly ILogger logger;
        private readonly IStringLocalizer localizer;
        private IPreference preference;
        private IApplicationResources applicationResources;
        private IGroupPolicies groupPolicies;
        private IServer server;
        private DelegateCommand addCommand;
        private DelegateCommand removeCommand;
        private ObservableCollection<Object> folderItems;
        private Object selectedItem;
        private bool isShareHomeFolder;
        private SessionSettingViewModel selectedSession;
        private int selectedTabIndex;
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                selectedTabIndex = value;
                // Raising Sessions on index 1 makes the binding read the getter again, which
                // rebuilds the session view models and reselects the first one.
                if (value == 1)
                {
                    RaisePropertyChanged("Sessions");
                }
            }
        }

        public Geometry Image
        {
            get { return applicationResources.Lookup<Geometry>("ShareIcon/2px"); }
        }

        public IPreference Preference
        {
            get { return preference; }
        }
        public string HomePath
        {
            // Joins the two variables, e.g. C: and \Users\name give C:\Users\name; a variable that
            // is not set is left in the text unexpanded.
            get { return Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"); }
        }
        public ImageSource HomeIcon
        {
            get { return ImageUtils.GetFolderIconImageSource(HomePath); }
        }
        public string ShareLocalFilesPath
        {
            get { return Resources.DriveSharing_ShareLocalFiles + " " + HomePath; }
        }

        private IEnumerable<ISession> MeaningfulSessions
        {
            get
            {
                return server.Sessions.Where(s => !s.IsCollaboration && !s.InPrelaunchMode && s.HasRemotableContent);
            }
        }
        public List<SessionSettingViewModel> Sessions
        {
            get
            {
                List<SessionSettingViewModel> sessions = new List<SessionSettingViewModel>();
                // Desktops sort first because false orders before true.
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
                value?.LoadingDrivesCommand.Execute();
                SetProperty(ref selectedSession, value);
            }
        }

        public ObservableCollection<Object> FolderItems
        {
            get
            {
                // The same collection instance is cleared and refilled on each read rather than
                // replaced, so a view holding it sees the reset and the new items.
                folderItems?.Clear();
                if (folderItems == null)
                {
                    folderItems = new ObservableCollection<Object>();
                }
                // folderItems is created here, and getFolder, addFolder and removeFolder work on
                // it, so this getter must have been read before they run.
                foreach (string sharedFolder in Preference.SharingDirectories.ToList())
                {
                    ImageSource folderIcon = ImageUtils.GetFolderIconImageSource(sharedFolder);
                    folderItems.Add(new StorageDriveSharingItem
                    {
                        Icon = folderIcon,
                        FolderPath = sharedFolder
                    });
                }
                return folderItems;
            }
        }
        public Object SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

        public DelegateCommand AddCommand
        {
            get { return addCommand ?? (addCommand = new DelegateCommand(addSharingFolder)); }
        }
        /// <summary>
        /// The dialog is disposed when the method returns; cancelling leaves everything unchanged.
        /// </summary>
        private void addSharingFolder()
        {
            using var dlg = new FolderBrowserDialog();
            var result = dlg.ShowDialog();
            if (result != DialogResult.OK)
            {
                return;
            }

            // Picking the home folder goes through IsShareHomeFolder, so SharingHomeDirectory is
            // set along with the list entry instead of the home folder being added as a plain
            // folder.
            if (dlg.SelectedPath == HomePath)
            {
                IsShareHomeFolder = true;
                return;
            }

            // A path already in the list is ignored, so duplicates are not added.
            var folderItem = getFolder(dlg.SelectedPath);
            if (folderItem == null)
            {
                addFolder(dlg.SelectedPath);
            }
        }
        private void addFolder(string folderPath)
        {
            ImageSource icon = ImageUtils.GetFolderIconImageSource(folderPath);
            folderItems.Add(new StorageDriveSharingItem
            {
                Icon = icon,
                FolderPath = folderPath
            });
            // SharingDirectories is copied, extended and assigned back as a new list rather than
            // changed in place.
            List<string> items = Preference.SharingDirectories.ToList();
            items.Add(folderPath);
            Preference.SharingDirectories = items;
            // Every session in server.Sessions gets the new setting, not only the ones shown in
            // Sessions.
            applySharingItems();
        }

        public DelegateCommand RemoveCommand
        {
            get { return removeCommand ?? (removeCommand = new DelegateCommand(removeSelectedFolder)); }
        }
        private void removeSelectedFolder()
        {
            StorageDriveSharingItem selectedFolder = (StorageDriveSharingItem)SelectedItem;
            // Removing the home entry clears the switch, which in turn removes the folder from the
            // list and the preference.
            if (selectedFolder?.FolderPath == HomePath)
            {
                IsShareHomeFolder = false;
                return;
            }

            removeFolder(selectedFolder?.FolderPath);
        }

        private void removeFolder(string folderPath)
        {
            var folderItem = getFolder(folderPath);
            if (folderItem != null)
            {
                folderItems.Remove(folderItem);
            }
            List<string> items = Preference.SharingDirectories.ToList();
            // List.Remove drops only the first match and does nothing when the path is absent; the
            // preference is written and the sessions updated either way.
            items.Remove(folderPath);
            Preference.SharingDirectories = items;
            applySharingItems();
        }

        private void applySharingItems()
        {
            foreach (var session in server.Sessions)
            {
                session.ApplyFolderRedirectionSetting(preference.SharingAccessRemovable, preference.SharingDirectories.ToList());
            }
        }

        public bool IsShareHomeFolder
        {
            // Reads the preference, not isShareHomeFolder; the field only lets SetProperty decide
            // whether a change is raised.
            get { return Preference.SharingHomeDirectory; }
            set
            {
                Preference.SharingHomeDirectory = value;
                SetProperty(ref isShareHomeFolder, value);
                // The getFolder checks keep the switch and the list in step: turning it on when
                // the home entry already exists, or off when it is missing, changes only the flag.
                if (value && getFolder(HomePath) == null)
                {
                    addFolder(HomePath);
                }
                else if (!value && getFolder(HomePath) != null)
                {
                    removeFolder(HomePath);
                }
            }
        }

        private StorageDriveSharingItem getFolder(string path)
        {
            // Paths are compared with exact, case-sensitive string equality.
            foreach (StorageDriveSharingItem item in folderItems)
            {
                if (item.FolderPath == path)
                {
                    return item;
                }
            }
            return null;
        }

        public bool IsSharingAccessRemovable
        {
            get { return Preference.SharingAccessRemovable; }
            set
            {
                // The flag is stored first so that applySharingItems sends the new value to each
                // session.
                Preference.SharingAccessRemovable = value;
                applySharingItems();
            }
        }
        public string Title { get; } = Resources.StorageDrive_Text;

        public StorageSharingSettingViewModel(IPreference preference,
                                              IApplicationResources applicationResources,
                                              IServer server,
                                              IGroupPolicies groupPolicies,
                                              IContentDialogService contentDialogService,
                                              ILogger logger,
                                              IStringLocalizer localizer)
        {
            this.preference = preference;
            this.applicationResources = applicationResources;
            this.groupPolicies = groupPolicies;
            this.contentDialogService = contentDialogService;
            this.logger = logger;
            this.localizer = localizer;
            this.server = server;
            // Seeds the backing field so the first SetProperty compares against the stored value.
            this.isShareHomeFolder = preference.SharingHomeDirectory;
        }
    }

    /// <summary>
    /// One row of the shared folder list: the folder path and the icon shown beside it.
    /// </summary>
    public class StorageDriveSharingItem 
    {
        public ImageSource Icon { get; set; }
        public string FolderPath { get; set; }
    }
}
