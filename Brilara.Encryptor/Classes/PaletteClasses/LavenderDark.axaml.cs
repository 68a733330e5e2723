/*
 * Fluent theme color palette; every color it holds is read from the matching XAML markup.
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

public class LavenderDark : ColorPaletteResources
{
    public LavenderDark()
    {
        // Loading in the constructor means each new instance already carries its colors.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
