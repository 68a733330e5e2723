using System.Windows.Input;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Asks for the old and the new password of the selected private keys.
/// </summary>
public class KeyEditWindowVM : DialogVM
{
	private string errorText = string.Empty;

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

	public string Title => translator["ChangePasswordTitle"];
	public string? OldPassword { get; set; }
	public string? NewPassword { get; set; }
	public string? NewPasswordRepeat { get; set; }

	public string ErrorText
	{
		get => errorText;
		private set { errorText = value; OnPropertyChanged(); }
	}

	public ICommand CmdOK { get; }
	public ICommand CmdCancel { get; }
}
