/*
 * Code-behind for the entitlements view; its software-updates handler opens the update window
 * modeless, owned by the window that hosts this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views;

public partial class EntitlementsView : UserControl
{
    public EntitlementsView()
    {
        InitializeComponent();
    }

    private void OnSoftwareUpdates(object sender, RoutedEventArgs e)
    {
        new AutoUpdateView { Owner = Window.GetWindow(this) }.Show();
    }
}
