/*
 * Wraps one server as an entry in a server list. Its name, description and auto-connect flag are
 * read live from the server and from the shared preference. Three lazily created commands delete
 * the server, request a connection through the server service, or reset the server's stored
 * anonymous-user choice.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Extensions;
using EvteTo.Horizon.Client.Models.Requests;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    class ServerItem : BindableBase
    {
        private readonly IServer server;
        private readonly IServerService serverService;
        private readonly IPreference preference;
        private DelegateCommand deleteCommand;
        private DelegateCommand connectCommand;
        private DelegateCommand wipeUnauthenticatedAccountCommand;

        public DelegateCommand DeleteCommand => deleteCommand ?? (deleteCommand = new DelegateCommand(() => serverService.DeleteServer(server)));
        /// <summary>
        /// Each run builds a new ServerConnectRequest carrying this server and the service.
        /// </summary>
        public DelegateCommand ConnectCommand => connectCommand ?? (connectCommand = new DelegateCommand(() => serverService.RequestConnect (new ServerConnectRequest (server, serverService))));
        public DelegateCommand WipeUnauthenticatedAccountCommand => wipeUnauthenticatedAccountCommand ?? (wipeUnauthenticatedAccountCommand = new DelegateCommand(() =>
        {
            if (server != null)
            {
                // Turns the anonymous prompt back on and forgets the last anonymous user, then
                // persists the change through server.Preference.
                server.ServerPreference.AnonymousPrompt = true;
                server.ServerPreference.LastAnonymousUser = null;
                server.Preference.SaveServer(server.ServerPreference);

                // The menu item is visible only while AnonymousPrompt is false, so it hides after
                // this wipe. The property has no setter, so it is notified by hand.
                RaisePropertyChanged(nameof(WipeUnauthenticatedAccountMenuItemVisiable));
            }
        }));

        public string Name => server.Name;

        public string DisplayName => server.Name.ReplaceLineBreakingChars();
        
        public string Description
        {
            // Falls back to Name only for a null description; an empty string is returned as it
            // is.
            get => server.Description ?? Name;
        }

        public bool IsAutoConnectServer
        {
            // Setting false clears AutoConnectServer whichever server it named, and no change
            // notification is raised.
            get => server.Uri.Equals(preference.AutoConnectServer);
            set => preference.AutoConnectServer = value ? server.Uri : null;
        }

        /// <summary>
        /// A null server gives null, which is not equal to false, so the item stays hidden.
        /// </summary>
        public bool WipeUnauthenticatedAccountMenuItemVisiable => server?.ServerPreference.AnonymousPrompt == false;

        public ServerItem(IServer server, IServerService serverService, IPreference preference)
        {
            this.server = server;
            this.serverService = serverService;
            this.preference = preference;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
