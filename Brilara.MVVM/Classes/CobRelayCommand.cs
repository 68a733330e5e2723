/*
 * Wraps a delegate as an ICommand. Execute runs the stored action, and CanExecute asks the
 * optional predicate. CanExecuteChanged fires only when a caller invokes OnRaiseCanExecuteChanged.
 */
using System.Windows.Input;

namespace Brilara.MVVM.Classes;

public class CobRelayCommand : ICommand
{
    #region Events

    public event EventHandler CanExecuteChanged;

    #endregion

    #region Fields
    readonly Action<object> _execute;
    readonly Predicate<object> _canExecute;

    #endregion

    #region Constructors

    public CobRelayCommand(Action<object> execute)
        : this(execute, null) { }

    public CobRelayCommand(Action<object> execute, Predicate<object> canExecute)
    {
        // Only the action is required; a null predicate is accepted.
        ArgumentNullException.ThrowIfNull(execute);
        _execute = execute;
        _canExecute = canExecute; 
    }

    #endregion

    #region Methods

    /// <summary>
    /// With no predicate, the command always reports that it can execute.
    /// </summary>
    public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

    public void Execute(object parameter) => _execute(parameter);

    public void OnRaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    #endregion
}
