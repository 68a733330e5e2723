using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.Views;

/// <summary>
/// Joins a dialog to its view model: the view model's close signal copies its result and output
/// to the dialog and closes it, and closing the dialog lets go of the view model.
/// </summary>
internal static class DialogBinder
{
	public static void Bind(BrilaraDialog dialog, CobViewModel vm)
	{
		vm.Owner = dialog;
		dialog.DataContext = vm;

		void SignalizeClose(object? sender, System.EventArgs e)
		{
			dialog.Result.Result = vm.Result.Result;
			foreach (object output in vm.Result.Output)
				dialog.Result.Output.Add(output);
			dialog.Close();
		}

		vm.SignalizeClose += SignalizeClose;
		dialog.Closed += (_, _) =>
		{
			vm.SignalizeClose -= SignalizeClose;
			vm.Dispose();
		};
	}
}
