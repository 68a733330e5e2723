/*
 * Registers a small dialog with BrilaraDialogManager and checks two things: ExecuteDialogAsync
 * passes its argument into the dialog's constructor, and it returns the result the dialog's view
 * model produced. The view model fills its Result and raises SignalizeClose. The dialog copies
 * that result into its own Result and closes, which completes the awaited task.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;
using Xunit;

namespace Brilara.Tests;

public class DialogManagerTests
{
    private sealed class AnswerVM : CobViewModel
    {
        public void Answer(string text)
        {
            Result.Result = CobDialogResult.Yes;
            Result.Output.Add(text);
            OnSignalizeClose(EventArgs.Empty);
        }
    }

    private sealed class AnswerDialog : BrilaraDialog
    {
        /// <summary>
        /// Lets the test reach the instance that the manager creates.
        /// </summary>
        public static AnswerDialog? Shown;
        public AnswerVM VM { get; } = new();

        public AnswerDialog(string prompt)
        {
            Title = prompt;
            Shown = this;
            VM.SignalizeClose += (_, _) =>
            {
                Result.Result = VM.Result.Result;
                Result.Output.Add(VM.Result.Output[0]);
                Close();
            };
        }
    }

    [AvaloniaFact]
    public async Task DialogHandsBackResultAndOutputOfItsViewModel()
    {
        BrilaraDialogManager.RegisterDialog("AnswerDialog", typeof(AnswerDialog));
        // A second registration under the same name throws.
        Assert.Throws<Brilara.MVVM.Exceptions.CobDialogAlreadyRegisteredException>(() => BrilaraDialogManager.RegisterDialog("AnswerDialog", typeof(AnswerDialog)));
        var owner = new Window();
        owner.Show();
        var pending = BrilaraDialogManager.ExecuteDialogAsync("AnswerDialog", owner, "Question?");
        // Runs queued UI work so the dialog is built and shown before the test uses it.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("Question?", AnswerDialog.Shown!.Title);
        AnswerDialog.Shown.VM.Answer("the answer");
        var result = await pending;
        Assert.Equal(CobDialogResult.Yes, result.Result);
        Assert.Equal(["the answer"], result.Output);
        // The returned output is not the dialog's own list, which is empty afterwards.
        Assert.Empty(AnswerDialog.Shown.Result.Output);
    }
}
