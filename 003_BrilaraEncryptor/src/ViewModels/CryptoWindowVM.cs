using Brilara.Encryptor.Cryptography;
using Brilara.Encryptor.Enums;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Encryption: with a password, the password typed twice and the key size; with keys, the public
/// key of the key folder that the files are made for.
/// </summary>
public class CryptoWindowVM(bool symmetric) : FilesDialogVM(symmetric, "*.pub")
{
	public string Title => translator[Symmetric ? "EncryptPasswordTitle" : "EncryptKeysTitle"];
	public string? PasswordRepeat { get; set; }
	public string[] KeySizes { get; } = ["AES 128", "AES 192", "AES 256"];
	public int KeySizeIndex { get; set; } = (int)SymmetricKeySize.Aes256;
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
