/*
 * A ModernWpf content dialog; its constructor only loads its XAML markup.
 */
using ModernWpf.Controls;

namespace EvteTo.Horizon.Client.UI.Views;

public partial class BrokerSessionTimeoutWarningView : ContentDialog
{
    public BrokerSessionTimeoutWarningView()
    {
        InitializeComponent();
    }
}
