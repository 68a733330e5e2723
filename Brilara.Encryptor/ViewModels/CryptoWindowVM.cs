using Brilara.Encryptor.Cryptography;
using Brilara.Encryptor.Enums;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Encryption: with a password, the password typed twice and the key size; with keys, the public
/// key of the key folder that the files are made for.
/// </summary>
public class CryptoWindowVM(bool symmetric) : FilesDialogVM(symmetric, "*.pub")
{
	/// <summary>
	/// Gets the title of the dialog, for a password or for keys
	/// </summary>
	public string Title => translator[Symmetric ? "EncryptPasswordTitle" : "EncryptKeysTitle"];

	/// <summary>
	/// Gets or sets the password typed a second time
	/// </summary>
	public string? PasswordRepeat { get; set; }

	/// <summary>
	/// Gets the AES key sizes to choose from
	/// </summary>
	public string[] KeySizes { get; } = ["AES 128", "AES 192", "AES 256"];

	/// <summary>
	/// Gets or sets the index of the chosen AES key size
	/// </summary>
	public int KeySizeIndex { get; set; } = (int)SymmetricKeySize.Aes256;

	/// <summary>
	/// Gets or sets the name of the public key that the files are encrypted for
	/// </summary>
	public string? SelectedKey { get; set; }

	protected override bool FillOutput()
	{
		if (Symmetric)
		{
			if (string.IsNullOrEmpty(Password) || Password != PasswordRepeat)
			{
				ErrorText = translator[string.IsNullOrEmpty(Password) ? "PasswordEmpty" : "PasswordsDiffer"];
				return false;
			}
			Result.Output.Add(SourcesText());
			Result.Output.Add(Destination);
			Result.Output.Add((SymmetricKeySize)KeySizeIndex);
			Result.Output.Add(Password);
			Result.Output.Add(Overwrite);
			return true;
		}
		if (SelectedKey is null)
		{
			ErrorText = translator["ChooseKey"];
			return false;
		}
		byte[]? key = Crypto.LoadKey(KeyFile(SelectedKey, false), null, out _, out _);
		Result.Output.Add(SourcesText());
		Result.Output.Add(Destination);
		Result.Output.Add(Convert.ToBase64String(key!));
		Result.Output.Add(Overwrite);
		return true;
	}
}
