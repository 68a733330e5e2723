using System.Diagnostics.CodeAnalysis;

using Avalonia.Input;

using Brilara.Common.Core.Elementals;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;

namespace Brilara.DiskProfiler.Views;


public partial class WorkWindow : BrilaraDialog
{
	public WorkWindow()
	{
		InitializeComponent();

		VM       = new WorkWindowVM { Owner = this };
		DataContext = VM;

		VM.SignalizeClose += EvClosedSignalized;
		VM.OnConfirmReparsePointsIgnoreDisabled += EvOnConfirmReparsePointsIgnoreDisabledAsync;
	}


	public WorkWindowVM VM
	{
		get;
	}

	private readonly Translator translator = Translator.Instance;

	private async void EvOnConfirmReparsePointsIgnoreDisabledAsync(object? sender, EventArgs e)
	{
		var answer = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDialogBox, this,
																  Constants.AppName, translator[588],
																  translator[52], translator[53])
											  .ConfigureAwait(true);

		// Only a confirmation leaves link skipping off; No, or a missing answer, switches it back
		// on.
		if ((answer is null) || (answer.Result != Brilara.MVVM.Classes.CobDialogResult.OK)) {
			VM.IgnoreReparsePoints = true;
		}
	}

	private void EvClosedSignalized(object? sender, EventArgs e)
	{
		// Now we can return result
		Result.Result = VM.Result.Result;
		if (Result.Result == Brilara.MVVM.Classes.CobDialogResult.OK) {
			// Only an Ok result copies the job, read from the first entry of the view model's
			// output.
			Result.Output.Add(VM.Result.Output[0]);
		}
		Close();
	}

	private void EvClosed(object? sender, EventArgs e)
	{
		// Runs on Closed, wired in the markup. Detaches both handlers before disposing the view
		// model.
		VM.SignalizeClose                       -= EvClosedSignalized;
		VM.OnConfirmReparsePointsIgnoreDisabled -= EvOnConfirmReparsePointsIgnoreDisabledAsync;
		VM.Dispose();
	}

	private void EvFiltersDoubleClick(object? sender, TappedEventArgs e)
	{
		VM.CmdEditFilter.Execute(null);
	}
}
