/*
 * Dark Fluent color palette filled from its companion XAML markup when constructed.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Themes.Fluent;

namespace Brilara.Encryptor.Classes.PaletteClasses;

public class DefaultDark : ColorPaletteResources
{
	public DefaultDark()
	{
		AvaloniaXamlLoader.Load(this);
	}

}
