/*
 * This code-behind only loads the not-in-compliance error view from its XAML.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views
{

    public partial class NotInComplianceErrorView : UserControl
    {
        public NotInComplianceErrorView()
        {
            InitializeComponent();
        }
    }

}
