/*
 * Fluent theme color palette built from its paired XAML markup, which supplies every color value.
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

public class NightTimeLight : ColorPaletteResources
{
    public NightTimeLight()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Reads the paired markup into this instance; skipping it leaves the palette's colors unset.
    /// </summary>
    private void InitializeComponent()
    {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
