/*
 * This code-behind only loads the peer certificate view's XAML markup.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class PeerCertificateView : UserControl
    {
        public PeerCertificateView()
        {
            InitializeComponent();
        }
    }

}
