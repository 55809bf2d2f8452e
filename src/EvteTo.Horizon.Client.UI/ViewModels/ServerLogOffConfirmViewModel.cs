/*
 * Supplies the message and the OK command for a server log-off confirmation. The constructor picks
 * one of three resource texts once, based on the server's sessions. The command disconnects the
 * server, passing false.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Linq;
using System.Windows.Input;
using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class ServerLogOffConfirmViewModel : BindableBase
    {
        private IServer server;
        private DelegateCommand logoffServer;
        private string serverLogOffConfirmText;

        public string ServerLogOffConfirmText
        {
            get
            {
                return serverLogOffConfirmText;
            }
            set
            {
                SetProperty(ref serverLogOffConfirmText, value);
            }
        }

        // Common ICommand OK handle for two scenarios:
        //  Logout Last Desktop
        //  Logout Last Server
        public ICommand LogOffServerConfirmed => logoffServer ?? (logoffServer = new DelegateCommand(() => server?.Disconnect(false)));

        public ServerLogOffConfirmViewModel(IServer server)
        {
            // The server is read at once, so it must be non-null here.
            this.server = server;

            // Sessions due for forced log-off after disconnection take precedence over other
            // meaningful sessions, and the plain text is used when there are neither. The text is
            // chosen only here and is not recomputed when the sessions change later.
            if (server.SessionsToForceLogoffAfterDisconnection.Any())
            {
                ServerLogOffConfirmText = Properties.Resources.ServerLogOffConfirmWithSessionToForceLogoff_Text;
            }
            else if (server.MeaningfulSessions.Any())
            {
                ServerLogOffConfirmText = Properties.Resources.ServerLogOffConfirmWithSessionConnected_Text;
            }
            else
            {
                ServerLogOffConfirmText = Properties.Resources.ServerLogOffConfirm_Text;
            }
        }
    }
}
