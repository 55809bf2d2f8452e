using System.Windows;
using Prism.Services.Dialogs;

namespace EvteTo.Horizon.Client.UI.Views;

// A window of its own (FileInstallationService shows it modeless): it closes when its view model asks.
public partial class FileInstallationView : Window
{
    public FileInstallationView()
    {
        InitializeComponent();

        if (DataContext is IDialogAware viewModel)
        {
            viewModel.RequestClose += _ => Close();
            Closed += (_, _) => viewModel.OnDialogClosed();
        }
    }
}
