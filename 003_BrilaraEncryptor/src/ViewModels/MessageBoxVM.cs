using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>A message with one button.</summary>
public class MessageBoxVM : DialogVM
{
	public MessageBoxVM(string title, string prompt, string buttonCaption)
	{
		(Title, Prompt, ButtonCaption) = (title, prompt, buttonCaption);
		CmdClose = new CobRelayCommand(_ => CloseWith(CobDialogResult.OK));
	}

	public string Title { get; }
	public string Prompt { get; }
	public string ButtonCaption { get; }
	public ICommand CmdClose { get; }
}
