/*
 * Event data carrying an optional new theme and an optional new palette; either may be null.
 */
using Brilara.Encryptor.Enums;
using System;

namespace Brilara.Encryptor.EventArgs;

public class ThemeOrPaletteChangedEventArgs(UiTheme? newTheme, UiThemePalette? newPalette) : System.EventArgs
{
	public UiTheme? NewTheme { get; set; } = newTheme;
	public UiThemePalette? NewPalette { get; set; } = newPalette;

}
