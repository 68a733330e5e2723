using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Brilara.Common.Core.Lists;
using Brilara.Encryptor.Classes;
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

	/// <summary>
	/// Gets whether the dialog works with a password; otherwise it works with keys
	/// </summary>
	public bool Symmetric { get; }

	/// <summary>
	/// Gets whether the dialog works with keys
	/// </summary>
	public bool Asymmetric => !Symmetric;

	/// <summary>
	/// Gets the key folder of the settings
	/// </summary>
	public string KeyStorage { get; }

	/// <summary>
	/// Gets the files and folders to work on
	/// </summary>
	public ObservableCollection<string> Sources { get; } = [];

	/// <summary>
	/// Gets the names of the keys found in the key folder
	/// </summary>
	public ObservableCollection<string> Keys { get; } = [];

	/// <summary>
	/// Gets or sets the source selected in the list
	/// </summary>
	public string? SelectedSource { get; set; }

	/// <summary>
	/// Gets or sets whether files already at the destination are overwritten
	/// </summary>
	public bool Overwrite { get; set; }

	/// <summary>
	/// Gets or sets the password of the files, or of the private key when keys are used
	/// </summary>
	public string? Password { get; set; }

	/// <summary>
	/// Gets or sets the file or folder typed to be added to the sources
	/// </summary>
	public string NewSource
	{
		get => newSource;
		set { newSource = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets the destination folder
	/// </summary>
	public string Destination
	{
		get => destination;
		set { destination = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets why the dialog can't be closed yet
	/// </summary>
	public string ErrorText
	{
		get => errorText;
		protected set { errorText = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Adds the typed file or folder to the sources
	/// </summary>
	public ICommand CmdAddSource { get; }

	/// <summary>
	/// Adds the files chosen in the system's file chooser
	/// </summary>
	public ICommand CmdAddFiles { get; }

	/// <summary>
	/// Adds the folders chosen in the system's folder chooser
	/// </summary>
	public ICommand CmdAddFolder { get; }

	/// <summary>
	/// Removes the selected source
	/// </summary>
	public ICommand CmdRemoveSource { get; }

	/// <summary>
	/// Chooses the destination folder in the system's folder chooser
	/// </summary>
	public ICommand CmdBrowseDestination { get; }

	/// <summary>
	/// Checks the input, hands it back and closes the dialog
	/// </summary>
	public ICommand CmdOK { get; }

	/// <summary>
	/// Closes the dialog without doing anything
	/// </summary>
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
