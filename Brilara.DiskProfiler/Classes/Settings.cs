using System.Globalization;
using System.Text;
using Brilara.Common.Core.Lists;

namespace Brilara.DiskProfiler.Classes;

/// <summary>
/// The program's settings, kept in "Brilara DiskProfiler.ini" in the local settings folder.
/// </summary>
public class Settings
{
	/// <summary>
	/// Gets or sets the light or dark look
	/// </summary>
	public ThemeMode Theme { get; set; }

	/// <summary>
	/// Gets or sets the colours of the theme
	/// </summary>
	public ThemePalette Palette { get; set; }

	/// <summary>
	/// Gets or sets the language of the user interface
	/// </summary>
	public string Language { get; set; } = Constants.DefaultLanguage;

	/// <summary>
	/// Gets or sets whether updates are checked at start
	/// </summary>
	public bool AutoCheckUpdates { get; set; } = true;

	/// <summary>
	/// Gets or sets whether the extension charts show their labels
	/// </summary>
	public bool ShowLabelsExtensions { get; set; } = true;

	/// <summary>
	/// Gets or sets whether the folder charts show their labels
	/// </summary>
	public bool ShowLabelsFolders { get; set; } = true;
	/// <summary>Seconds between two refreshes of the tables and charts while a run works.</summary>
	public int UpdateUIFrequency { get; set; } = 5;

	/// <summary>
	/// Returns a copy of the settings
	/// </summary>
	public Settings Clone() => (Settings)MemberwiseClone();

	/// <summary>
	/// A missing file or key keeps the default value.
	/// </summary>
	public void LoadFromFile(string fileName)
	{
		if (!File.Exists(fileName))
			return;

		var dict = new CobDictionary(false, true);
		dict.LoadFromFile(fileName, Encoding.UTF8);
		if (dict.KeyExists(Constants.InitialTheme))
			Theme = (ThemeMode)Convert.ToInt32(dict.GetValue(Constants.InitialTheme), CultureInfo.InvariantCulture);
		if (dict.KeyExists(Constants.InitialPalette))
			Palette = (ThemePalette)Convert.ToInt32(dict.GetValue(Constants.InitialPalette), CultureInfo.InvariantCulture);
		if (dict.KeyExists(Constants.InitialLanguage))
			Language = dict.GetValue(Constants.InitialLanguage);
		if (dict.KeyExists(Constants.InitialAutoUpdate))
			AutoCheckUpdates = Convert.ToBoolean(dict.GetValue(Constants.InitialAutoUpdate), CultureInfo.InvariantCulture);
		if (dict.KeyExists(Constants.InitialShowLabelsExtensions))
			ShowLabelsExtensions = Convert.ToBoolean(dict.GetValue(Constants.InitialShowLabelsExtensions), CultureInfo.InvariantCulture);
		if (dict.KeyExists(Constants.InitialShowLabelsFolders))
			ShowLabelsFolders = Convert.ToBoolean(dict.GetValue(Constants.InitialShowLabelsFolders), CultureInfo.InvariantCulture);
		if (dict.KeyExists(Constants.InitialUpdateFrequency))
			UpdateUIFrequency = Convert.ToInt32(dict.GetValue(Constants.InitialUpdateFrequency), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Saves the settings to the .ini file
	/// </summary>
	public void SaveToFile(string fileName)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
		var dict = new CobDictionary(false, true);
		dict.AddPair(Constants.InitialTheme, ((int)Theme).ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialPalette, ((int)Palette).ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialLanguage, Language);
		dict.AddPair(Constants.InitialAutoUpdate, AutoCheckUpdates.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialShowLabelsExtensions, ShowLabelsExtensions.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialShowLabelsFolders, ShowLabelsFolders.ToString(CultureInfo.InvariantCulture));
		dict.AddPair(Constants.InitialUpdateFrequency, UpdateUIFrequency.ToString(CultureInfo.InvariantCulture));
		dict.SaveToFile(fileName, Encoding.UTF8);
	}
}
