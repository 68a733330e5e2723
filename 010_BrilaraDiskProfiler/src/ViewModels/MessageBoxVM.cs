using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// A message with one button that closes it.
/// </summary>
public class MessageBoxVM : CobViewModel
{
	public MessageBoxVM(string title, string prompt, string buttonCaption)
	{
		Title = title;
		Prompt = prompt;
		ButtonCaption = buttonCaption;
		CmdClose = new CobRelayCommand(_ =>
		{
			Result.Result = CobDialogResult.OK;
			OnSignalizeClose(EventArgs.Empty);
		});
	}

	public string Title { get; }
	public string Prompt { get; }
	public string ButtonCaption { get; }
	public ICommand CmdClose { get; }
}
