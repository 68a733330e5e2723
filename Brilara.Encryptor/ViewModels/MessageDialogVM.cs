using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>A question answered Yes or No.</summary>
public class MessageDialogVM : DialogVM
{
	/// <summary>
	/// Creates the question with its title, its text and the captions of its two buttons
	/// </summary>
	public MessageDialogVM(string title, string prompt, string yes, string no)
	{
		(Title, Prompt, ButtonYes, ButtonNo) = (title, prompt, yes, no);
		CmdYes = new CobRelayCommand(_ => CloseWith(CobDialogResult.Yes));
		CmdNo = new CobRelayCommand(_ => CloseWith(CobDialogResult.No));
	}

	/// <summary>
	/// Gets the title of the question
	/// </summary>
	public string Title { get; }

	/// <summary>
	/// Gets the text of the question
	/// </summary>
	public string Prompt { get; }

	/// <summary>
	/// Gets the caption of the Yes button
	/// </summary>
	public string ButtonYes { get; }

	/// <summary>
	/// Gets the caption of the No button
	/// </summary>
	public string ButtonNo { get; }

	/// <summary>
	/// Closes the question with Yes
	/// </summary>
	public ICommand CmdYes { get; }

	/// <summary>
	/// Closes the question with No
	/// </summary>
	public ICommand CmdNo { get; }
}
