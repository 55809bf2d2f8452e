using System;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Control.Misc;
using EvteTo.Horizon.Client.Control.Helpers;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.SystemInformation;
using EvteTo.Horizon.Client.SDK;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.UI.Common;
using EvteTo.Horizon.Client.UI.ViewModels.Settings;
using EvteTo.Horizon.Client.Extensions;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class AboutViewModel : BindableBase, INavigationAware, IDialogAware
    {
        private readonly IApplication app;
        private ILogger logger;
        private DelegateCommand goBackCommand;
        private DelegateCommand collectSupportDataCommand;
        private object selectedItem;
        private IRegionNavigationJournal journal;
        private IServerService serverService;
        private IClientService clientService;
        private IApplicationCommands applicationCommands;
        private string hostName;
        private string hostOSVersion;
        private string copyrightPart1;
        private string supportText;
        /// <summary>
        /// Holds the one AboutSettingViewModel that the constructor adds and selects.
        /// </summary>
        public ObservableCollection<object> SettingItems { get; } = new ObservableCollection<object>();
        private bool dialogMode;

        public event Action<IDialogResult> RequestClose;
        /// <summary>
        /// True from OnDialogOpened until OnDialogClosed, so the view can tell dialog use apart
        /// from page navigation.
        /// </summary>
        public bool DialogMode
        {
            get { return dialogMode; }
            set { SetProperty(ref dialogMode, value); }
        }
        public object SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }
        public string MarketVersion
        {
            get { return clientService.MarketVersion; }
        }
        public string ProductBuild
        {
            get { return clientService.ProductBuild; }
        }
        public string LogFile
        {
            get { return app.LogFile; }
        }
        public string HostName
        {
            get
            {
                // Unsafe is needed because the buffer is pinned with fixed and handed to the Win32
                // call as a raw pointer.
                unsafe
                {
                    // The name is resolved once and then served from the hostName field.
                    if (hostName == null)
                    {
                        // nSize goes in as the buffer capacity in characters and comes back from
                        // the API as the length it wrote.
                        uint nSize = 1024;
                        char[] domain = new char[nSize];
                        fixed (char* p = domain)
                        {
                            PWSTR lpBuffer = new PWSTR(p);
                            if (PInvoke.GetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNameDnsFullyQualified, lpBuffer, ref nSize))
                            {
                                // Only the first DNS label is kept, so a fully qualified name such
                                // as pc01.corp.local becomes pc01.
                                hostName = lpBuffer.ToString().Split('.')[0];
                            }
                            else
                            {
                                // If the API call fails, the lower-cased NetBIOS machine name is
                                // used instead.
                                hostName = Environment.MachineName.ToLower();
                            }
                        }
                    }
                    return hostName;
                }
            }
        }
        public string HostOSVersion
        {
            get
            {
                // The built string always contains at least the version, so this branch runs only
                // on the first read.
                if (String.IsNullOrEmpty(hostOSVersion))
                {
                    var version = Environment.OSVersion.Version;
                    // A revision of 0 is filled in from the registry's UBR value, so 10.0.19045.0
                    // with UBR 3803 becomes 10.0.19045.3803.
                    if (version.Revision == 0)
                    {
                        var subKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");
                        // A missing key gives null and leaves the version alone; a missing UBR
                        // value gives the default 0, which keeps the revision at 0.
                        var ubr = (int?)subKey?.GetValue("UBR", 0);
                        if (ubr.HasValue)
                        {
                            version = new Version(version.Major, version.Minor, version.Build, ubr.Value);
                        }
                        subKey?.Close();
                    }
                    // With no caption, the text starts with a space followed by the version.
                    hostOSVersion = $"{HostInfo.Caption ?? ""} {version}";
                }
                return hostOSVersion;
            }
        }
        public string SupportText => supportText;
        /// <summary>
        /// Hides the support section whenever the injected support text is null or empty.
        /// </summary>
        public bool IsSupportInfomationVisible => !string.IsNullOrEmpty( SupportText );
        public string CopyrightPart1
        {
            get { return copyrightPart1 ?? (copyrightPart1 = string.Format(Properties.Resources.CopyrightPart1_Format_Text, clientService.CopyrightYears)); }
        }
        public string PatentUri
        {
            get { return @"https://www.vendor.example/go/patents"; }
        }
        public DelegateCommand GoBackCommand
        {
            // Uses the journal captured in OnNavigatedTo, so it needs a prior navigation to this
            // page.
            get { return goBackCommand ?? (goBackCommand = new DelegateCommand(() => { journal.GoBack(); })); }
        }
        public DelegateCommand CollectSupportDataCommand
        {
            get
            {
                return collectSupportDataCommand ?? (collectSupportDataCommand = new DelegateCommand(
                    () =>
                    {
                        // The script is looked for under DCT in the application base folder.
                        var file = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, @"DCT\support.bat");
                        if (File.Exists(file))
                        {
                            file.LaunchApp();
                        }
                        else
                        {
                            // A missing script is only logged; nothing is launched and no
                            // exception is raised.
                            logger?.LogError(@"File does not exist: " + file);
                        }
                    }));
            }
        }

        public IApplicationCommands ApplicationCommands
        {
            get { return applicationCommands; }
        }
        public string Title => Properties.Resources.ApplicationName;
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // ??= keeps the journal from the first navigation and ignores later ones.
            journal ??= navigationContext.NavigationService.Journal;
        }
        public bool CanCloseDialog()
        {
            return true;
        }
        public void OnDialogClosed()
        {
            DialogMode = false;
        }
        public void OnDialogOpened(IDialogParameters parameters)
        {
            DialogMode = true;
        }
        public AboutViewModel(IApplication app, IServerService serverService, IClientService clientService, IApplicationResources applicationResources, ISupportInformation supportInformation, IApplicationCommands applicationCommands)
        {
            this.app = app;
            logger = app.GetLogger<AboutViewModel>();
            this.clientService = clientService;
            this.serverService = serverService;
            this.supportText = supportInformation.SupportText;
            this.applicationCommands = applicationCommands;

            // Adds the single settings entry and selects it, so the list opens with that entry
            // already chosen.
            AboutSettingViewModel item = new AboutSettingViewModel( applicationResources );
            SettingItems.Add( item );
            SelectedItem = item;
        }
    }
}
