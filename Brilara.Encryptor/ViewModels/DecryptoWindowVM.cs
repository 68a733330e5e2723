using Brilara.Encryptor.Cryptography;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Decryption: with a password, the password; with keys, the private key of the key folder and
/// its password when it is protected, and the public key of the same name when there is one.
/// </summary>
public class DecryptoWindowVM(bool symmetric) : FilesDialogVM(symmetric, "*.prv")
{
	/// <summary>
	/// Gets the title of the dialog, for a password or for keys
	/// </summary>
	public string Title => translator[Symmetric ? "DecryptPasswordTitle" : "DecryptKeysTitle"];

	/// <summary>
	/// Gets or sets the name of the private key that decrypts the files
	/// </summary>
	public string? SelectedKey { get; set; }

	protected override bool FillOutput()
	{
		Result.Output.Add(SourcesText());
		Result.Output.Add(Destination);
		if (Symmetric)
		{
			Result.Output.Add(Password ?? string.Empty);
			Result.Output.Add(Overwrite);
			return true;
		}
		try
		{
			if (SelectedKey is null)
				throw new System.Security.Cryptography.CryptographicException(translator["ChooseKey"]);
			byte[]? privateKey = Crypto.LoadKey(KeyFile(SelectedKey, true), Password, out _, out _);
			string publicFile = KeyFile(SelectedKey, false);
			byte[]? publicKey = File.Exists(publicFile) ? Crypto.LoadKey(publicFile, null, out _, out _) : null;
			Result.Output.Add(publicKey is null ? string.Empty : Convert.ToBase64String(publicKey));
			Result.Output.Add(Convert.ToBase64String(privateKey!));
			Result.Output.Add(Overwrite);
			return true;
		}
		catch (System.Security.Cryptography.CryptographicException ex)
		{
			Result.Output.Clear();
			ErrorText = ex.HResult == 103 ? translator["PasswordWrong"] : ex.HResult == 100 ? translator["PasswordNeeded"] : ex.Message;
			return false;
		}
	}
}
