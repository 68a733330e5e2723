using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// A message with one button that closes it.
/// </summary>
public class MessageBoxVM : CobViewModel
{
	/// <summary>
	/// Creates the message with its title, its text and the caption of its button
	/// </summary>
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

	/// <summary>
	/// Gets the title of the message
	/// </summary>
	public string Title { get; }

	/// <summary>
	/// Gets the text of the message
	/// </summary>
	public string Prompt { get; }

	/// <summary>
	/// Gets the caption of the button
	/// </summary>
	public string ButtonCaption { get; }

	/// <summary>
	/// Closes the message with OK
	/// </summary>
	public ICommand CmdClose { get; }
}
