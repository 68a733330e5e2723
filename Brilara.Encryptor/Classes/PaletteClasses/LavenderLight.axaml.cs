/*
 * Fluent theme color palette whose colors are defined in the paired XAML file rather than in code.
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

public class LavenderLight : ColorPaletteResources
{
    public LavenderLight()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Applies the paired markup to this instance, which sets its palette properties.
    /// </summary>
    private void InitializeComponent()
    {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
