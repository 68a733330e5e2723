/*
 * Dark Fluent color palette of the ForestDark kind, filled from its companion XAML markup.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Themes.Fluent;

namespace Brilara.Encryptor.Classes.PaletteClasses;

public class ForestDark : ColorPaletteResources
{
	public ForestDark()
	{
		AvaloniaXamlLoader.Load(this);
	}

}
