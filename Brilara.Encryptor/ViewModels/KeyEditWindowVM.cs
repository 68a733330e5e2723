using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Asks for the old and the new password of the selected private keys.
/// </summary>
public class KeyEditWindowVM : DialogVM
{
	private string errorText = string.Empty;

	/// <summary>
	/// Creates the dialog with its commands
	/// </summary>
	public KeyEditWindowVM()
	{
		CmdOK = new CobRelayCommand(_ =>
		{
			if ((NewPassword ?? string.Empty) != (NewPasswordRepeat ?? string.Empty))
			{
				ErrorText = translator["PasswordsDiffer"];
				return;
			}
			Result.Output.Add(OldPassword ?? string.Empty);
			Result.Output.Add(NewPassword ?? string.Empty);
			CloseWith(CobDialogResult.OK);
		});
		CmdCancel = new CobRelayCommand(_ => CloseWith(CobDialogResult.Cancel));
	}

	/// <summary>
	/// Gets the title of the dialog
	/// </summary>
	public string Title => translator["ChangePasswordTitle"];

	/// <summary>
	/// Gets or sets the present password of the keys
	/// </summary>
	public string? OldPassword { get; set; }

	/// <summary>
	/// Gets or sets the new password of the keys; empty leaves them unprotected
	/// </summary>
	public string? NewPassword { get; set; }

	/// <summary>
	/// Gets or sets the new password typed a second time
	/// </summary>
	public string? NewPasswordRepeat { get; set; }

	/// <summary>
	/// Gets why the passwords can't be taken
	/// </summary>
	public string ErrorText
	{
		get => errorText;
		private set { errorText = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Hands back the old and the new password and closes the dialog
	/// </summary>
	public ICommand CmdOK { get; }

	/// <summary>
	/// Closes the dialog without changing any password
	/// </summary>
	public ICommand CmdCancel { get; }
}
