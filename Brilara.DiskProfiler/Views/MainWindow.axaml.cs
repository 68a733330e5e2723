/*
 * Code-behind for the main window, driven by events from its view model. The constructor builds
 * the name-cell templates, reads the primary screen size, restores the saved window size, and
 * creates the view model as DataContext. It then applies theme and palette by calling the
 * property-changed handler directly, before subscribing to the view model's events. Log text,
 * loaded directory data, close requests and theme or palette changes then flow from the view model
 * into the UI. On close the size is saved, the handlers are detached and the view model is
 * disposed, and closing is refused while the view model reports work in progress.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Brilara.DiskProfiler.Classes;
using Brilara.DiskProfiler.ViewModels;
using Brilara.MVVM.Avalonia;
using System.ComponentModel;
using System.Globalization;
using PaletteClasses = Brilara.DiskProfiler.Classes.PaletteClasses;

namespace Brilara.DiskProfiler.Views;

// Main window and its service methods
public partial class MainWindow : Window {
  #region fields

  /// <summary>
  /// Bounds size of the primary screen, or null when there is none; LoadPositions passes it, or
  /// zeros, to Positions.
  /// </summary>
  private readonly PixelSize? size;

  #endregion
  #region properties

  public MainWindowVM Vm { get; }

  #endregion
  #region constructor

  public MainWindow() {
    InitializeComponent();
    // The name cells of the folder tree and of the extensions table.
    Resources[Constants.TreeTemplateName] = CreateFolderTemplate();
    Resources[Constants.TreeTemplateNameExt] = CreateExtensionTemplate();

    Screen? activeScreen = Screens.Primary;
    // Must be set before LoadPositions below, which reads it.
    size = ((activeScreen == null) ? null : activeScreen.Bounds.Size);

    if (!Avalonia.Controls.Design.IsDesignMode) {
      // Resize according your configuration
      LoadPositions();
    }

    // Get the View Model
    Vm = new MainWindowVM();
    DataContext = Vm;

    // Set the proper theme resource
    EvPropertyChanged(null, new PropertyChangedEventArgs(nameof(MainWindowVM.Theme)));
    EvPropertyChanged(null, new PropertyChangedEventArgs(nameof(MainWindowVM.Palette)));

    // Assing handlers
    Vm.Owner = this;
    // Subscribed only after the initial apply, so that apply does not depend on the view model
    // raising events.
    Vm.PropertyChanged += EvPropertyChanged;
    Vm.LogArrived += EvLogArrived;
    Vm.DirectoryDataArrived += EvDirectoryDataArrived;
    Vm.SignalizeClose += EvCloseSignalized;

    // Assigns dialogs
    RegisterDialogs();

    // Assign the colors
    SetVmColors();
  }

  #endregion
  #region handlers

  private void EvCloseSignalized(object? sender, EventArgs e) {
    Close();
  }

  private void EvDirectoryDataArrived(object? sender, EventArgs e) {
    // Expand if data available
    foreach (var item in dataTree.Source.Rows.ToList()) {
      // ToList iterates a snapshot, since setting IsExpanded adds child rows to the collection;
      // only non-expandable rows are skipped.
      if (item is IExpanderRow<StatItemFS> model) {
        // A model without a ParentId is a top-level item, so only the first level is expanded and
        // deeper levels stay collapsed.
        if (!model.Model.ParentId.HasValue) { model.IsExpanded = true; } // Expand first level rows
      }
    }
  }

  /// <summary>
  /// Recuperates the Window Position.
  /// </summary>
  private void LoadPositions() {
    String filePath = Path.Combine(ElementalToolsEx.PathLocalSettings, Path.ChangeExtension(String.Format(CultureInfo.InvariantCulture, Constants.LatestPositionsFn, Constants.AppName), Constants.ExtSettings));
    // Without a primary screen both default dimensions are 0.
    Classes.Positions pos = new(size.HasValue ? size.Value.Width : 0, size.HasValue ? size.Value.Height : 0);

    pos.LoadFromFile(filePath);
    Width = pos.Width;
    Height = pos.Height;

    // Width and Height are assigned first, so the window has a stored normal size as well as the
    // maximized state.
    if (pos.IsMaximized) { WindowState = WindowState.Maximized; }
  }

  /// <summary>
  /// Stores the Window Position.
  /// </summary>
  private void SavePositions() {
    // A minimized window is skipped, so its dimensions never overwrite the stored ones.
    if (WindowState != WindowState.Minimized) {
      String filePath = Path.Combine(ElementalToolsEx.PathLocalSettings, Path.ChangeExtension(String.Format(CultureInfo.InvariantCulture, Constants.LatestPositionsFn, Constants.AppName), Constants.ExtSettings));
      // Width and Height are doubles and are truncated toward zero by the cast.
      Classes.Positions pos = new(0, 0) { Width = (Int32)Width, Height = (Int32)Height, IsMaximized = (WindowState == WindowState.Maximized) };

      if (pos.IsMaximized) {
        // The maximized size is stored reduced; for example, 1920x1080 is saved as 1820x920.
        pos.Width -= 100;
        pos.Height -= 160;
      }

      pos.SaveToFile(filePath);
    }
  }

  /// <summary>
  /// Some log text has arived
  /// </summary>
  private void EvLogArrived(object? sender, EventArgs e) {
    // InvokeAsync posts the update to the UI thread, so the event can be raised from any thread.
    // The viewer is replaced with the whole of Vm.LogText each time rather than appended to.
    Dispatcher.UIThread.InvokeAsync(() => {
      LogViewer.Text = Vm.LogText;
      // LineCount - 1 is the index of the last line.
      LogViewer.ScrollTo(LogViewer.LineCount - 1, 0); // Just scroll all the way down
    });
  }

  /// <summary>
  /// Register the dialogs allowed by the application
  /// </summary>
  private static void RegisterDialogs() {
    // The constants are the keys under which the dialog manager maps dialog names to window types;
    // this runs on every construction of the window.
    BrilaraDialogManager.RegisterDialog(Constants.DlgSettings, typeof(SettingsWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgAbout, typeof(AboutWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgDialogBox, typeof(DialogBox));
    BrilaraDialogManager.RegisterDialog(Constants.DlgMessageBox, typeof(MessageBox));
    BrilaraDialogManager.RegisterDialog(Constants.DlgWorkWindow, typeof(WorkWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgFilterWindow, typeof(FilterWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgDetailsWindow, typeof(DetailsWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgUpdateWindow, typeof(UpdateWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgHistory, typeof(HistoryWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgTranslation, typeof(TranslationWindow));
    BrilaraDialogManager.RegisterDialog(Constants.DlgTextReader, typeof(ReaderWindow));
  }

  /// <summary>
  /// Handle theme change
  /// </summary>
  private void EvPropertyChanged(object? sender, PropertyChangedEventArgs e) {
    // Any other property name is ignored.
    if (e.PropertyName == nameof(MainWindowVM.Theme)) {
      ChangeTheme();
      SetVmColors();
    } else if (e.PropertyName == nameof(MainWindowVM.Palette)) {
      ChangePalette();
      SetVmColors();
    }
  }

  /// <summary>
  /// Sets the different colors for the appearance of the main text box and queue for each theme
  /// </summary>
  private void SetVmColors() {
    // Change the ViewModel controls colors
    if (Application.Current.TryGetResource(Constants.ForegroundColor, Application.Current.ActualThemeVariant, out var foreground)) {
      // Only solid-color brushes are copied. The lookup uses the actual theme variant, so it must
      // run after ChangeTheme or ChangePalette has updated the application.
      if (foreground is ISolidColorBrush color) Vm.ForegroundColor = (SolidColorBrush)color;
    }
    if (Application.Current.TryGetResource(Constants.BackgroundColor, Application.Current.ActualThemeVariant, out var background)) {
      if (background is ISolidColorBrush color) Vm.BackgroundColor = (SolidColorBrush)color;
    }
  }

  /// <summary>
  /// Applies the theme change to the UI
  /// </summary>
  private void ChangeTheme() {
    // Any ThemeMode other than Light or Dark maps to ThemeVariant.Default.
    if (Vm.Theme == ThemeMode.Light) {
      Application.Current.RequestedThemeVariant = ThemeVariant.Light;
    } else if (Vm.Theme == ThemeMode.Dark) {
      Application.Current.RequestedThemeVariant = ThemeVariant.Dark;
    } else {
      Application.Current.RequestedThemeVariant = ThemeVariant.Default;
    }
  }

  /// <summary>
  /// Sets the different colors for the palette chosen
  /// </summary>
  private void ChangePalette() {
    ColorPaletteResources lightPalette;
    ColorPaletteResources darkPalette;

    // An unrecognized palette falls back to the Default pair.
    switch (Vm.Palette) {
      case ThemePalette.Default:
        lightPalette = new PaletteClasses.DefaultLight();
        darkPalette = new PaletteClasses.DefaultDark();
        break;
      case ThemePalette.Lavender:
        lightPalette = new PaletteClasses.LavenderLight();
        darkPalette = new PaletteClasses.LavenderDark();
        break;
      case ThemePalette.Forest:
        lightPalette = new PaletteClasses.ForestLight();
        darkPalette = new PaletteClasses.ForestDark();
        break;
      case ThemePalette.NightTime:
        lightPalette = new PaletteClasses.NightTimeLight();
        darkPalette = new PaletteClasses.NightTimeDark();
        break;
      default:
        lightPalette = new PaletteClasses.DefaultLight();
        darkPalette = new PaletteClasses.DefaultDark();
        break;
    }

    // Recreate the theme with the new colors
    var app = Avalonia.Application.Current;

    var newTheme = new FluentTheme();
    // Clear removes whatever palettes the new theme starts with, so only the two chosen ones
    // remain.
    newTheme.Palettes.Clear();
    newTheme.Palettes.Add(ThemeVariant.Light, lightPalette);
    newTheme.Palettes.Add(ThemeVariant.Dark, darkPalette);

    // Only the first FluentTheme found is replaced.
    var existingTheme = app.Styles.FirstOrDefault(s => s is FluentTheme) as FluentTheme;
    if (existingTheme != null) {
      app.Styles.Remove(existingTheme);
    }

    // Index 0 keeps the theme first, so styles added after it can still override its settings.
    app.Styles.Insert(0, newTheme);

    // Force a refresh
    var currentTheme = app.RequestedThemeVariant;
    // Setting a different variant and then restoring the original re-raises the variant change, so
    // resources resolve against the new palettes.
    app.RequestedThemeVariant = ThemeVariant.Default;
    app.RequestedThemeVariant = currentTheme;
  }

  /// <summary>
  /// Window has been closed
  /// </summary>
  private void EvWindowClosed(object? sender, EventArgs e) {
    // Saved first, while the window's size and state are still readable.
    SavePositions();

    Vm.PropertyChanged -= EvPropertyChanged;
    Vm.LogArrived -= EvLogArrived;
    Vm.DirectoryDataArrived -= EvDirectoryDataArrived;
    Vm.SignalizeClose -= EvCloseSignalized;

    // Disposed only after all four handlers are detached.
    Vm.Dispose();
  }

  /// <summary>
  /// A window closing event raised
  /// </summary>
  private void EvClosing(object? sender, WindowClosingEventArgs e) {
    // Closing is cancelled for as long as Vm.Working is true.
    e.Cancel = Vm.Working;
  }

  private async void EvTreeDoubleTappedAsync(object? sender, TappedEventArgs e) {
    // Details are shown only for a TreeDataGrid sender with exactly one selected row.
    if (sender is TreeDataGrid && dataTree.RowSelection != null && dataTree.RowSelection.SelectedItems.Count == 1) {
      StatItemFS? selectedItem = dataTree.RowSelection.SelectedItem as StatItemFS;

      if (selectedItem != null) {
        // ConfigureAwait(true) resumes on the UI context, which the details dialog needs.
        await Vm.ShowDetailsAsync(selectedItem).ConfigureAwait(true);
      }
    }
  }
  #endregion
}
