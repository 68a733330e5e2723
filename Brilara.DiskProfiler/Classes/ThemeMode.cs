namespace Brilara.DiskProfiler.Classes;

/// <summary>The light or dark look of the windows.</summary>
public enum ThemeMode
{
	/// <summary>Follows the system.</summary>
	System = 0,
	Light,
	Dark
}

/// <summary>The colours of the theme.</summary>
public enum ThemePalette
{
	Default = 0,
	Lavender,
	Forest,
	NightTime
}
