using System.Windows.Input;

namespace Brilara.MVVM.Classes;

/// <summary>
/// A command whose work is a task, so a caller can await it.
/// </summary>
public interface IAsyncCommand : ICommand
{
    /// <summary>
    /// True when a new run may start while another is still going.
    /// </summary>
    bool AllowsConcurrentExecution { get; }

    /// <summary>
    /// True while a run is going.
    /// </summary>
    bool IsExecuting { get; }

    /// <summary>
    /// Runs the command and returns its task.
    /// </summary>
    Task ExecuteAsync(object? parameter);

    /// <summary>
    /// Tells the bound controls to ask CanExecute again.
    /// </summary>
    void RaiseCanExecuteChanged();

    /// <summary>
    /// Tells the bound controls to ask CanExecute again.
    /// </summary>
    void OnRaiseCanExecuteChanged();
}
