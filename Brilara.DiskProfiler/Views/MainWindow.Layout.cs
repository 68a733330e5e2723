/*
 * Builds the row templates for folder and extension statistics lists, and supplies the pause icon
 * converter. Each template calls CreateItemRow with its own icon resource key. The row is a
 * horizontal panel holding a 15-by-15 vector icon and a text block bound one-way to the item's
 * Name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Brilara.DiskProfiler.Converters;
using Brilara.DiskProfiler.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace Brilara.DiskProfiler.Views
{
    public partial class MainWindow : Window
    {
        #region Layout

        private static BoolToPauseIcon CreatePauseIconConverter() => new();

        private IDataTemplate CreateFolderTemplate() =>
            new FuncDataTemplate<StatItemFS>((_, _) => CreateItemRow("ImgFolder", nameof(StatItemFS.Name)));

        private IDataTemplate CreateExtensionTemplate() =>
            new FuncDataTemplate<StatItemExtensions>((_, _) => CreateItemRow("ImgFile", nameof(StatItemExtensions.Name)));

        private Control CreateItemRow(string imageKey, string textPath)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };

            var icon = new Path
            {
                Width = 15d,
                Height = 15d,
                Margin = new Thickness(3d, 1d, 5d, 1d),
                Stretch = Stretch.Uniform
            };
            // If the key is missing or the resource is not a Geometry, the icon keeps no path data
            // and draws nothing rather than throwing.
            if (this.FindResource(imageKey) is Geometry geometry)
                icon.Data = geometry;
            // Fill follows the resource observable, so when that foreground resource changes, for
            // example on a theme switch, the icon is recoloured.
            icon.Bind(Shape.FillProperty, icon.GetResourceObservable(Constants.ForegroundColor));
            panel.Children.Add(icon);

            var text = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            // The path resolves against the row's DataContext, which the data template host sets
            // to the item being displayed.
            text.Bind(TextBlock.TextProperty, new Binding(textPath, BindingMode.OneWay));
            panel.Children.Add(text);

            return panel;
        }

        #endregion Layout
    }
}
