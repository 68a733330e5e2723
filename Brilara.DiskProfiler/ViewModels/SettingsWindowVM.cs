using System.Collections.ObjectModel;
using System.Windows.Input;
using Brilara.Common.Core.Elementals;
using Brilara.DiskProfiler.Classes;
using Brilara.MVVM.Classes;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// Edits a copy of the settings; OK hands the copy back in ResultSetting.
/// </summary>
public class SettingsWindowVM : CobViewModel
{
	private readonly Translator translator = Translator.Instance;

	/// <summary>
	/// Edits a copy of the given settings
	/// </summary>
	public SettingsWindowVM(Settings settings)
	{
		ResultSetting = settings.Clone();
		// The languages are the language files found beside the program.
		if (Directory.Exists(ElementalToolsEx.PathLanguages))
		{
			foreach (string file in Directory.EnumerateFiles(ElementalToolsEx.PathLanguages, Constants.MaskLanguages).Order())
				Languages.Add(Path.GetFileNameWithoutExtension(file));
		}
		if (!Languages.Contains(ResultSetting.Language))
			Languages.Add(ResultSetting.Language);
		Themes = [new() { Caption = translator["ThemeSystem"], Value = (int)ThemeMode.System }, new() { Caption = translator["ThemeLight"], Value = (int)ThemeMode.Light }, new() { Caption = translator["ThemeDark"], Value = (int)ThemeMode.Dark }];
		Palettes = [new() { Caption = translator["PaletteDefault"], Value = (int)ThemePalette.Default }, new() { Caption = translator["PaletteLavender"], Value = (int)ThemePalette.Lavender }, new() { Caption = translator["PaletteForest"], Value = (int)ThemePalette.Forest }, new() { Caption = translator["PaletteNightTime"], Value = (int)ThemePalette.NightTime }];
		CmdOK = new CobRelayCommand(_ => CloseWith(CobDialogResult.OK));
		CmdCancel = new CobRelayCommand(_ => CloseWith(CobDialogResult.Cancel));
	}

	/// <summary>
	/// Gets the translated text of the key, for the captions of the view
	/// </summary>
	public string this[string key] => translator[key];

	/// <summary>
	/// Gets the title of the window
	/// </summary>
	public string Title => translator["Settings"];

	/// <summary>The edited settings.</summary>
	public Settings ResultSetting { get; }

	/// <summary>
	/// Gets the languages to choose from
	/// </summary>
	public ObservableCollection<string> Languages { get; } = [];

	/// <summary>
	/// Gets or sets the language of the user interface
	/// </summary>
	public string SelectedLanguage
	{
		get => ResultSetting.Language;
		set { ResultSetting.Language = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets the themes to choose from
	/// </summary>
	public Collection<CobListItem> Themes { get; }

	/// <summary>
	/// Gets or sets the chosen theme
	/// </summary>
	public CobListItem? SelectedTheme
	{
		get => Themes.FirstOrDefault(x => x.Value == (int)ResultSetting.Theme);
		set { ResultSetting.Theme = (ThemeMode)(value?.Value ?? 0); OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets the palettes to choose from
	/// </summary>
	public Collection<CobListItem> Palettes { get; }

	/// <summary>
	/// Gets or sets the chosen palette
	/// </summary>
	public CobListItem? SelectedPalette
	{
		get => Palettes.FirstOrDefault(x => x.Value == (int)ResultSetting.Palette);
		set { ResultSetting.Palette = (ThemePalette)(value?.Value ?? 0); OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets whether updates are checked at start
	/// </summary>
	public bool AutoCheckUpdates
	{
		get => ResultSetting.AutoCheckUpdates;
		set { ResultSetting.AutoCheckUpdates = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets whether the folder charts show their labels
	/// </summary>
	public bool ShowLabelsFolders
	{
		get => ResultSetting.ShowLabelsFolders;
		set { ResultSetting.ShowLabelsFolders = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets whether the extension charts show their labels
	/// </summary>
	public bool ShowLabelsExtensions
	{
		get => ResultSetting.ShowLabelsExtensions;
		set { ResultSetting.ShowLabelsExtensions = value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Gets or sets the seconds between two refreshes of the tables and charts while a run works
	/// </summary>
	public decimal UpdateUIFrequency
	{
		get => ResultSetting.UpdateUIFrequency;
		set { ResultSetting.UpdateUIFrequency = (int)value; OnPropertyChanged(); }
	}

	/// <summary>
	/// Closes the window with OK; the edited settings are in ResultSetting
	/// </summary>
	public ICommand CmdOK { get; }

	/// <summary>
	/// Closes the window without keeping the changes
	/// </summary>
	public ICommand CmdCancel { get; }

	private void CloseWith(CobDialogResult result)
	{
		Result.Result = result;
		OnSignalizeClose(EventArgs.Empty);
	}
}
