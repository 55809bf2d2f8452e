/*
 * This code-behind only loads the OAuth code view's XAML markup.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class OAuthCodeView : UserControl
    {
        public OAuthCodeView()
        {
            InitializeComponent();
        }
    }

}
