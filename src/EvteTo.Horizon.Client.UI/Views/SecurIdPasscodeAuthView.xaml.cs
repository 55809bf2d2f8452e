/*
 * This code-behind only loads the SecurIdPasscode authentication view's XAML.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class SecurIdPasscodeAuthView : UserControl
    {
        public SecurIdPasscodeAuthView()
        {
            InitializeComponent();
        }
    }

}
