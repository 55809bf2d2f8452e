/*
 * This view is registered both as a content dialog and as a navigation target.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class ServerSettingsView : UserControl
    {
        public ServerSettingsView()
        {
            InitializeComponent();
        }
    }

}
