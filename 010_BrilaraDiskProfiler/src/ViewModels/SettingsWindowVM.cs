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

	public string this[string key] => translator[key];

	public string Title => translator["Settings"];

	/// <summary>The edited settings.</summary>
	public Settings ResultSetting { get; }

	public ObservableCollection<string> Languages { get; } = [];

	public string SelectedLanguage
	{
		get => ResultSetting.Language;
		set { ResultSetting.Language = value; OnPropertyChanged(); }
	}

	public Collection<CobListItem> Themes { get; }

	public CobListItem? SelectedTheme
	{
		get => Themes.FirstOrDefault(x => x.Value == (int)ResultSetting.Theme);
		set { ResultSetting.Theme = (ThemeMode)(value?.Value ?? 0); OnPropertyChanged(); }
	}

	public Collection<CobListItem> Palettes { get; }

	public CobListItem? SelectedPalette
	{
		get => Palettes.FirstOrDefault(x => x.Value == (int)ResultSetting.Palette);
		set { ResultSetting.Palette = (ThemePalette)(value?.Value ?? 0); OnPropertyChanged(); }
	}

	public bool AutoCheckUpdates
	{
		get => ResultSetting.AutoCheckUpdates;
		set { ResultSetting.AutoCheckUpdates = value; OnPropertyChanged(); }
	}

	public bool ShowLabelsFolders
	{
		get => ResultSetting.ShowLabelsFolders;
		set { ResultSetting.ShowLabelsFolders = value; OnPropertyChanged(); }
	}

	public bool ShowLabelsExtensions
	{
		get => ResultSetting.ShowLabelsExtensions;
		set { ResultSetting.ShowLabelsExtensions = value; OnPropertyChanged(); }
	}

	public decimal UpdateUIFrequency
	{
		get => ResultSetting.UpdateUIFrequency;
		set { ResultSetting.UpdateUIFrequency = (int)value; OnPropertyChanged(); }
	}

	public ICommand CmdOK { get; }
	public ICommand CmdCancel { get; }

	private void CloseWith(CobDialogResult result)
	{
		Result.Result = result;
		OnSignalizeClose(EventArgs.Empty);
	}
}
