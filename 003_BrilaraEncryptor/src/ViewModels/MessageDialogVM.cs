using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>A question answered Yes or No.</summary>
public class MessageDialogVM : DialogVM
{
	public MessageDialogVM(string title, string prompt, string yes, string no)
	{
		(Title, Prompt, ButtonYes, ButtonNo) = (title, prompt, yes, no);
		CmdYes = new CobRelayCommand(_ => CloseWith(CobDialogResult.Yes));
		CmdNo = new CobRelayCommand(_ => CloseWith(CobDialogResult.No));
	}

	public string Title { get; }
	public string Prompt { get; }
	public string ButtonYes { get; }
	public string ButtonNo { get; }
	public ICommand CmdYes { get; }
	public ICommand CmdNo { get; }
}
