// Stand-in for Prism.Core (not served here): only the members this project calls, written from its callers.
using System.Windows.Input;

namespace Prism.Commands;

public abstract class DelegateCommandBase : ICommand
{
    // CanExecuteChanged is raised on the context the command was made on (the UI thread for view models).
    private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

    public event EventHandler CanExecuteChanged;

    public void RaiseCanExecuteChanged()
    {
        var handler = CanExecuteChanged;
        if (handler is null)
        {
            return;
        }

        if (synchronizationContext is not null && synchronizationContext != SynchronizationContext.Current)
        {
            synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
        }
        else
        {
            handler(this, EventArgs.Empty);
        }
    }

    bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

    void ICommand.Execute(object parameter) => Execute(parameter);

    protected abstract bool CanExecute(object parameter);

    protected abstract void Execute(object parameter);
}

public class DelegateCommand : DelegateCommandBase
{
    private readonly Action executeMethod;
    private readonly Func<bool> canExecuteMethod;

    public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
    {
    }

    /// <summary>
    /// Null delegates are stored here and fail only when called, whereas Prism's constructor throws
    /// ArgumentNullException.
    /// </summary>
    public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
    {
        this.executeMethod = executeMethod;
        this.canExecuteMethod = canExecuteMethod;
    }

    public void Execute() => executeMethod();

    protected override bool CanExecute(object parameter) => canExecuteMethod();

    protected override void Execute(object parameter) => Execute();
}

public class DelegateCommand<T> : DelegateCommandBase
{
    private readonly Action<T> executeMethod;

    /// <summary>
    /// Prism also rejects a T that is a non-nullable value type at construction, while this stub
    /// accepts any T.
    /// </summary>
    public DelegateCommand(Action<T> executeMethod)
    {
        this.executeMethod = executeMethod;
    }

    public void Execute(T parameter) => executeMethod(parameter);

    protected override bool CanExecute(object parameter) => true;

    protected override void Execute(object parameter) => Execute((T)parameter);
}
