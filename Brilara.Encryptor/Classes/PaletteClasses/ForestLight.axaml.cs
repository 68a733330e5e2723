/*
 * Fluent theme color palette whose color values come from the paired XAML markup, not from code.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Themes.Fluent;

namespace Brilara.Encryptor.Classes.PaletteClasses;

public class ForestLight : ColorPaletteResources
{
    public ForestLight()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Fills this instance from the paired markup; without this call the palette stays empty.
    /// </summary>
    private void InitializeComponent()
    {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
