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

	/// <summary>
	/// Creates the dialog for the given key folder
	/// </summary>
	public KeyWindowVM(string keyFolder)
	{
		this.keyFolder = keyFolder;
		CmdOK = new CobRelayCommandAsync(CreateAsync);
		CmdCancel = new CobRelayCommand(_ => CloseWith(CobDialogResult.Cancel));
	}

	/// <summary>
	/// Gets the title of the dialog
	/// </summary>
	public string Title => translator["CreateKeyPairTitle"];

	/// <summary>
	/// Gets the RSA key sizes, in bits, to choose from
	/// </summary>
	public int[] KeySizes { get; } = [1024, 2048, 3072, 4096];

	/// <summary>
	/// Gets or sets the chosen key size in bits
	/// </summary>
	public int KeySize { get; set; } = 2048;

	/// <summary>
	/// Gets or sets the password of the private key; empty leaves it unprotected
	/// </summary>
	public string? Password { get; set; }

	/// <summary>
	/// Gets or sets the password typed a second time
	/// </summary>
	public string? PasswordRepeat { get; set; }

	/// <summary>
	/// Gets or sets the name of the key pair, which names its two files
	/// </summary>
	public string KeyName
	{
		get => keyName;
		set { keyName = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets why the key pair can't be made, or that it is being made
	/// </summary>
	public string ErrorText
	{
		get => errorText;
		private set { errorText = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Makes the key pair and closes the dialog
	/// </summary>
	public ICommand CmdOK { get; }

	/// <summary>
	/// Closes the dialog without making a key pair
	/// </summary>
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
