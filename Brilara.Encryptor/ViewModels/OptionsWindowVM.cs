using System.Collections.ObjectModel;
using System.Windows.Input;
using Avalonia.Controls;
using Brilara.Common.Core.Elementals;
using Brilara.Encryptor.Classes;
using Brilara.Encryptor.Enums;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Edits the settings; OK saves them to the .ini that the main window then reads again.
/// </summary>
public class OptionsWindowVM : DialogVM
{
	private readonly Settings settings = new();

	/// <summary>
	/// Loads the settings and the languages found in the language folder
	/// </summary>
	public OptionsWindowVM()
	{
		settings.LoadFromFile();
		if (Directory.Exists(ElementalTool.PathLanguages))
		{
			foreach (string file in Directory.EnumerateFiles(ElementalTool.PathLanguages, "*.txt").Order())
				Languages.Add(Path.GetFileNameWithoutExtension(file));
		}
		if (!Languages.Contains(settings.Language))
			Languages.Add(settings.Language);
		Themes = [translator["ThemeSystem"], translator["ThemeLight"], translator["ThemeDark"]];
		Palettes = [translator["PaletteDefault"], translator["PaletteLavender"], translator["PaletteForest"], translator["PaletteNightTime"]];
		CmdBrowse = new CobRelayCommandAsync(async _ =>
		{
			string[] folders = await BrilaraDialogManager.SelectFolderDialogAsync(Owner as Window, translator["KeyFolder"]).ConfigureAwait(true);
			if (folders.Length > 0)
				KeyStorage = folders[0];
		});
		CmdOK = new CobRelayCommand(_ =>
		{
			settings.SaveToFile();
			CloseWith(CobDialogResult.OK);
		});
		CmdCancel = new CobRelayCommand(_ => CloseWith(CobDialogResult.Cancel));
	}

	/// <summary>
	/// Gets the title of the dialog
	/// </summary>
	public string Title => translator["OptionsTitle"];

	/// <summary>
	/// Gets the languages to choose from
	/// </summary>
	public ObservableCollection<string> Languages { get; } = [];

	/// <summary>
	/// Gets the captions of the themes
	/// </summary>
	public string[] Themes { get; }

	/// <summary>
	/// Gets the captions of the palettes
	/// </summary>
	public string[] Palettes { get; }

	/// <summary>
	/// Gets or sets the language of the user interface
	/// </summary>
	public string Language
	{
		get => settings.Language;
		set { settings.Language = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets the index of the theme
	/// </summary>
	public int ThemeIndex
	{
		get => (int)settings.Theme;
		set { settings.Theme = (UiTheme)value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets the index of the palette
	/// </summary>
	public int PaletteIndex
	{
		get => (int)settings.Palette;
		set { settings.Palette = (UiThemePalette)value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets the key folder
	/// </summary>
	public string KeyStorage
	{
		get => settings.KeyStorage;
		set { settings.KeyStorage = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets the buffer size of the files encrypted with a password
	/// </summary>
	public decimal BufferSize
	{
		get => settings.SymmetricBufferSize;
		set { settings.SymmetricBufferSize = (int)value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets whether junctions and links are skipped
	/// </summary>
	public bool IgnoreJunctions
	{
		get => settings.IgnoreJunctions;
		set { settings.IgnoreJunctions = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets whether hidden files are skipped
	/// </summary>
	public bool IgnoreHiddenFiles
	{
		get => settings.IgnoreHiddenFiles;
		set { settings.IgnoreHiddenFiles = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets whether updates are checked at start
	/// </summary>
	public bool AutoCheckUpdates
	{
		get => settings.AutoCheckUpdates;
		set { settings.AutoCheckUpdates = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Chooses the key folder in the system's folder chooser
	/// </summary>
	public ICommand CmdBrowse { get; }

	/// <summary>
	/// Saves the settings and closes the dialog
	/// </summary>
	public ICommand CmdOK { get; }

	/// <summary>
	/// Closes the dialog without saving
	/// </summary>
	public ICommand CmdCancel { get; }
}
