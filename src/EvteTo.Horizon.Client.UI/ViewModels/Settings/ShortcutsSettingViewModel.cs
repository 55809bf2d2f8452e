/*
 * Backs the shortcuts settings page with one switch for installing shortcuts automatically; its
 * value and whether it can be edited come from the server's Ws1 mode, group policy and the server
 * preference.
 */
using System.Windows.Media;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.UI.Properties;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class ShortcutsSettingViewModel : BindableBase
    {
        private readonly IApplicationResources applicationResources;
        private readonly IGroupPolicies groupPolicies;
        private readonly IServer server;
        private readonly IServerPreference serverPreference;

        public string Title { get; } = Resources.Shortcuts_Text;

        /// <summary>
        /// Editable only when no policy is set and the server is not in Ws1 mode.
        /// </summary>
        public bool AllowChangeShortcutsInstall => !(groupPolicies.AutoInstallShortcuts.HasValue || server.IsWs1Mode);

        public bool AutoInstallShortcutsEnabled
        {
            // Ws1 mode always shows false; otherwise a policy value wins over the preference, e.g.
            // policy unset and preference true gives true.
            get => !server.IsWs1Mode
                ? groupPolicies.AutoInstallShortcuts ?? serverPreference.InstallShortcutEnabled
                : false;
            set
            {
                // When the switch is locked by policy or Ws1 mode, the assignment is ignored and
                // the preference is left unchanged.
                if (AllowChangeShortcutsInstall)
                {
                    serverPreference.InstallShortcutEnabled = value;
                }
            }
        }
        public Geometry Image
        {
            get { return applicationResources.Lookup<Geometry>("ForwardIcon/2px"); }
        }

        public ShortcutsSettingViewModel(IApplicationResources applicationResources,
                                IGroupPolicies groupPolicies,
                                IServer server, 
                                IServerPreference serverPreference)
        {
            this.applicationResources = applicationResources;
            this.groupPolicies = groupPolicies;
            this.server = server;
            this.serverPreference = serverPreference;
        }
    }
}
