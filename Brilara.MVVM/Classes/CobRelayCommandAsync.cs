using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brilara.MVVM.Classes;

/// Represents an async relay command, allowing asynchronous execution with command pattern support.
public class CobRelayCommandAsync(Func<object, Task> execute, Predicate<object>? canExecute, bool allowsConcurrentExecution) : IAsyncCommand, INotifyPropertyChanged
{
    /// <inheritdoc/>
    public event EventHandler? CanExecuteChanged;

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <inheritdoc/>
    public bool AllowsConcurrentExecution { get; } = allowsConcurrentExecution;

    private readonly Func<object, Task> _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    private readonly Predicate<object>? _canExecute = canExecute;
    private bool _isExecuting;
    /// <inheritdoc/>
    public bool IsExecuting
    {
        get { return _isExecuting; }
        private set
        {
            // Unchanged values return early so no redundant notifications are raised.
            if (_isExecuting == value)
                return;

            _isExecuting = value;
            OnPropertyChanged(nameof(IsExecuting));
            // Bound controls re-query CanExecute, which depends on IsExecuting when concurrency is
            // off.
            RaiseCanExecuteChanged();
        }
    }

    private Action<Exception>? OnError;

    /// <summary>
    /// Initializes a new instance of the CobRelayCommandAsync class.
    /// </summary>
    /// <param name="execute">The asynchronous function to be executed.</param>
    public CobRelayCommandAsync(Func<object, Task> execute)
        : this(execute, null, false)
    {
    }

    /// <summary>
    /// Initializes a new instance of the CobRelayCommandAsync class.
    /// </summary>
    /// <param name="execute">The asynchronous function to be executed.</param>
    /// <param name="canExecute">The command's can-execute predicate.</param>
    public CobRelayCommandAsync(Func<object, Task> execute, Predicate<object>? canExecute) : this(execute, canExecute, false)
    {
    }

    #region Methods

    /// <inheritdoc/>
    public bool CanExecute(object? parameter)
    {
        // Without concurrent execution the command reports disabled while a run is in progress.
        if (!AllowsConcurrentExecution && IsExecuting)
        {
            return false;
        }

        // A null predicate yields null, which is not false, so the command is enabled.
        return _canExecute?.Invoke(parameter!) != false;
    }

    /// <inheritdoc/>
    public async void Execute(object? parameter)
    {
        // ObserveAsync passes the command's exceptions to OnError, if set. Otherwise they are
        // rethrown here, on the caller's context, so they are not lost.
        await ObserveAsync(ExecuteAsync(parameter)).ConfigureAwait(true);
    }

    /// <inheritdoc/>
    public async Task ExecuteAsync(object? parameter)
    {
        // If a run is in progress and concurrency is off, the call does nothing.
        if (AllowsConcurrentExecution || !IsExecuting)
        {
            try
            {
                IsExecuting = true;
                // Resuming on the captured context keeps the reset and its notifications on the
                // caller's thread.
                await _execute(parameter!).ConfigureAwait(true);
            }
            finally
            {
                // Resetting in finally re-enables the command even when the action throws.
                IsExecuting = false;
            }
        }
    }

    private async Task ObserveAsync(Task task)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception ex) when (this.OnError != null)
        {
            this.OnError.Invoke(ex);
        }
    }

    /// <inheritdoc/>
    public void OnRaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    /// <inheritdoc/>
    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    #endregion
}
