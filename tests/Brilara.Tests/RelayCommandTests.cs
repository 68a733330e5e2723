/*
 * Checks that a CobRelayCommandAsync whose task fails, when run through Execute under Avalonia's
 * synchronization context, raises the exception in the dispatcher's UnhandledException event and
 * can still execute afterwards.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Brilara.MVVM.Classes;
using Xunit;

namespace Brilara.Tests;

public class RelayCommandTests
{
    [AvaloniaFact]
    public void AsyncCommandFailureReachesTheDispatcher()
    {
        Exception? seen = null;
        void Handler(object? sender, DispatcherUnhandledExceptionEventArgs e)
        {
            seen = e.Exception;
            // Marking it handled records the exception without letting the dispatcher rethrow it.
            e.Handled = true;
        }
        var context = SynchronizationContext.Current;
        // The context a program's window runs its commands on.
        SynchronizationContext.SetSynchronizationContext(new AvaloniaSynchronizationContext());
        Dispatcher.UIThread.UnhandledException += Handler;
        try
        {
            var command = new CobRelayCommandAsync(_ => Task.FromException(new InvalidOperationException("failed")));
            command.Execute(null);
            // The failure surfaces only when the dispatcher runs the posted work.
            Dispatcher.UIThread.RunJobs();
            Assert.IsType<InvalidOperationException>(seen);
            Assert.True(command.CanExecute(null));
        }
        finally
        {
            Dispatcher.UIThread.UnhandledException -= Handler;
            // The previous context and handler are restored even if an assertion fails.
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
