using System.Windows.Input;
using Brilara.Encryptor.Cryptography;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Makes a key pair: the private key in Private, optionally protected by a password typed twice,
/// and the public key in Public, both under the key folder.
/// </summary>
public class KeyWindowVM : DialogVM
{
	private readonly string keyFolder;
	private string keyName = string.Empty;
	private string errorText = string.Empty;

	public KeyWindowVM(string keyFolder)
	{
		this.keyFolder = keyFolder;
		CmdOK = new CobRelayCommandAsync(CreateAsync);
		CmdCancel = new CobRelayCommand(_ => CloseWith(CobDialogResult.Cancel));
	}

	public string Title => translator["CreateKeyPairTitle"];
	public int[] KeySizes { get; } = [1024, 2048, 3072, 4096];
	public int KeySize { get; set; } = 2048;
	public string? Password { get; set; }
	public string? PasswordRepeat { get; set; }

	public string KeyName
	{
		get => keyName;
		set { keyName = value; OnPropertyChanged(); }
	}

	public string ErrorText
	{
		get => errorText;
		private set { errorText = value; OnPropertyChanged(); }
	}

	public ICommand CmdOK { get; }
	public ICommand CmdCancel { get; }

	private async Task CreateAsync(object? arg)
	{
		string name = KeyName.Trim();
		string privateFile = Path.Combine(keyFolder, "Private", name + ".prv");
		string publicFile = Path.Combine(keyFolder, "Public", name + ".pub");
		if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			ErrorText = translator["KeyNameInvalid"];
		else if ((Password ?? string.Empty) != (PasswordRepeat ?? string.Empty))
			ErrorText = translator["PasswordsDiffer"];
		else if (File.Exists(privateFile) || File.Exists(publicFile))
			ErrorText = translator["KeyExists"];
		else
		{
			ErrorText = translator["CreatingKeys"];
			int size = KeySize;
			string? password = string.IsNullOrEmpty(Password) ? null : Password;
			try
			{
				await Task.Run(() =>
				{
					Crypto.CreateKeyPair(size, out byte[] privateKey, out byte[] publicKey);
					Directory.CreateDirectory(Path.GetDirectoryName(privateFile)!);
					Directory.CreateDirectory(Path.GetDirectoryName(publicFile)!);
					Crypto.SaveKey(true, privateFile, privateKey, password, null);
					Crypto.SaveKey(false, publicFile, publicKey, null, null);
				}).ConfigureAwait(true);
				CloseWith(CobDialogResult.OK);
			}
			catch (Exception ex)
			{
				ErrorText = ex.Message;
			}
		}
	}
}
