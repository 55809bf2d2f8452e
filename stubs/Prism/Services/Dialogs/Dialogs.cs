// Stand-in for Prism.Wpf (not served here): the WPF-free dialog types this project calls, written from its callers.
using System.ComponentModel;
using Prism.Common;

namespace Prism.Services.Dialogs;

public interface IDialogParameters
{
    T GetValue<T>(string key);
}

public class DialogParameters : ParametersBase, IDialogParameters
{
}

public interface IDialogResult
{
}

public class DialogResult : IDialogResult
{
}

public interface IDialogAware
{
    string Title { get; }

    event Action<IDialogResult> RequestClose;

    bool CanCloseDialog();

    void OnDialogClosed();

    void OnDialogOpened(IDialogParameters parameters);
}

// The window hosting a dialog (a WPF Window implements every member).
public interface IDialogWindow
{
    object Content { get; set; }

    object DataContext { get; set; }

    IDialogResult Result { get; set; }

    event EventHandler Closed;

    event CancelEventHandler Closing;

    void Close();

    void Show();
}
