// Stand-in for Prism.Wpf (not served here): the WPF-free dialog types this project calls, written from its callers.
using System.ComponentModel;
using Prism.Common;

namespace Prism.Services.Dialogs;

public enum ButtonResult
{
    None = 0,
    OK = 1,
    Cancel = 2,
    Abort = 3,
    Retry = 4,
    Ignore = 5,
    Yes = 6,
    No = 7,
}

public interface IDialogParameters
{
    void Add(string key, object value);

    bool ContainsKey(string key);

    T GetValue<T>(string key);

    bool TryGetValue<T>(string key, out T value);
}

public class DialogParameters : ParametersBase, IDialogParameters
{
}

public interface IDialogResult
{
    ButtonResult Result { get; }

    IDialogParameters Parameters { get; }
}

public class DialogResult : IDialogResult
{
    public DialogResult(ButtonResult result = ButtonResult.None, IDialogParameters parameters = null)
    {
        Result = result;
        Parameters = parameters ?? new DialogParameters();
    }

    public ButtonResult Result { get; }

    public IDialogParameters Parameters { get; }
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

    bool? ShowDialog();
}

public interface IDialogService
{
    void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName = null);

    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback, string windowName = null);
}
