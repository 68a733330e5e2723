/*
 * A Fluent theme color palette whose colors come from the XAML markup compiled for this class.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace Brilara.DiskProfiler.Classes.PaletteClasses
{
    public class LavenderLight : ColorPaletteResources
    {
        public LavenderLight()
        {
            // Loading here means each new instance already holds its colors.
            InitializeComponent();
        }
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
