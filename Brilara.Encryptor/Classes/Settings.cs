/*
 * Holds user preferences (theme, palette, language, key storage folder, update and file-scanning
 * switches, and the symmetric buffer size) and stores them as key/value pairs in a UTF-8 .ini file
 * named after the application. The constructor fixes the file path and applies the defaults;
 * LoadFromFile then sets each property from its key or resets it to the same value SetDefault
 * uses. Enums are written as integers, and booleans and numbers in invariant culture. Some key
 * names differ from the property names, so renaming either side stops existing files from being
 * read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

using Avalonia.Media;
using Avalonia.Themes.Fluent;
using Avalonia;

using Brilara.Common.Core.Lists;

using Brilara.Encryptor.Enums;

using Brilara.Common.Core.Elementals;

namespace Brilara.Encryptor.Classes;

public class Settings
{
	private readonly string fileName;

	#region Properties

	public UiTheme Theme { get; set; }
	public UiThemePalette Palette { get; set; }
	public string Language { get; set; } = string.Empty;
	public string KeyStorage { get; set; } = string.Empty;
	public bool AutoCheckUpdates { get; set; } = true;
	public bool IgnoreJunctions { get; set; } = true;
	public bool IgnoreHiddenFiles { get; set; } = true;
	public int SymmetricBufferSize { get; set; }

	#endregion

	public Settings()
	{
		fileName = Path.Combine(ElementalPaths.PathLocalSettings, Path.ChangeExtension(AssemblyCore.ApplicationName, ".ini"));
		SetDefault();
	}

	public void LoadFromFile()
	{
		if (File.Exists(fileName))
		{
			var dict = new CobDictionary(false, true);
			dict.LoadFromFile(fileName, Encoding.UTF8);
			if (dict.KeyExists("Language"))
				this.Language = dict.GetValue("Language");
			else
				this.Language = "English";

			// Casting the integer to an enum is unchecked, so a number outside UiTheme's defined
			// members is accepted without error.
			if (dict.KeyExists("Theme"))
				this.Theme = (UiTheme)Convert.ToInt32(dict.GetValue("Theme"), CultureInfo.InvariantCulture);
			else
				this.Theme = UiTheme.OSDependent;

			if (dict.KeyExists("Palette"))
				this.Palette = (UiThemePalette)Convert.ToInt32(dict.GetValue("Palette"), CultureInfo.InvariantCulture);
			else
				this.Palette = UiThemePalette.Default;

			// The stored key is KeysFolder, not KeyStorage; when it is absent the standard keys
			// directory is used.
			if (dict.KeyExists("KeysFolder"))
				this.KeyStorage = dict.GetValue("KeysFolder");
			else
				this.KeyStorage = ElementalPaths.PathKeysDirectory;

			if (dict.KeyExists("CheckForUpdates"))
				this.AutoCheckUpdates = Convert.ToBoolean(dict.GetValue("CheckForUpdates"), CultureInfo.InvariantCulture);
			else
				this.AutoCheckUpdates = true;

			if (dict.KeyExists("IgnoreJunctions"))
				this.IgnoreJunctions = Convert.ToBoolean(dict.GetValue("IgnoreJunctions"), CultureInfo.InvariantCulture);
			else
				this.IgnoreJunctions = true;

			// The stored key is BufferSizeSymmetric; the fallback 65536 (64 × 1024) matches
			// SetDefault.
			if (dict.KeyExists("BufferSizeSymmetric"))
				this.SymmetricBufferSize = Convert.ToInt32(dict.GetValue("BufferSizeSymmetric"), CultureInfo.InvariantCulture);
			else
				this.SymmetricBufferSize = 65536;

			if (dict.KeyExists("IgnoreHiddenObjects"))
				this.IgnoreHiddenFiles = Convert.ToBoolean(dict.GetValue("IgnoreHiddenObjects"), CultureInfo.InvariantCulture);
			else
				this.IgnoreHiddenFiles = true;
		}
		else
			SetDefault();
	}

	public void SaveToFile()
	{
		// CreateDirectory does nothing when the folder already exists, so no existence check is
		// needed before it.
		Directory.CreateDirectory(ElementalPaths.PathLocalSettings);
		var dict = new CobDictionary(false, true);
		dict.AddPair("Language", this.Language);
		dict.AddPair("Theme", ((int)this.Theme).ToString(CultureInfo.InvariantCulture));
		dict.AddPair("Palette", ((int)this.Palette).ToString(CultureInfo.InvariantCulture));
		dict.AddPair("KeysFolder", this.KeyStorage);
		dict.AddPair("CheckForUpdates", this.AutoCheckUpdates.ToString(CultureInfo.InvariantCulture));
		dict.AddPair("IgnoreJunctions", this.IgnoreJunctions.ToString(CultureInfo.InvariantCulture));
		dict.AddPair("BufferSizeSymmetric", this.SymmetricBufferSize.ToString(CultureInfo.InvariantCulture));
		dict.AddPair("IgnoreHiddenObjects", this.IgnoreHiddenFiles.ToString(CultureInfo.InvariantCulture));
		dict.SaveToFile(fileName, Encoding.UTF8);
	}

	/// <summary>
	/// Keep these values in step with the fallbacks in LoadFromFile, because a missing file goes
	/// through this method and a missing key through those branches.
	/// </summary>
	public void SetDefault()
	{
		this.Theme = UiTheme.OSDependent;
		this.Palette = UiThemePalette.Default;
		this.Language = "English";
		this.KeyStorage = ElementalPaths.PathKeysDirectory;
		this.AutoCheckUpdates = true;
		this.IgnoreJunctions = true;
		this.IgnoreHiddenFiles = true;
		this.SymmetricBufferSize = 65536;
	}

}
