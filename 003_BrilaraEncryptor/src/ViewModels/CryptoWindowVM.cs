using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Brilara.Common.Core.Lists;
using Brilara.Encryptor.Classes;
using Brilara.Encryptor.Cryptography;
using Brilara.Encryptor.Enums;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Base of the encryption and decryption dialogs: the files and folders to work on, the
/// destination folder, overwrite or not, and the keys of the key folder.
/// </summary>
public abstract class FilesDialogVM : DialogVM
{
	private string newSource = string.Empty;
	private string destination = string.Empty;
	private string errorText = string.Empty;

	protected FilesDialogVM(bool symmetric, string keyPattern)
	{
		Symmetric = symmetric;
		var settings = new Settings();
		settings.LoadFromFile();
		KeyStorage = settings.KeyStorage;
		string keys = Path.Combine(KeyStorage, keyPattern == "*.pub" ? "Public" : "Private");
		if (Directory.Exists(keys))
		{
			foreach (string file in Directory.EnumerateFiles(keys, keyPattern).Order())
				Keys.Add(Path.GetFileNameWithoutExtension(file));
		}
		CmdAddSource = new CobRelayCommand(_ =>
		{
			if (!string.IsNullOrWhiteSpace(NewSource) && !Sources.Contains(NewSource))
				Sources.Add(NewSource);
			NewSource = string.Empty;
		});
		CmdAddFiles = new CobRelayCommandAsync(async _ =>
		{
			if (TopLevel.GetTopLevel(Owner as Window) is { } top)
			{
				var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = true, Title = translator["AddFiles"] }).ConfigureAwait(true);
				foreach (var file in files)
					AddSource(file.TryGetLocalPath());
			}
		});
		CmdAddFolder = new CobRelayCommandAsync(async _ =>
		{
			foreach (string folder in await BrilaraDialogManager.SelectFolderDialogAsync(Owner as Window, translator["AddFolder"], null, true).ConfigureAwait(true))
				AddSource(folder);
		});
		CmdRemoveSource = new CobRelayCommand(_ => Sources.Remove(SelectedSource ?? string.Empty));
		CmdBrowseDestination = new CobRelayCommandAsync(async _ =>
		{
			string[] folders = await BrilaraDialogManager.SelectFolderDialogAsync(Owner as Window, translator["Destination"]).ConfigureAwait(true);
			if (folders.Length > 0)
				Destination = folders[0];
		});
		CmdOK = new CobRelayCommand(_ => Accept());
		CmdCancel = new CobRelayCommand(_ => CloseWith(CobDialogResult.Cancel));
	}

	public bool Symmetric { get; }
	public bool Asymmetric => !Symmetric;
	public string KeyStorage { get; }
	public ObservableCollection<string> Sources { get; } = [];
	public ObservableCollection<string> Keys { get; } = [];
	public string? SelectedSource { get; set; }
	public bool Overwrite { get; set; }
	public string? Password { get; set; }

	public string NewSource
	{
		get => newSource;
		set { newSource = value; OnPropertyChanged(); }
	}

	public string Destination
	{
		get => destination;
		set { destination = value; OnPropertyChanged(); }
	}

	public string ErrorText
	{
		get => errorText;
		protected set { errorText = value; OnPropertyChanged(); }
	}

	public ICommand CmdAddSource { get; }
	public ICommand CmdAddFiles { get; }
	public ICommand CmdAddFolder { get; }
	public ICommand CmdRemoveSource { get; }
	public ICommand CmdBrowseDestination { get; }
	public ICommand CmdOK { get; }
	public ICommand CmdCancel { get; }

	private void AddSource(string? path)
	{
		if (!string.IsNullOrEmpty(path) && !Sources.Contains(path))
			Sources.Add(path);
	}

	/// <summary>The sources as the comma text the main window reads.</summary>
	protected string SourcesText()
	{
		var list = new CobStringList();
		foreach (string s in Sources)
			list.Add(s);
		return list.CommaText;
	}

	protected string KeyFile(string name, bool isPrivate) => Path.Combine(KeyStorage, isPrivate ? "Private" : "Public", name + (isPrivate ? ".prv" : ".pub"));

	private void Accept()
	{
		if (Sources.Count == 0 || string.IsNullOrWhiteSpace(Destination))
		{
			ErrorText = translator["ChooseSourcesAndDestination"];
			return;
		}
		if (FillOutput())
			CloseWith(CobDialogResult.OK);
	}

	/// <summary>Adds the outputs in the order the main window reads them; false keeps the dialog open.</summary>
	protected abstract bool FillOutput();
}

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

/// <summary>
/// Decryption: with a password, the password; with keys, the private key of the key folder and
/// its password when it is protected, and the public key of the same name when there is one.
/// </summary>
public class DecryptoWindowVM(bool symmetric) : FilesDialogVM(symmetric, "*.prv")
{
	public string Title => translator[Symmetric ? "DecryptPasswordTitle" : "DecryptKeysTitle"];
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
