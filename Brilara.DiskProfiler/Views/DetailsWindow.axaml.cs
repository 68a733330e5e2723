/*
 * Shows a dialog built around a DetailsWindowVM, created from an optional StatItemFS and a
 * collection of items, that serves as its data context. On construction it reads the saved width,
 * height and maximized state from a settings file named after the app. The primary screen's size
 * supplies the defaults, and this loading is skipped in design mode. On close it unsubscribes from
 * the view model's close signal, disposes the view model and saves the current size.
 * Double-tapping exactly one selected grid row passes that item to the view model's
 * SelectNewFolder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using Brilara.DiskProfiler.Classes;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;
using System.Globalization;
using System.IO;
using Brilara.Common.Core.Elementals;

namespace Brilara.DiskProfiler.Views;

public partial class DetailsWindow : BrilaraDialog
{
    /// <summary>
    /// Primary screen pixel size captured in the constructor; if no primary screen is reported it
    /// stays null and LoadPositions passes 0 for both defaults.
    /// </summary>
    private readonly PixelSize? size;

    public DetailsWindowVM VM { get; }

    #region Constructors

    public DetailsWindow()
        : this(null, []) { }

    public DetailsWindow(StatItemFS? item, IEnumerable<StatItemFS> fsItems)
    {
        InitializeComponent();
        Screen? screen = Screens.Primary;
        size = screen?.Bounds.Size;
        // Must run after size is set, since LoadPositions uses it for its defaults.
        if (!Design.IsDesignMode) LoadPositions();

        VM = new(item, fsItems)
        {
            Owner = this
        };
        VM.SignalizeClose += EvClosedSignalized;
        DataContext = VM;
    }

    private void LoadPositions()
    {
        string fullPath = Path.Combine(
            ElementalToolsEx.PathLocalSettings,
            Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, Constants.LatestPositionsDetailsFn, Constants.AppName), Constants.ExtSettings)
        );
        PositionsDetails positions = new(size?.Width ?? 0, size?.Height ?? 0);
        positions.LoadFromFile(fullPath);
        Width = positions.Width;
        Height = positions.Height;
        if (positions.IsMaximized) WindowState = WindowState.Maximized;
    }

    private void SavePositions()
    {
        // A minimized window's size is not written, so the previously saved values stay in the
        // file.
        if (WindowState != WindowState.Minimized)
        {
            string fullPath = Path.Combine(
                ElementalToolsEx.PathLocalSettings,
                Path.ChangeExtension(string.Format(CultureInfo.InvariantCulture, Constants.LatestPositionsDetailsFn, Constants.AppName), Constants.ExtSettings)
            );
            PositionsDetails positions = new(0, 0)
            {
                Width = (int)Width,
                Height = (int)Height,
                IsMaximized = WindowState == WindowState.Maximized
            };
            if (positions.IsMaximized)
            {
                // Maximized size is stored reduced, e.g. 1920x1080 is saved as 1820x920 with
                // IsMaximized true.
                positions.Width -= 100;
                positions.Height -= 160;
            }
            positions.SaveToFile(fullPath);
        }
    }

    #endregion

    #region Injected methods

    private void EvClosedSignalized(object? sender, EventArgs e) => Close();

    private void EvClosed(object? sender, EventArgs e)
    {
        // Detached before disposal so the view model no longer refers to this window's handler.
        VM.SignalizeClose -= EvClosedSignalized;
        VM.Dispose();
        SavePositions();
    }

    private void EvDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Ignored unless the sender is a TreeDataGrid with exactly one selected row holding a
        // StatItemFS.
        if (sender is TreeDataGrid && dataGrid.RowSelection is not null && dataGrid.RowSelection.SelectedItems.Count == 1 &&
            dataGrid.RowSelection.SelectedItem is StatItemFS statItemFS)
            VM.SelectNewFolder(statItemFS);
    }

    #endregion
}
