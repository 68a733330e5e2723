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

	public string Title => translator["OptionsTitle"];
	public ObservableCollection<string> Languages { get; } = [];
	public string[] Themes { get; }
	public string[] Palettes { get; }

	public string Language
	{
		get => settings.Language;
		set { settings.Language = value; OnPropertyChanged(); }
	}

	public int ThemeIndex
	{
		get => (int)settings.Theme;
		set { settings.Theme = (UiTheme)value; OnPropertyChanged(); }
	}

	public int PaletteIndex
	{
		get => (int)settings.Palette;
		set { settings.Palette = (UiThemePalette)value; OnPropertyChanged(); }
	}

	public string KeyStorage
	{
		get => settings.KeyStorage;
		set { settings.KeyStorage = value; OnPropertyChanged(); }
	}

	public decimal BufferSize
	{
		get => settings.SymmetricBufferSize;
		set { settings.SymmetricBufferSize = (int)value; OnPropertyChanged(); }
	}

	public bool IgnoreJunctions
	{
		get => settings.IgnoreJunctions;
		set { settings.IgnoreJunctions = value; OnPropertyChanged(); }
	}

	public bool IgnoreHiddenFiles
	{
		get => settings.IgnoreHiddenFiles;
		set { settings.IgnoreHiddenFiles = value; OnPropertyChanged(); }
	}

	public bool AutoCheckUpdates
	{
		get => settings.AutoCheckUpdates;
		set { settings.AutoCheckUpdates = value; OnPropertyChanged(); }
	}

	public ICommand CmdBrowse { get; }
	public ICommand CmdOK { get; }
	public ICommand CmdCancel { get; }
}
