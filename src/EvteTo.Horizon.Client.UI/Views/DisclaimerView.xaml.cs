/*
 * Code-behind whose constructor only loads the view's XAML-defined layout.
 */
using System.Windows.Controls;

namespace EvteTo.Horizon.Client.UI.Views;

public partial class DisclaimerView : UserControl
{
    public DisclaimerView()
    {
        InitializeComponent();
    }
}
