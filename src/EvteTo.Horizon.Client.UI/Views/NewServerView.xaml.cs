/*
 * This code-behind only loads the new-server view's XAML markup.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class NewServerView : UserControl
    {
        public NewServerView()
        {
            InitializeComponent();
        }
    }

}
