// Stand-in for Prism.Wpf (not served here): the dialog service shows the view registered under a dialog name in an
// IDialogWindow, with its view model (IDialogAware) as the window's DataContext. Members as in Prism 8.1.
using System.ComponentModel;
using System.Windows;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs;

public class DialogService
{
    private readonly IContainerExtension containerExtension;

    public DialogService(IContainerExtension containerExtension)
    {
        this.containerExtension = containerExtension;
    }

    // Only the modeless form is called (DialogServiceEx).
    protected virtual void ShowDialogWindow(IDialogWindow dialogWindow, bool isModal) => dialogWindow.Show();

    // Only the default window is called for (no window is registered under a name).
    protected virtual IDialogWindow CreateDialogWindow(string name) => new DialogWindow();

    protected virtual void ConfigureDialogWindowContent(string dialogName, IDialogWindow window, IDialogParameters parameters)
    {
        if (containerExtension.Resolve(typeof(object), dialogName) is not FrameworkElement content)
        {
            throw new InvalidOperationException("A dialog's content must be a FrameworkElement.");
        }

        ViewModelLocator.AutoWireViewModel(content);
        if (content.DataContext is not IDialogAware viewModel)
        {
            throw new InvalidOperationException("A dialog's view model must implement IDialogAware.");
        }

        window.Content = content;
        window.DataContext = viewModel;
        if (window is Window { Owner: null } hostWindow)
        {
            hostWindow.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
        }

        viewModel.OnDialogOpened(parameters);
    }

    protected virtual void ConfigureDialogWindowEvents(IDialogWindow dialogWindow, Action<IDialogResult> callback)
    {
        IDialogAware ViewModel() => (IDialogAware)dialogWindow.DataContext;

        void RequestClose(IDialogResult result)
        {
            dialogWindow.Result = result;
            dialogWindow.Close();
        }

        void Loaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)dialogWindow).Loaded -= Loaded;
            ViewModel().RequestClose += RequestClose;
        }

        void Closing(object sender, CancelEventArgs e)
        {
            e.Cancel |= !ViewModel().CanCloseDialog();
        }

        void Closed(object sender, EventArgs e)
        {
            dialogWindow.Closed -= Closed;
            dialogWindow.Closing -= Closing;
            ViewModel().RequestClose -= RequestClose;
            ViewModel().OnDialogClosed();
            dialogWindow.Result ??= new DialogResult();
            callback?.Invoke(dialogWindow.Result);
            dialogWindow.DataContext = null;
            dialogWindow.Content = null;
        }

        if (dialogWindow is FrameworkElement element)
        {
            element.Loaded += Loaded;
        }

        dialogWindow.Closing += Closing;
        dialogWindow.Closed += Closed;
    }
}

// Prism's default dialog window: sized to its content, titled by the view model's Title.
public class DialogWindow : Window, IDialogWindow
{
    public DialogWindow()
    {
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetBinding(TitleProperty, new System.Windows.Data.Binding(nameof(IDialogAware.Title)));
    }

    public IDialogResult Result { get; set; }
}
