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
