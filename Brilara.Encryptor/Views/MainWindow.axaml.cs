/*
 * Code-behind for the main window: it builds the view model, wires it to the window, applies the
 * saved theme and palette, restores the window size and registers the dialog windows by name. The
 * constructor subscribes to the view model's events before loading anything, so theme, palette and
 * log changes reach the UI from the start. Keys load on the first activation. Closing is refused
 * while the view model is working. Once closed, the window saves its size, unsubscribes and
 * disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Reflection.PortableExecutable;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Brilara.Encryptor.Classes;
using Brilara.Encryptor.ViewModels;
using Brilara.MVVM.Avalonia;
using PaletteClasses = Brilara.Encryptor.Classes.PaletteClasses;
using Window = Avalonia.Controls.Window;

namespace Brilara.Encryptor.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Created once in the constructor and also used as the DataContext, so bindings and
    /// code-behind share one instance.
    /// </summary>
    public MainWindowVM Vm { get; }
    private bool firstTime = true;
    
    public MainWindow()
    {
        InitializeComponent();
        Vm = new MainWindowVM();
        Vm.ThemeOrPaletteChanged += ThemeOrPaletteChanged;
        Vm.LogArrived += LogArrived;
        Vm.Owner = this;
        DataContext = Vm;
        LoadSettings();
        LoadPositions();
        RegisterDialogs();
    }

    /// <summary>
    /// Can be raised off the UI thread, so the update is posted to the dispatcher. It replaces the
    /// whole text, then scrolls to LineCount - 1, the index of the last line.
    /// </summary>
    private void LogArrived(object? sender, System.EventArgs e)
    {
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            LogViewer.Text = Vm.LogText;
            LogViewer.ScrollTo(LogViewer.LineCount - 1, 0);
        });
    }

    /// <summary>
    /// Maps each name to a window type in the dialog manager, so dialogs can be opened by name.
    /// </summary>
    public static void RegisterDialogs()
    {
        BrilaraDialogManager.RegisterDialog("OptionsDialog", typeof(OptionsWindow));
        BrilaraDialogManager.RegisterDialog("MessageBoxDialog", typeof(MessageBox));
        BrilaraDialogManager.RegisterDialog("MessageDialogDialog", typeof(MessageDialog));
        BrilaraDialogManager.RegisterDialog("CreateKeyPairDialog", typeof(KeyWindow));
        BrilaraDialogManager.RegisterDialog("ChangePasswordDialog", typeof(KeyEditWindow));
        BrilaraDialogManager.RegisterDialog("EncryptionDialog", typeof(CryptoWindow));
        BrilaraDialogManager.RegisterDialog("DecryptionDialog", typeof(DecryptoWindow));
        BrilaraDialogManager.RegisterDialog("AboutDialog", typeof(AboutWindow));
        BrilaraDialogManager.RegisterDialog("ReaderDialog", typeof(ReaderWindow));
        BrilaraDialogManager.RegisterDialog("UpdateDialog", typeof(UpdateWindow));
    }

    /// <summary>
    /// The primary screen's working area is passed in and is null when there is no primary screen.
    /// A maximized window gets the default size first, so leaving the maximized state gives a
    /// default-sized window rather than the saved one.
    /// </summary>
    private void LoadPositions()
    {
        Positions positions = new (Screens.Primary?.WorkingArea.Width, Screens.Primary?.WorkingArea.Height);
        positions.LoadFromFile();
        Width = positions.Width;
        Height = positions.Height;
        // Once restored, a window that was not maximized keeps the saved size and normal state.
        if (!positions.IsMaximized) return;
        Width = positions.DefaultWidth;
        Height = positions.DefaultHeight;
        WindowState = WindowState.Maximized;
    }

    /// <summary>
    /// Width and Height are truncated to int. When the window is maximized they hold the maximized
    /// size, and the saved flag tells LoadPositions to ignore them.
    /// </summary>
    private void SavePositions()
    {
        Positions positions = new (Screens.Primary?.WorkingArea.Width, Screens.Primary?.WorkingArea.Height)
        {
            Width = (int) Width,
            Height = (int) Height,
            IsMaximized = WindowState == WindowState.Maximized
        };
        positions.SaveToFile();
    }
    
    /// <summary>
    /// Applies the theme before the palette, because ChangePalette reads the requested theme
    /// variant.
    /// </summary>
    private static void LoadSettings()
    {
        Settings settings = new ();
        settings.LoadFromFile();
        ChangeTheme(settings.Theme);
        ChangePalette(settings.Palette);
    }
    
    /// <summary>
    /// Either value may be absent. Only the values present are applied, so a palette-only change
    /// leaves the theme alone.
    /// </summary>
    private void ThemeOrPaletteChanged(object? sender, EventArgs.ThemeOrPaletteChangedEventArgs e)
    {
        if (e.NewTheme.HasValue)
            ChangeTheme(e.NewTheme.Value);
        if (e.NewPalette.HasValue)
            ChangePalette(e.NewPalette.Value);
    }
    
    /// <summary>
    /// OSDependent and any unlisted value both map to Default, which follows the system setting.
    /// </summary>
    private static void ChangeTheme(Enums.UiTheme theme)
    {
        switch (theme)
        {
            case Enums.UiTheme.Light:
                Application.Current!.RequestedThemeVariant = ThemeVariant.Light;
                break;
            
            case Enums.UiTheme.Dark:
                Application.Current!.RequestedThemeVariant = ThemeVariant.Dark;
                break;
            
            case Enums.UiTheme.OSDependent:
            default:
                Application.Current!.RequestedThemeVariant = ThemeVariant.Default;
                break;
        }
    }
    
    /// <summary>
    /// Builds a new FluentTheme from the chosen light/dark pair. An unlisted value falls back to
    /// the Default pair.
    /// </summary>
    private static void ChangePalette(Enums.UiThemePalette uiThemePalette)
    {
        ColorPaletteResources lightColors;
        ColorPaletteResources darkColors;
        
        switch (uiThemePalette)
        {
            case Enums.UiThemePalette.Default:
                lightColors = new PaletteClasses.DefaultLight();
                darkColors = new PaletteClasses.DefaultDark();
                break;

            case Enums.UiThemePalette.Lavender:
                lightColors = new PaletteClasses.LavenderLight();
                darkColors = new PaletteClasses.LavenderDark();
                break;

            case Enums.UiThemePalette.Forest:
                lightColors = new PaletteClasses.ForestLight();
                darkColors = new PaletteClasses.ForestDark();
                break;

            case Enums.UiThemePalette.NightTime:
                lightColors = new PaletteClasses.NightTimeLight();
                darkColors = new PaletteClasses.NightTimeDark();
                break;

            default:
                lightColors = new PaletteClasses.DefaultLight();
                darkColors = new PaletteClasses.DefaultDark();
                break;
        }
        
        var app = Application.Current!;
        var currentTheme = new FluentTheme();
        // Clearing first means the two Add calls meet no existing Light or Dark entry.
        currentTheme.Palettes.Clear();
        currentTheme.Palettes.Add(ThemeVariant.Light, lightColors);
        currentTheme.Palettes.Add(ThemeVariant.Dark, darkColors);

        // Only the first FluentTheme found is removed. The new one goes in at index 0, so styles
        // after it can still override it.
        var oldTheme = app.Styles.FirstOrDefault(s => s is FluentTheme) as FluentTheme;
        if (oldTheme != null)
        {
            app.Styles.Remove(oldTheme);
        }
        
        app.Styles.Insert(0, currentTheme);
        // Setting the variant to Default and then back re-applies the current variant, so controls
        // pick up the new palette.
        var variant = app.RequestedThemeVariant;
        app.RequestedThemeVariant = ThemeVariant.Default;
        app.RequestedThemeVariant = variant;
    }

    /// <summary>
    /// Unsubscribes before disposing, so no event reaches this window from a disposed view model.
    /// </summary>
    private void EvClosed(object? sender, System.EventArgs e)
    {
        SavePositions();
        Vm.ThemeOrPaletteChanged -= ThemeOrPaletteChanged;
        Vm.LogArrived -= LogArrived;
        Vm.Dispose();
    }

    private async void EvWindowActivated(object? sender, System.EventArgs e)
    {
        // Keys load on the first activation rather than in the constructor. The flag is cleared
        // before the load, so an activation while it runs does not load them again.
        if (!firstTime) return;
        firstTime = false;
        await Vm.LoadKeysAsync();
    }

    /// <summary>
    /// Rebuilds the whole list from the grid on every change instead of applying only the added or
    /// removed rows. The cast expects every row to be a KeyToken.
    /// </summary>
    private void EvSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        Vm.SelectedKeys.Clear();
        foreach (var item in dgKeys.SelectedItems)
            Vm.SelectedKeys.Add((KeyToken) item);
    }

    /// <summary>
    /// Keeps the window open while the view model reports work in progress.
    /// </summary>
    private void EvClosing(object? sender, WindowClosingEventArgs e)
    {
        e.Cancel = Vm.Working;
    }
}
