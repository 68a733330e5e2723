/*
 * The main-window view model of a disk-usage profiler built on Avalonia. It exposes localized,
 * bindable state (theme, palette, stats strings, tab titles and log text), two tree-grid sources,
 * four LiveCharts pie-series collections and the window's commands. A scan starts in WorkAsync
 * once the job dialog returns OK: it creates a WorkingModel and polls it on a fixed delay, copying
 * running totals into the Stats properties and appending its log lines until the model completes
 * or is cancelled. Every few ticks the same loop also refreshes the charts and grids. Loading a
 * history entry fills those collections from HistoryModel instead of a live model. The Working and
 * Paused setters re-query command availability, and the constructor loads and applies settings
 * before it builds the commands and columns that read localized text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using AvaloniaEdit.Utils;
using Brilara.Common.Core;
using Brilara.Common.Core.Elementals;
using Brilara.Common.Core.Lists;
using Brilara.DiskProfiler.Classes;
using Brilara.DiskProfiler.Models;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace Brilara.DiskProfiler.ViewModels;

/// <summary>
/// Change notification, OnSignalizeClose and Dispose come from CobViewModel. The Owner declared
/// here hides the base member with a Window-typed property, and every dialog and launcher call in
/// this class reads that property.
/// </summary>
public class MainWindowVM : CobViewModel
{
    private ThemeMode theme;

    /// <summary>
    /// Assigned from settings in ApplySettings and after the settings dialog. The setter raises a
    /// change only when the mode really differs, so reapplying the same theme does nothing.
    /// </summary>
    public ThemeMode Theme
    {
        get => theme;
        set
        {
            if (theme != value)
            {
                theme = value;
                OnPropertyChanged();
            }
        }
    }

    private ThemePalette palette;

    /// <summary>
    /// Follows the same rule as Theme: it is set from settings at start-up and after the settings
    /// dialog, and it notifies only on a real change.
    /// </summary>
    public ThemePalette Palette
    {
        get => palette;
        set
        {
            if (palette != value)
            {
                palette = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Defaults to true. It picks which ranking fills the extensions grid and which list
    /// PopulateExtensionCharts hands back. The setter notifies even for an unchanged value and does
    /// not repopulate any data by itself.
    /// </summary>
    private bool showExtensionsInSize = true;

    /// <summary>True to show extensions in graph by size, false to show extensions in graph by number of files</summary>
    public bool ShowExtensionsInSize
    {
        get => showExtensionsInSize;

        set
        {
            showExtensionsInSize = value;
            OnPropertyChanged();
        }
    }

    private string? currentDirectory;

    /// <summary>
    /// Holds the directory the live model reports as in progress, or a caption naming a loaded
    /// history entry. It is null when neither applies.
    /// </summary>
    public string? CurrentDirectory
    {
        get => currentDirectory;

        set
        {
            if (value == currentDirectory)
            {
                return;
            }

            currentDirectory = value;
            OnPropertyChanged();
            // ShowCurrentDirectoryField has no setter of its own, so its change has to be raised
            // here or the bound field would never show or hide.
            OnPropertyChanged(nameof(ShowCurrentDirectoryField));
        }
    }


    /// <summary>
    /// Turns false when WorkAsync sets CurrentDirectory to null in its finally block, which hides
    /// the field after each run.
    /// </summary>
    public bool ShowCurrentDirectoryField => CurrentDirectory != null;

    /// <summary>
    /// Defaults to true. It works like ShowExtensionsInSize, but for the folder grid and for the
    /// list PopulateFolderCharts returns.
    /// </summary>
    private bool showFoldersInSize = true;

    /// <summary>True to show folders in graph by size, false to show folders in graph by number of files</summary>
    public bool ShowFoldersInSize
    {
        get => showFoldersInSize;

        set
        {
            showFoldersInSize = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Rewritten by SetExtensionAndFolderTitles. The title is a plain caption when idle and a
    /// "biggest so far" caption with the top limit while a run is in progress.
    /// </summary>
    private string extensionsTitle = string.Empty;

    /// <summary>Title of the extensions tab</summary>
    public string ExtensionsTitle
    {
        get => extensionsTitle;

        set
        {
            extensionsTitle = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// WorkAsync sets this to the file-distribution tab when a run completes normally. The guard
    /// skips notification when the index is unchanged.
    /// </summary>
    private int selectedTabIndex;

    /// <summary>Selected tab of the tab control</summary>
    public int SelectedTabIndex
    {
        get => selectedTabIndex;

        set
        {
            if (value == selectedTabIndex)
            {
                return;
            }

            selectedTabIndex = value;
            OnPropertyChanged();
        }
    }

    private string foldersTitle = string.Empty;

    /// <summary>Title of the folders tab</summary>
    public string FoldersTitle
    {
        get => foldersTitle;

        set
        {
            foldersTitle = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts as a single newline, and ClearLog restores exactly that value, so an "empty" log
    /// always holds one line break.
    /// </summary>
    private string logText = Environment.NewLine;

    /// <summary>Text reporting the operations in the log tab</summary>
    public string LogText
    {
        get => logText;

        set
        {
            logText = value;
            OnPropertyChanged();
            // LogArrived is raised after the property change, so listeners already see the new
            // text when the event fires. LogAsync appends in a single assignment, so the event
            // fires once per LogAsync call, not once per line.
            OnLogArrived();
        }
    }

    /// <summary>Is it working or not, and is it paused or not?</summary>
    public string WorkStatus
    {
        // Three outcomes: not working gives "NotWorking" whatever Paused says, working and paused
        // gives "Paused", and working alone gives "Working". The property has no setter, so the
        // Working and Paused setters and the language reload raise its change.
        get
        {
            string res;

            if (Working)
            {
                res = Paused ? this["Paused"] : this["Working"];
            }
            else
            {
                res = this["NotWorking"];
            }

            return res;
        }
    }

    /// <summary>
    /// Backing list of ExtensionsData. It is only cleared and refilled, never replaced, so the grid
    /// source built over it stays valid.
    /// </summary>
    private readonly ObservableCollection<StatItemExtensions> extensionsData = new ();

    /// <summary>List of extensions information</summary>
    public FlatTreeDataGridSource<StatItemExtensions> ExtensionsData {get; private set;}

    /// <summary>List of files/folders information</summary>
    public HierarchicalTreeDataGridSource<StatItemFS> FoldersData {get; private set;}

    /// <summary>Data chart, showing 10 biggest folders by size</summary>
    public ObservableCollection<PieSeries<long>> DataChartFoldersSize { get; private set; } = [];

    /// <summary>Data chart, showing 10 biggest folders by number of files</summary>
    public ObservableCollection<PieSeries<long>> DataChartFoldersNumbers { get; private set; } = [];

    /// <summary>Data chart, showing 10 biggest extensions by size</summary>
    public ObservableCollection<PieSeries<long>> DataChartExtSize { get; private set; } = [];

    /// <summary>Data chart, showing 10 biggest extensions by number of files</summary>
    public ObservableCollection<PieSeries<long>> DataChartExtNumbers { get; private set; } = [];

    /// <summary>
    /// The full tree from the last completed run or loaded history entry; it is empty until one of
    /// those happens. The exports and the details dialog read it. It is reassigned rather than
    /// refilled, because both WorkAsync and ShowHistoryAsync receive a new collection.
    /// </summary>
    private Collection<StatItemFS> fileSystemItems = [];
    /// <summary>
    /// Root rows of the hierarchical folder grid. It is cleared and refilled in place for the same
    /// reason as extensionsData.
    /// </summary>
    private readonly ObservableCollection<StatItemFS> foldersData = [];
    /// <summary>
    /// Translator.Instance is shared, so loading a language here changes every string looked up
    /// through it, including the indexer below.
    /// </summary>
    private readonly Translator polyglot = Translator.Instance;
    /// <summary>
    /// Loaded from disk in the constructor. The settings dialog's OK result is copied into this
    /// same instance before it is saved again.
    /// </summary>
    private readonly Settings settings = new();
    /// <summary>
    /// Compared with the language chosen in the settings dialog; the translation is reloaded and
    /// the UI texts refreshed only when the two differ.
    /// </summary>
    private string currentLanguage = Constants.DefaultLanguage;

    /// <summary>Status line text</summary>
    public string StatusText
    {
        get => statusText;
        private set
        {
            statusText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Application title</summary>
    public string Title { get; } = Constants.AppName;

    private string statusText = string.Empty;
    private string statsTimeStamp = string.Empty;
    /// <summary>
    /// Measures the current run. It is restarted when a run starts, read by SetStatusText on every
    /// tick, and stopped in WorkAsync's finally block before the duration is logged.
    /// </summary>
    private readonly Stopwatch sw = new();
    private string statsFolderName = string.Empty;
    private string statsSize = string.Empty;
    private string statsSubdirectories = string.Empty;
    private string statsFiles = string.Empty;
    private string statsReparsePoints = string.Empty;
    private string statsErrors = string.Empty;
    private string statsCreated = string.Empty;
    private string statsModified = string.Empty;
    private string statsAttributes = string.Empty;
    private string statsAttributesLong = string.Empty;
    /// <summary>
    /// Computed once in the constructor. It guards both the creation and the disposal of the mutex.
    /// </summary>
    private readonly bool isWindows;
    /// <summary>
    /// Created only on Windows, as a named mutex that the constructor does not take ownership of.
    /// The name comes from formatting MutexName with AppName in the invariant culture. It is
    /// disposed in Dispose.
    /// </summary>
    private readonly Mutex? mutex;

    public event EventHandler? LogArrived;
    public event EventHandler? DirectoryDataArrived;

    /// <summary>
    /// Unlike the Stats properties below it, this setter notifies even when the text is unchanged.
    /// </summary>
    public string StatsTimeStamp
    {
        get => statsTimeStamp;

        set
        {
            statsTimeStamp = value;
            OnPropertyChanged();
        }
    }

    public string StatsFolderName
    {
        get => statsFolderName;

        set
        {
            statsFolderName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// From here down, the Stats setters notify only when the text changes. WorkAsync reassigns all
    /// of them on every unpaused tick, so unchanged values cause no binding traffic.
    /// </summary>
    public string StatsSize
    {
        get => statsSize;

        set
        {
            if (value != statsSize)
            {
                statsSize = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsSubdirectories
    {
        get => statsSubdirectories;

        set
        {
            if (value != statsSubdirectories)
            {
                statsSubdirectories = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsFiles
    {
        get => statsFiles;

        set
        {
            if (value != statsFiles)
            {
                statsFiles = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsReparsePoints
    {
        get => statsReparsePoints;

        set
        {
            if (value != statsReparsePoints)
            {
                statsReparsePoints = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsErrors
    {
        get => statsErrors;

        set
        {
            if (value != statsErrors)
            {
                statsErrors = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsCreated
    {
        get => statsCreated;

        set
        {
            if (value != statsCreated)
            {
                statsCreated = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsModified
    {
        get => statsModified;

        set
        {
            if (value != statsModified)
            {
                statsModified = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsAttributes
    {
        get => statsAttributes;

        set
        {
            if (value != statsAttributes)
            {
                statsAttributes = value;
                OnPropertyChanged();
            }
        }
    }

    public string StatsAttributesLong
    {
        get => statsAttributesLong;

        set
        {
            if (value != statsAttributesLong)
            {
                statsAttributesLong = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Read-only lookup of a localized string by key. The private setter ignores the value and only
    /// raises the indexer property name, which refreshes every indexer binding at once.
    /// ApplySettings and the language change in ShowSettingsAsync raise that same name directly.
    /// </summary>
    public string this[string key]
    {
        get => polyglot[key];

        private set => OnPropertyChanged(Constants.MagicIndexerPropertyName);
    }

    private bool working;

    /// <summary>
    /// The setter always notifies, also raises WorkStatus and IsWorkingAndNotPaused, then makes
    /// seven commands re-query CanExecute. The casts require those commands to be built already and
    /// to be of the shown concrete types, so this property must not be assigned before the
    /// constructor has created them.
    /// </summary>
    public bool Working
    {
        get => working;

        set
        {
            working = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(WorkStatus));
            OnPropertyChanged(nameof(IsWorkingAndNotPaused));
            ((CobRelayCommandAsync)CmdWork).OnRaiseCanExecuteChanged();
            ((CobRelayCommand)CmdPauseResume).OnRaiseCanExecuteChanged();
            ((CobRelayCommandAsync)CmdCancel).OnRaiseCanExecuteChanged();
            ((CobRelayCommand)CmdExit).OnRaiseCanExecuteChanged();
            ((CobRelayCommandAsync)CmdHistory).OnRaiseCanExecuteChanged();
            ((CobRelayCommandAsync)CmdSaveText).OnRaiseCanExecuteChanged();
            ((CobRelayCommandAsync)CmdSaveJson).OnRaiseCanExecuteChanged();
        }
    }

    /// <summary>True if we're working and not paused, useful for effects on GUI</summary>
    public bool IsWorkingAndNotPaused => Working && !Paused;

    private bool paused;

    /// <summary>
    /// Flips the pause captions and status, then re-queries only the work, pause and cancel
    /// commands. The exit, history and export commands depend on Working alone.
    /// </summary>
    public bool Paused
    {
        get => paused;

        set
        {
            paused = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(PausedTooltip));
            OnPropertyChanged(nameof(PausedCaption));
            OnPropertyChanged(nameof(WorkStatus));
            OnPropertyChanged(nameof(IsWorkingAndNotPaused));
            ((CobRelayCommandAsync)CmdWork).OnRaiseCanExecuteChanged();
            ((CobRelayCommand)CmdPauseResume).OnRaiseCanExecuteChanged();
            ((CobRelayCommandAsync)CmdCancel).OnRaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Reads the translator directly. It changes only when Paused raises it, so it does not follow
    /// a language switch until the next pause toggle.
    /// </summary>
    public string PausedTooltip => paused ? polyglot["PausedToResume"] : polyglot["ResumeToPause"];

    public string PausedCaption => paused ? polyglot["Resume"] : polyglot["Pause"];

    /// <summary>The main window, owner of the dialogs</summary>
    public new Window? Owner { get; set; }

    /// <summary>
    /// When set, the chart builders turn this brush into the data-label paint of each new pie
    /// slice. When null, the label paint is left null for the chart to decide.
    /// </summary>
    public SolidColorBrush? ForegroundColor { get; set; }

    public SolidColorBrush? BackgroundColor { get; set;}

    public ICommand CmdSettings { get;}
    public ICommand CmdAbout { get; }
    public ICommand CmdReadme { get; }
    public ICommand CmdLicense { get; }
    public ICommand CmdPauseResume { get; }
    public ICommand CmdCancel { get; }
    public ICommand CmdWork { get; }
    public ICommand CmdUpdate { get; }
    public ICommand CmdExit { get; }
    public ICommand CmdUpdateSilently { get; }
    public ICommand CmdHelp { get; }
    public ICommand CmdDonations { get; }
    public ICommand CmdForum { get; }
    public ICommand CmdWebSite { get; }
    public ICommand CmdHistory { get; }
    public ICommand CmdSaveText { get; }
    public ICommand CmdSaveJson { get; }
    public ICommand CmdTranslate { get; }

    /// <summary>
    /// Order matters here. Settings and language are applied before the status text, titles and
    /// column headers read any translated strings, and the commands exist before anything can
    /// assign Working.
    /// </summary>
    public MainWindowVM() : base()
    {
        isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        if (isWindows)
        {
            // String.Format inserts AppName into the MutexName pattern, so the mutex name follows
            // the application name.
            mutex = new Mutex(false, string.Format(CultureInfo.InvariantCulture, Constants.MutexName, Constants.AppName));
        }

        // Load English language initially and settings from previous run
        polyglot.LoadDefaultLanguage();
        // LoadSettings has to run before ApplySettings, which takes the language, theme and
        // palette from the settings it loaded.
        LoadSettings();
        ApplySettings();

        SetStatusText();
        SetExtensionAndFolderTitles();

        // Build commands
        CmdSettings = new CobRelayCommandAsync(ShowSettingsAsync);
        CmdAbout = new CobRelayCommandAsync(ShowAboutAsync);

        // The pause and cancel commands work only while a run is in progress. The work, exit,
        // history and export commands work only while idle; that is what the Working setter
        // re-queries.
        CmdPauseResume = new CobRelayCommand(PauseResume, _ => Working);
        CmdCancel = new CobRelayCommandAsync(CancelOperationAsync, _ => Working);
        CmdWork = new CobRelayCommandAsync(WorkAsync, _ => !Working);

        CmdUpdate = new CobRelayCommandAsync(CheckUpdatesAsync);
        CmdUpdateSilently = new CobRelayCommandAsync(CheckUpdatesSilentlyAsync);

        CmdExit = new CobRelayCommand(ExitNow, _ => !Working);
        CmdHelp = new CobRelayCommandAsync(ShowHelpAsync);
        CmdDonations = new CobRelayCommandAsync(ShowDonationsAsync);
        CmdForum = new CobRelayCommandAsync(ShowForumAsync);
        CmdWebSite = new CobRelayCommandAsync(ShowWebSiteAsync);
        CmdHistory = new CobRelayCommandAsync(ShowHistoryAsync, _ => !Working);
        CmdSaveText = new CobRelayCommandAsync(SaveAsTextAsync, _ => !Working);
        CmdSaveJson = new CobRelayCommandAsync(SaveAsJsonAsync, _ => !Working);
        CmdTranslate = new CobRelayCommandAsync(CheckTranslation);
        // Both the readme and license commands pass a full path under the application folder to
        // ShowTextFileAsync.
        CmdReadme = new CobRelayCommandAsync(_ => ShowTextFileAsync(Path.Combine(ElementalToolsEx.PathApplication, Constants.FnReadme)));
        CmdLicense = new CobRelayCommandAsync(_ => ShowTextFileAsync(Path.Combine(ElementalToolsEx.PathApplication, Constants.FnLicense)));

        // Built after ApplySettings, so the column headers come out in the saved language.
        CreateTreeColumnsFolders();
        CreateTreeColumnsExtensions();

        if (settings.AutoCheckUpdates)
        {
            // Runs once, AutoCheckUpdatesDelaySec seconds after start-up. The period given does
            // not schedule any repeats, and the callback disposes the timer itself. No timer is
            // created when automatic checks are off at start-up.
            autoCheckTimer = new(TimerCallbackAsync, null, new TimeSpan(0, 0, Constants.AutoCheckUpdatesDelaySec), new TimeSpan(-1));
        }
    }

    /// <summary>
    /// Returns quietly for a null, non-string or blank argument. Otherwise it opens the text reader
    /// dialog on that file name and waits for it to close.
    /// </summary>
    private async Task ShowTextFileAsync(object? arg)
    {
        if (arg == null)
        {
            return;
        }

        string fileName = arg as string ?? string.Empty;
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return;
        }

        await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgTextReader, Owner, fileName).ConfigureAwait(true);
    }

    #region Initialization of the data table

    /// <summary>
    /// The column objects are kept in fields so that RefreshTreeColumnHeaders can rename their
    /// headers after a language change without rebuilding the grids.
    /// </summary>
    private TemplateColumn<StatItemFS> _nameTemplateCol;
    private TextColumn<StatItemFS, long> _colSize;
    private TextColumn<StatItemFS, string> _colHumanSize;
    private TextColumn<StatItemFS, long> _colDirectories;
    private TextColumn<StatItemFS, long> _colFiles;
    private TextColumn<StatItemFS, long> _colLinks;
    private TextColumn<StatItemFS, long> _colErrors;
    private TextColumn<StatItemFS, DateTime?> _colCreationDate;
    private TextColumn<StatItemFS, DateTime?> _colLastModified;
    private TextColumn<StatItemFS, string> _colAttributes;
    private TextColumn<StatItemFS, string> _colDiskPercent;

    private TemplateColumn<StatItemExtensions> _nameTemplateColExt;
    private TextColumn<StatItemExtensions, long> _colSizeExt;
    private TextColumn<StatItemExtensions, string> _colHumanSizeExt;
    private TextColumn<StatItemExtensions, long> _colCountExt;
    private TextColumn<StatItemExtensions, string> _colDiskPercentExt;

    /// <summary>Create the columns of the file tree</summary>
    private void CreateTreeColumnsExtensions()
    {
        // Sorts by extension name, ignoring case, with the current culture's rules, so "txt" comes
        // before "ZIP". A row with a null name goes after named rows when ascending (returns 1)
        // and before them when descending (returns -1). Two null names compare as equal.
        _nameTemplateColExt = new TemplateColumn<StatItemExtensions>(polyglot["NameOfTheExtension"], Constants.TreeTemplateNameExt, width: new GridLength(200),
            options: new TemplateColumnOptions<StatItemExtensions>()
            {
                CanUserSortColumn = true,
                CompareAscending = (a, b) =>
                {
                    var x = a?.Name;
                    var y = b?.Name;
                    if (x == y)
                    {
                        return 0;
                    }

                    if (x == null)
                    {
                        return 1;
                    }

                    if (y == null)
                    {
                        return -1;
                    }

                    return StringComparer.CurrentCultureIgnoreCase.Compare(x, y);
                },
                CompareDescending = (a, b) =>
                {
                    var x = a?.Name;
                    var y = b?.Name;
                    if (x == y)
                    {
                        return 0;
                    }

                    if (x == null)
                    {
                        return -1;
                    }

                    if (y == null)
                    {
                        return 1;
                    }

                    return -StringComparer.CurrentCultureIgnoreCase.Compare(x, y);
                }
            });

        _colSizeExt = new TextColumn<StatItemExtensions, long>(polyglot["Size"], x => x.Size);
        // The text shown is a human-readable size, but both comparers use the numeric Size.
        // Without them, 2048 bytes shown as "2 KB" could sort after "1 MB" as text. Null rows go
        // last in both directions.
        _colHumanSizeExt = new TextColumn<StatItemExtensions, string>(polyglot["UnderstandableSizeColumn"], x => CobTools.SizeToHuman(x.Size, CultureInfo.CurrentCulture),
            options: new TextColumnOptions<StatItemExtensions>()
            {
                CompareAscending = (a, b) =>
                {
                    if (a == b)
                    {
                        return 0;
                    }

                    if (a == null)
                    {
                        return 1;
                    }

                    if (b == null)
                    {
                        return -1;
                    }

                    return a.Size.CompareTo(b.Size);
                },
                CompareDescending = (a, b) =>
                {
                    if (a == b)
                    {
                        return 0;
                    }

                    if (a == null)
                    {
                        return 1;
                    }

                    if (b == null)
                    {
                        return -1;
                    }

                    return b.Size.CompareTo(a.Size);
                }
            });
        _colCountExt = new TextColumn<StatItemExtensions, long>(polyglot["NumberOfFiles"], x => x.Count);
        // The column shows TotalDiskPercent as text formatted by UICommon.FormatDouble. It has no
        // comparer of its own, so sorting follows the formatted string.
        _colDiskPercentExt = new TextColumn<StatItemExtensions, string>(polyglot["PercentOfSpaceUsed"], x => UICommon.FormatDouble(x.TotalDiskPercent));

        // The source wraps extensionsData by reference. The property is assigned after the
        // constructor's earlier notifications, so it raises its own change for the view to pick up
        // the new source.
        ExtensionsData = new FlatTreeDataGridSource<StatItemExtensions>(extensionsData)
        {
            Columns =
            {
                _nameTemplateColExt,
                _colSizeExt,
                _colHumanSizeExt,
                _colCountExt,
                _colDiskPercentExt
            }
        };

        OnPropertyChanged(nameof(ExtensionsData));
    }

    /// <summary>Create the columns of the folder tree</summary>
    private void CreateTreeColumnsFolders()
    {
        // The name cell comes from the TreeTemplateName template; the expander column below wraps
        // it.
        _nameTemplateCol = new TemplateColumn<StatItemFS>(polyglot["NameOfTheFolderOrFile"], Constants.TreeTemplateName, width: new GridLength(400));
        // Child rows come from Children. The expander appears only when Children has at least one
        // item, so files and empty folders show no toggle.
        var expanderCol = new HierarchicalExpanderColumn<StatItemFS>(_nameTemplateCol,
            x => x.Children, x => x.Children.Count > 0);

        _colSize = new TextColumn<StatItemFS, long>(polyglot["Size"], x => x.Size);
        // Same numeric, nulls-last ordering as the human-size column of the extensions grid.
        _colHumanSize = new TextColumn<StatItemFS, string>(polyglot["UnderstandableSizeColumn"], x => CobTools.SizeToHuman(x.Size, CultureInfo.CurrentCulture),
            options: new TextColumnOptions<StatItemFS>
            {
                CompareAscending = (a, b) =>
                {
                    if (a == b)
                    {
                        return 0;
                    }

                    if (a == null)
                    {
                        return 1;
                    }

                    if (b == null)
                    {
                        return -1;
                    }

                    return a.Size.CompareTo(b.Size);
                },
                CompareDescending = (a, b) =>
                {
                    if (a == b)
                    {
                        return 0;
                    }

                    if (a == null)
                    {
                        return 1;
                    }

                    if (b == null)
                    {
                        return -1;
                    }

                    return b.Size.CompareTo(a.Size);
                }
            });
        _colDirectories = new TextColumn<StatItemFS, long>(polyglot["DirectoryCount"], x => x.Directories);
        _colFiles = new TextColumn<StatItemFS, long>(polyglot["FileCount"], x => x.Files);
        _colLinks = new TextColumn<StatItemFS, long>(polyglot["ReparsePointCount"], x => x.Links);
        _colErrors = new TextColumn<StatItemFS, long>(polyglot["AccessErrorCount"], x => x.Errors);
        _colCreationDate = new TextColumn<StatItemFS, DateTime?>(polyglot["CreationDate"], x => x.CreationDate);
        _colLastModified = new TextColumn<StatItemFS, DateTime?>(polyglot["LastModifiedDate"], x => x.LastModified);
        // Shows the short text form of the attributes. The stats header also uses the long form,
        // which needs the translator.
        _colAttributes = new TextColumn<StatItemFS, string>(polyglot["Attributes"], x => UICommon.AttributeToTextShort(x.Attributes));
        _colDiskPercent = new TextColumn<StatItemFS, string>(polyglot["PercentOfSpaceUsed"], x => UICommon.FormatDouble(x.TotalDiskPercent));

        // Wraps foldersData, whose items bring their own Children collections. The columns list
        // starts with the expander column, so the tree toggle appears in the first column.
        FoldersData = new HierarchicalTreeDataGridSource<StatItemFS>(foldersData)
        {
            Columns =
            {
                expanderCol,
                _colSize,
                _colHumanSize,
                _colDirectories,
                _colFiles,
                _colLinks,
                _colErrors,
                _colCreationDate,
                _colLastModified,
                _colAttributes,
                _colDiskPercent
            }
        };

        OnPropertyChanged(nameof(FoldersData));
    }

    /// <summary>Refresh the header names, they're language-dependant</summary>
    private void RefreshTreeColumnHeaders()
    {
        // Needed because the headers were fixed strings when the columns were built and are not
        // bound to the indexer. Both Create methods must have run first, or these fields are null.
        _nameTemplateCol.Header = polyglot["NameOfTheFolderOrFile"];
        _colSize.Header = polyglot["Size"];
        _colHumanSize.Header = polyglot["UnderstandableSizeColumn"];
        _colDirectories.Header = polyglot["DirectoryCount"];
        _colFiles.Header = polyglot["FileCount"];
        _colLinks.Header = polyglot["ReparsePointCount"];
        _colErrors.Header = polyglot["AccessErrorCount"];
        _colCreationDate.Header = polyglot["CreationDate"];
        _colLastModified.Header = polyglot["LastModifiedDate"];
        _colAttributes.Header = polyglot["Attributes"];
        _colDiskPercent.Header = polyglot["PercentOfSpaceUsed"];

        _nameTemplateColExt.Header = polyglot["NameOfTheExtension"];
        _colSizeExt.Header = polyglot["Size"];
        _colHumanSizeExt.Header = polyglot["UnderstandableSizeColumn"];
        _colCountExt.Header = polyglot["NumberOfFiles"];
        _colDiskPercentExt.Header = polyglot["PercentOfSpaceUsed"];
    }

    #endregion

    #region Status line

    /// <summary>Updates status line text</summary>
    private void SetStatusText()
    {
        // While a run is in progress, the message shows hours, minutes and seconds once at least
        // an hour has passed, and minutes and seconds before that. For example, 1:05:03 elapsed
        // gives the arguments 1, 5 and 3, while 0:59:10 gives 59 and 10. When idle the status text
        // is empty.
        if (Working)
        {
            StatusText = sw.Elapsed.Hours > 0
                ? polyglot.FormatString("TheCurrentRunHasBeenRunningHMS", [sw.Elapsed.Hours.ToString(CultureInfo.CurrentCulture), sw.Elapsed.Minutes.ToString(CultureInfo.CurrentCulture), sw.Elapsed.Seconds.ToString(CultureInfo.CurrentCulture)])
                : polyglot.FormatString("TheCurrentRunHasBeenRunningMS", [sw.Elapsed.Minutes.ToString(CultureInfo.CurrentCulture), sw.Elapsed.Seconds.ToString(CultureInfo.CurrentCulture)]);
        }
        else
        {
            StatusText = string.Empty;
        }
    }
    #endregion

    #region Extensions and folders charts

    /// <summary>Update the charts titles based on whether it's still working or not. While working it shows the top ten extensions and folders by size, once finished, it shows the top 100 too</summary>
    private void SetExtensionAndFolderTitles()
    {
        // When idle, the titles are set at once. When working, they are posted to the UI thread
        // and applied after the current call returns, so code that runs right after this call
        // still sees the old titles.
        if (!Working)
        {
            ExtensionsTitle = polyglot["Extensions"];
            FoldersTitle = polyglot["FoldersAndFiles"];
        }
        else
        {
            Dispatcher.UIThread.Post(() => ExtensionsTitle = polyglot.FormatString("TheBiggest10ExtensionsSoFar", [Constants.TopLimitWorkingStats.ToString(CultureInfo.CurrentCulture)]));
            Dispatcher.UIThread.Post(() => FoldersTitle = polyglot.FormatString("TheBiggest10FoldersSoFar", [Constants.TopLimitWorkingStats.ToString(CultureInfo.CurrentCulture)]));
        }
    }

    #endregion

    #region Menu entries

    /// <summary>Shows the translation box</summary>
    private async Task CheckTranslation(object? args)
    {
        await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgTranslation, Owner).ConfigureAwait(true);
    }

    /// <summary>Export to text file</summary>
    private async Task SaveAsTextAsync(object? args)
    {
        // The extension is passed without its dot. A null file name means the dialog was cancelled
        // and nothing happens. The export writes fileSystemItems, which is empty until a run
        // completes or a history entry is loaded.
        string? res = await BrilaraDialogManager.FileSaveDialogAsync(Owner, polyglot["ExportTextFileDialog"], null, Constants.ExtText.Replace(".", null, StringComparison.OrdinalIgnoreCase), true).ConfigureAwait(true);
        if (res != null)
        {
            // The log is cleared so that it shows only this export's messages.
            ClearLog();
            await LogAsync(new LogItem(polyglot.FormatString("ExportingToFile", [res]))).ConfigureAwait(true);
            string error = await ExportModel.ExportToTextAsync(res, fileSystemItems).ConfigureAwait(true);
            // A non-null error string reports failure. The success message is logged only when the
            // export returns null.
            if (error != null)
            {
                await LogAsync(new LogItem(polyglot.FormatString("TheExportOperationWasNotSuccessfulS", [error]), LogType.Error)).ConfigureAwait(true);
            }
            else
            {
                await LogAsync(new LogItem(polyglot["TheExportOperationWasSuccesful"])).ConfigureAwait(true);
            }
        }
    }

    /// <summary>Export to JSON file</summary>
    private async Task SaveAsJsonAsync(object? args)
    {
        // Mirrors SaveAsTextAsync, using the JSON extension and exporter.
        string? res = await BrilaraDialogManager.FileSaveDialogAsync(Owner, polyglot["ExportJsonFileDialog"], null, Constants.ExtJson.Replace(".", null, StringComparison.OrdinalIgnoreCase), true).ConfigureAwait(true);
        if (res != null)
        {
            ClearLog();
            await LogAsync(new LogItem(polyglot.FormatString("ExportingToFile", [res]))).ConfigureAwait(true);
            string error = await ExportModel.ExportToJsonAsync(res, fileSystemItems).ConfigureAwait(true);
            if (error != null)
            {
                await LogAsync(new LogItem(polyglot.FormatString("TheExportOperationWasNotSuccessfulS", [error]), LogType.Error)).ConfigureAwait(true);
            }
            else
            {
                await LogAsync(new LogItem(polyglot["TheExportOperationWasSuccesful"])).ConfigureAwait(true);
            }
        }
    }


    /// <summary>Shows the content of a previous entry in the history</summary>
    private async Task ShowHistoryAsync(object? args)
    {
        // On OK, the history dialog returns the chosen HistoryItem as its first output item.
        CobOutputResult? res = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgHistory, Owner).ConfigureAwait(true);
        // Only an OK result carries a selected entry. Cancelling leaves the current data on
        // screen.
        if (res?.Result == CobDialogResult.OK)
        {
            HistoryItem item = (HistoryItem)res.Output[0]!;
            ClearLog();
            // Tables and charts are emptied before the entry's data loads, so a failed load shows
            // nothing rather than the old run.
            ClearData();
            await LogAsync(new LogItem(polyglot.FormatString("ShowingLogForS", [item.Name ?? string.Empty, item.HistoryTimeStamp.ToString(CultureInfo.CurrentCulture)]))).ConfigureAwait(true);

            // History stats are formatted in the invariant culture, while a live run uses the
            // current culture.
            StatsTimeStamp = item.HistoryTimeStamp.ToString(CultureInfo.InvariantCulture);
            StatsFolderName = item.Name ?? string.Empty;
            StatsSize = item.SizeStr;
            StatsSubdirectories = item.Directories.ToString(CultureInfo.InvariantCulture);
            StatsFiles = item.Files.ToString(CultureInfo.InvariantCulture);
            StatsReparsePoints = item.Links.ToString(CultureInfo.InvariantCulture);
            StatsErrors = item.Errors.ToString(CultureInfo.InvariantCulture);
            StatsCreated = item.CreationDate==null? string.Empty : item.CreationDate.Value.ToString(CultureInfo.InvariantCulture);
            StatsModified = item.LastModified == null ? string.Empty : item.LastModified.Value.ToString(CultureInfo.InvariantCulture);
            StatsAttributes = UICommon.AttributeToTextShort(item.Attributes);

            // The case-sensitivity flag and the drive total and free sizes stored with the entry
            // are passed along to the query.
            var extensions = await HistoryModel.GetExtensionsAsync(item.HistoryId, item.CaseSensitive, item.DriveSize, item.DriveFreeSize).ConfigureAwait(true);
            // Cleared even when the query returns null, so missing extension data leaves an empty
            // grid.
            extensionsData.Clear();
            if (extensions != null)
            {
                extensionsData.AddRange(extensions);
            }

            var directories = await HistoryModel.GetDirectoriesAsync(item.HistoryId, item.DriveSize, item.DriveFreeSize).ConfigureAwait(true);
            foldersData.Clear();
            if (directories != null)
            {
                foldersData.AddRange(directories);
            }

            // Replacing the tree makes the exports and the details dialog work on the loaded
            // entry, not on the last live run.
            fileSystemItems = await HistoryModel.GetFSItemsAsync(item.HistoryId, item.DriveSize, item.DriveFreeSize).ConfigureAwait(true);

            // Populate charts with information
            var extChartSize = await HistoryModel.GetExtChartAsync(item.HistoryId, item.CaseSensitive, true).ConfigureAwait(true);
            // The true/false argument picks the size ranking or the file-count ranking; each of
            // the four charts gets its own query.
            var extChartFiles = await HistoryModel.GetExtChartAsync(item.HistoryId, item.CaseSensitive, false).ConfigureAwait(true);
            var foldersChartSize = await HistoryModel.GetFSChartItemsAsync(item.HistoryId, true).ConfigureAwait(true);
            var foldersChartFiles = await HistoryModel.GetFSChartItemsAsync(item.HistoryId, false).ConfigureAwait(true);

            // The WithData variants are called directly because no model exists outside a run.
            PopulateExtensionChartsWithData(extChartSize, extChartFiles);
            PopulateFolderChartsWithData(foldersChartSize, foldersChartFiles);

            // Working is false here, so this sets the plain titles and clears the status text.
            SetExtensionAndFolderTitles();
            SetStatusText();                  // Set the status text to the starting point

            CurrentDirectory = polyglot.FormatString("CurrentHistoryS", [item.HistoryTimeStamp.ToString(CultureInfo.CurrentCulture), item.Name ?? string.Empty]);
            await LogAsync(new LogItem(polyglot["LoadingOfTheHistoryCompleted"])).ConfigureAwait(true);
            // Raised only after all grids, charts and the tree are in place.
            DirectoryDataArrived?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Navigates to the Brilara Software web site</summary>
    private async Task ShowWebSiteAsync(object? args)
    {
        // Needs a top level for Owner. With no owner or no launcher, the command does nothing.
        var launcher = TopLevel.GetTopLevel(Owner)?.Launcher;
        if (launcher != null)
        {
            await launcher.LaunchUriAsync(new Uri("https://www.diskprofiler-vendor.example/diskprofiler.html")).ConfigureAwait(true);
        }
    }

    /// <summary>Navigates to the Brilara Software forum</summary>
    private async Task ShowForumAsync(object? args)
    {
        var launcher = TopLevel.GetTopLevel(Owner)?.Launcher;
        if (launcher != null)
        {
            await launcher.LaunchUriAsync(new Uri("https://forum.diskprofiler-vendor.example")).ConfigureAwait(true);
        }
    }

    /// <summary>Navigates to the Brilara Software donations page</summary>
    private async Task ShowDonationsAsync(object? args)
    {
        var launcher = TopLevel.GetTopLevel(Owner)?.Launcher;
        if (launcher != null)
        {
            await launcher.LaunchUriAsync(new Uri("https://www.diskprofiler-vendor.example/donations.html")).ConfigureAwait(true);
        }
    }

    /// <summary>Opens the user manual in the web browser</summary>
    private async Task ShowHelpAsync(object? args)
    {
        var launcher = TopLevel.GetTopLevel(Owner)?.Launcher;
        if (launcher != null)
        {
            await launcher.LaunchUriAsync(new Uri(@"https://www.diskprofiler-vendor.example/cdp/Help/index.html")).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Created in the constructor only when automatic checks are enabled. The callback clears it
    /// and Dispose releases it.
    /// </summary>
    private Timer? autoCheckTimer;

    /// <summary>Triggers auto-checking at a timer event</summary>
    private async void TimerCallbackAsync(object? arg)
    {
        // The timer is released first, so the one-shot timer is gone before the check runs. This
        // callback runs on a timer thread, not the UI thread.
        autoCheckTimer?.Dispose();
        autoCheckTimer = null;

        // Settings are read again here, so turning automatic checks off before the delay ends
        // skips the check.
        if (settings.AutoCheckUpdates)
        {
            var last = UpdateChecker.CheckLastAutoCheck();

            // Checks when no automatic check was ever recorded, or when the last one is at least
            // AutoCheckDaysSpan days old. For example, with a span of 7 and a last check 3 days
            // ago, nothing happens.
            if (last == null || (DateTime.Now - last.Value).TotalDays >= Constants.AutoCheckDaysSpan)
            {
                // The silent check writes bound log text and can open a dialog, so it is started
                // through the UI dispatcher.
                await Dispatcher.UIThread.InvokeAsync(() => CheckUpdatesSilentlyAsync(null).ConfigureAwait(true));
            }
        }
    }

    /// <summary>Checks for new versions</summary>
    private async Task CheckUpdatesAsync(object? args)
    {
        // The update dialog receives a single null argument here, while the silent path passes the
        // update result it found.
        await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgUpdateWindow, Owner, new object?[] { null }).ConfigureAwait(true);
    }

    /// <summary>Called in intervals, checks for updates without shoving a window</summary>
    private async Task CheckUpdatesSilentlyAsync(object? args)
    {
        // Four outcomes. A null result is logged as a failure. A null Result field logs the error
        // text. False logs that no update exists. True logs a warning and a pointer to the product
        // page, then opens the update dialog.
        await LogAsync(new LogItem(polyglot["CheckingForUpdates"], LogType.Info)).ConfigureAwait(true);
        UpdateResult? update = await UpdateChecker.CheckForUpdatesAsync().ConfigureAwait(true);
        if (update == null)
        {
            await LogAsync(new LogItem(polyglot["CheckForUpdatesFailed"], LogType.Error)).ConfigureAwait(true);
        }
        else
        {
            if (update.Result == null)
            {
                await LogAsync(new LogItem(polyglot.FormatString("CheckForUpdatesException", [update.Error ?? string.Empty]), LogType.Error)).ConfigureAwait(true);
            }
            else
            {
                // The check time is saved only when the check produced an answer, so failed checks
                // do not move the date that the timer callback compares against.
                UpdateChecker.SaveLastAutoCheck();
                if (update.Result == false)
                {
                    await LogAsync(new LogItem(polyglot["NoNewUpdatesAreAvailable"], LogType.Info)).ConfigureAwait(true);
                }
                else
                {
                    // When the result carries no timestamp, today's date is shown instead.
                    await LogAsync(new LogItem(polyglot.FormatString("NewUpdateAvailable", [update.CurrentVersion ?? string.Empty, (update.TimeStamp ?? DateTime.Now).Date.ToString(CultureInfo.CurrentCulture)]), LogType.Warning)).ConfigureAwait(true);
                    await LogAsync(new LogItem(polyglot.FormatString("VisitURLForMoreInformation", [@"https://www.diskprofiler-vendor.example/diskprofiler.html"]), LogType.Info)).ConfigureAwait(true);
                    await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgUpdateWindow, Owner, update).ConfigureAwait(true);
                }
            }
        }
    }
    #endregion

    #region Log management
    /// <summary>Clear the log</summary>
    private void ClearLog()
    {
        LogText = Environment.NewLine;
    }

    /// <summary>Clear data tables and charts</summary>
    private void ClearData()
    {
        // Stats strings and fileSystemItems are left untouched. A new run overwrites the stats on
        // its first unpaused tick, and the tree is replaced only when a run completes or a history
        // entry loads.
        DataChartFoldersNumbers.Clear();
        DataChartFoldersSize.Clear();
        DataChartExtNumbers.Clear();
        DataChartExtSize.Clear();

        foldersData.Clear();
        extensionsData.Clear();
    }

    private void OnLogArrived()
    {
        LogArrived?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Log new entries to the log window</summary>
    /// <param name="logItems">Items to add</param>
    private async Task LogAsync(params LogItem[] logItems)
    {
        // An empty call appends nothing and skips the delay.
        if (logItems.Length == 0)
        {
            return;
        }

        // The builder holds only this call's lines, which are appended to LogText after the
        // delay, so the lines of another call that finishes during that delay are kept.
        StringBuilder sb = new StringBuilder();
        foreach (LogItem li in logItems)
        {
            string header;
            // Warnings and errors get translated markers looked up under the keys "(i)" and "(!)".
            // Any other kind uses the untranslated LSInfo constant.
            switch (li.LogKind)
            {
                case LogType.Warning:
                    header = polyglot["(i)"];
                    break;

                case LogType.Error:
                    header = polyglot["(!)"];
                    break;

                default:
                    header = Constants.LSInfo;
                    break;
            }

            // Each item becomes one line built from FormattedLog with its marker and message, in
            // the current culture.
            sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Constants.FormattedLog, header, li.Message));
        }

        // 50 ms of cool down time to allow the dispatcher to put some other stuff in the UI
        // thread and attend it
        await Task.Delay(Constants.DelayLog).ConfigureAwait(true);

        // A single assignment, so LogArrived fires once for the whole batch.
        LogText += sb.ToString();
    }
    #endregion

    #region Work!
    /// <summary>
    /// Non-null only during WorkAsync. It is created before the try block and disposed and nulled
    /// in finally, and the Populate methods return early when it is null.
    /// </summary>
    private WorkingModel? model;
    /// <summary>
    /// Created per run. CancelOperationAsync cancels it, and WorkAsync checks it at the top of each
    /// loop tick.
    /// </summary>
    private CancellationTokenSource? _cancelSource;

    /// <summary>Starts or restarts operations</summary>
    private async Task WorkAsync(object? arg)
    {
        // A non-OK result from the job dialog returns before any state changes. On OK, its first
        // output item is the JobSettings for the run.
        var result = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgWorkWindow, Owner, null).ConfigureAwait(true);
        if (result.Result != CobDialogResult.OK)
        {
            return;
        }

        // The stopwatch is restarted before the first log line, so the logged duration includes
        // setup and the final data loading.
        sw.Restart();
        ClearLog();
        ClearData();

        await LogAsync(new LogItem(polyglot["WorkingStarting"],  LogType.Info)).ConfigureAwait(true);

        // Setting Working disables the work, exit, history and export commands and enables pause
        // and cancel.
        Working = true;   // Disable the settings menu
        Paused = false;   // Start in non-paused state

        _cancelSource = new CancellationTokenSource();
        // Counts loop ticks modulo UpdateUIFrequency; grids and charts refresh only when it is
        // zero. With a frequency of 5, they refresh on ticks 0, 5, 10 and so on, while the stats
        // refresh every tick. Paused ticks still advance the count.
        int seconds = 0;

        // Work!
        LogItem[]? log;
        // Working is already true, so this posts the "biggest so far" titles.
        SetExtensionAndFolderTitles();
        foldersData.Clear();
        extensionsData.Clear();

        JobSettings js = (JobSettings)result.Output[0]!;
        StatsTimeStamp = DateTime.Now.ToString(CultureInfo.CurrentCulture);
        StatsFolderName = js.Folder ?? string.Empty;

        // The model receives the token, so the cancel command can reach it too.
        model = new WorkingModel(js, _cancelSource.Token);
        try
        {
            model.Work();

            // Cancellation is checked before gathering, so a cancelled run leaves the loop without
            // waiting for IsComplete. The final stats, charts and log code after the loop still
            // runs.
            do
            {
                if (_cancelSource.Token.IsCancellationRequested)
                {
                    break;
                }

                // Data is gathered even while paused. Only the copy into the displayed stats is
                // skipped.
                model.GatherData();

                // Update stats every second
                if (!Paused)
                {
                    StatsSize = CobTools.SizeToHuman(model.TotalStats.Size, CultureInfo.CurrentCulture);
                    StatsSubdirectories = model.TotalStats.Directories.ToString(CultureInfo.CurrentCulture);
                    StatsFiles = model.TotalStats.Files.ToString(CultureInfo.CurrentCulture);
                    StatsReparsePoints = model.TotalStats.Links.ToString(CultureInfo.CurrentCulture);
                    StatsErrors = model.TotalStats.Errors.ToString(CultureInfo.CurrentCulture);
                    StatsCreated = model.TotalStats.CreationDate?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
                    StatsModified = model.TotalStats.LastModified?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
                    StatsAttributes = UICommon.AttributeToTextShort(model.TotalStats.Attributes);
                    StatsAttributesLong = UICommon.AttributeToTextLong(model.TotalStats.Attributes, polyglot);
                    CurrentDirectory = model.CurrentDirectory;

                    // PopulateExtensionCharts and PopulateFolderCharts return the top list for the
                    // current size/count mode. Passing those lists on keeps the grids and charts
                    // showing the same top entries while working.
                    if (seconds == 0)
                    {
                        // Update ten biggest extensions
                        var ext = PopulateExtensionCharts();

                        // Update ten biggest folders
                        var folders = PopulateFolderCharts();

                        // Populate extensions
                        PopulateExtensions(ext);

                        // Populate folders
                        PopulateFolders(folders);
                    }
                }

                // Show log
                var logItems = model.GetLog();
                // Pending model log lines are written every tick, whether or not the run is
                // paused.
                if (logItems != null)
                {
                    await LogAsync(logItems).ConfigureAwait(true);
                }

                // Work every 1 second
                await Task.Delay(Constants.DelayUI).ConfigureAwait(true);

                SetStatusText();
                // A frequency of 1 or less resets the counter on every tick, so the grids refresh
                // every time.
                if (++seconds >= settings.UpdateUIFrequency)
                {
                    seconds = 0;
                }
            } while (!model.IsComplete);

            // Get stats of the top folder
            if (model.FinalResult != null)
            {
                StatsSize = CobTools.SizeToHuman(model.FinalResult.Size, CultureInfo.CurrentCulture);
                StatsSubdirectories = model.FinalResult.Directories.ToString(CultureInfo.CurrentCulture);
                StatsFiles = model.FinalResult.Files.ToString(CultureInfo.CurrentCulture);
                StatsReparsePoints = model.FinalResult.Links.ToString(CultureInfo.CurrentCulture);
                StatsErrors = model.FinalResult.Errors.ToString(CultureInfo.CurrentCulture);
                StatsCreated = model.FinalResult.CreationDate?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
                StatsModified = model.FinalResult.LastModified?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
                StatsAttributes = UICommon.AttributeToTextShort(model.FinalResult.Attributes);
                StatsAttributesLong = UICommon.AttributeToTextLong(model.FinalResult.Attributes, polyglot);
            }

            log = model.GetLog();
            if (log != null)
            {
                await LogAsync(log).ConfigureAwait(true);
            }

            // Update ten biggest extensions and folders
            _ = PopulateExtensionCharts();
            _ = PopulateFolderCharts();

            // Populate extensions
            PopulateExtensions(null);

            // Populate folders
            PopulateFolders(null);

            // Get the tree section from the dataset retrieved
            fileSystemItems = model.GetFSItems();
            SelectedTabIndex = Constants.MainTabFileDistribution;

            await LogAsync(new LogItem(polyglot["WorkingCompleted"],  LogType.Info)).ConfigureAwait(true);
            DirectoryDataArrived?.Invoke(this, EventArgs.Empty);

        }
        finally
        {
            // The finally block runs on completion, cancellation or an exception, and logs the
            // duration with the same hour rule as the status line.
            sw.Stop();
            await LogAsync(new LogItem(sw.Elapsed.Hours > 0
                ? polyglot.FormatString("TheOperationTookHMS", [sw.Elapsed.Hours.ToString(CultureInfo.CurrentCulture), sw.Elapsed.Minutes.ToString(CultureInfo.CurrentCulture), sw.Elapsed.Seconds.ToString(CultureInfo.CurrentCulture)])
                : polyglot.FormatString("TheOperationTookMS", [sw.Elapsed.Minutes.ToString(CultureInfo.CurrentCulture), sw.Elapsed.Seconds.ToString(CultureInfo.CurrentCulture)]), LogType.Info)).ConfigureAwait(true);

            // Disposed and then nulled, so CancelOperationAsync's null-conditional call finds
            // nothing to cancel.
            _cancelSource.Dispose();
            // Nulled so that a cancel confirmed after the run has nothing left to cancel.
            _cancelSource = null;
            model.Dispose();
            model = null;

            // Working is cleared before the titles and status are recomputed, so they take their
            // idle forms; this also re-enables the idle commands.
            Working = false;
            Paused = false;
            SetExtensionAndFolderTitles();
            CurrentDirectory = null;
            SetStatusText();
        }
    }

    /// <summary>List of biggest extensions</summary>
    private void PopulateExtensions(IEnumerable<StatItemExtensions>? ext)
    {
        // The grid is emptied first. When the model returns null the grid stays empty instead of
        // showing stale rows.
        extensionsData.Clear();
        if (ext == null && model != null)
        {
            // The size/count flag follows ShowExtensionsInSize, and 0 is passed as the limit,
            // unlike the TopLimitWorkingStats used for the charts.
            var items = model.GetTopExtensions(ShowExtensionsInSize, 0);
            if (items == null)
            {
                return;
            }

            extensionsData.AddRange(items);
        }
        else
        {
            extensionsData.AddRange(ext);
        }
    }

    /// <summary>List of biggest folders</summary>
    private IEnumerable<StatItemFS>? PopulateFolderCharts()
    {
        // Both charts are emptied before the model check, so with no model the folder charts end
        // up blank.
        DataChartFoldersNumbers.Clear();
        DataChartFoldersSize.Clear();

        if (model == null)
        {
            return null;
        }

        // Both rankings are fetched on every call, whatever the mode, because both pie charts are
        // shown.
        var bySize = model.GetTopFolders(true, Constants.TopLimitWorkingStats);
        var byFiles = model.GetTopFolders(false, Constants.TopLimitWorkingStats);

        // The early null only applies to the list for the current mode. The size chart loop below
        // reads bySize directly.
        if (ShowFoldersInSize && bySize == null)
        {
            return null;
        }

        return PopulateFolderChartsWithData(bySize, byFiles);
    }

    /// <summary>List of biggest folders, with no job - for the reader</summary>
    private IEnumerable<StatItemFS>? PopulateFolderChartsWithData(IEnumerable<StatItemFS>? bySize, IEnumerable<StatItemFS>? byFiles)
    {
        // The counter is each slice's rank and chooses its colour through GetColor, restarting at
        // zero for the second chart.
        int i = 0;

        foreach (var folder in bySize)
        {
            // Normalize the name
            string shortName = Path.GetFileName(folder.Name ?? string.Empty);
            if (string.IsNullOrWhiteSpace(shortName))
            {
                shortName = Path.DirectorySeparatorChar.ToString();
            }

            // Populate charts
            DataChartFoldersSize.Add(new PieSeries<long>() {
                Values = new long[] {folder.Size},
                IsHoverable = true,
                Name = folder.Name,
                Fill = GetColor(i),
                DataLabelsPosition = PolarLabelsPosition.Outer,
                DataLabelsFormatter = _ => settings.ShowLabelsFolders ? shortName : string.Empty,
                DataLabelsPaint = ForegroundColor is null? null : new SolidColorPaint(new SKColor(ForegroundColor.Color.R, ForegroundColor.Color.G, ForegroundColor.Color.B, ForegroundColor.Color.A)),
                ToolTipLabelFormatter = _ => folder.SizeStr,
            });
            i++;
        }

        // In count mode, a null file-count list returns null with the size chart already filled.
        if (!ShowFoldersInSize && byFiles == null)
        {
            return null;
        }

        i = 0;
        foreach (var folder in byFiles)
        {
            // Normalize the name
            string shortName = Path.GetFileName(folder.Name ?? string.Empty);
            if (string.IsNullOrWhiteSpace(shortName))
            {
                shortName = Path.DirectorySeparatorChar.ToString();
            }

            // Populate chart
            DataChartFoldersNumbers.Add(new PieSeries<long>() {
                Values = new long[] {folder.Files},
                IsHoverable = true,
                Name = folder.Name,
                Fill = GetColor(i),
                DataLabelsPosition = PolarLabelsPosition.Outer,
                DataLabelsFormatter = _ => settings.ShowLabelsFolders ? shortName : string.Empty,
                DataLabelsPaint = ForegroundColor is null? null : new SolidColorPaint(new SKColor(ForegroundColor.Color.R, ForegroundColor.Color.G, ForegroundColor.Color.B, ForegroundColor.Color.A)),
                ToolTipLabelFormatter = _ => folder.Files.ToString(CultureInfo.CurrentCulture),
            });
            i++;
        }

        // Returns the list matching the current mode. During a run the callers pass it to the
        // grids.
        return ShowFoldersInSize ? bySize : byFiles;
    }

    /// <summary>
    /// Ranks 0 to 9 each get a fixed colour; any other index, including negatives, gets Chocolate.
    /// A new paint object is created on every call.
    /// </summary>
    private static SolidColorPaint GetColor(int index)
    {
        return index switch
        {
            0 => new SolidColorPaint(SKColors.Tomato),
            1 => new SolidColorPaint(SKColors.LimeGreen),
            2 => new SolidColorPaint(SKColors.DodgerBlue),
            3 => new SolidColorPaint(SKColors.Gold),
            4 => new SolidColorPaint(SKColors.MediumPurple),
            5 => new SolidColorPaint(SKColors.Orange),
            6 => new SolidColorPaint(SKColors.Teal),
            7 => new SolidColorPaint(SKColors.HotPink),
            8 => new SolidColorPaint(SKColors.SteelBlue),
            9 => new SolidColorPaint(SKColors.ForestGreen),
            _ => new SolidColorPaint(SKColors.Chocolate),
        };
    }

    /// <summary>List of biggest extensions</summary>
    private IEnumerable<StatItemExtensions>? PopulateExtensionCharts()
    {
        // Same flow as PopulateFolderCharts: both extension charts are cleared, both rankings are
        // fetched, and a missing size list stops early only in size mode.
        DataChartExtSize.Clear();
        DataChartExtNumbers.Clear();

        if (model == null)
        {
            return null;
        }

        var bySize = model.GetTopExtensions(true, Constants.TopLimitWorkingStats);
        var byFiles = model.GetTopExtensions(false, Constants.TopLimitWorkingStats);

        if (ShowExtensionsInSize && bySize == null)
        {
            return null;
        }

        return PopulateExtensionChartsWithData(bySize, byFiles);
    }

    /// <summary>List of biggest extensions, with no job - for the reader</summary>
    private IEnumerable<StatItemExtensions>? PopulateExtensionChartsWithData(IEnumerable<StatItemExtensions>? bySize, IEnumerable<StatItemExtensions>? byFiles)
    {
        // Unlike the folder charts, the label here is the series name itself, with no shortening.
        int i = 0;

        foreach (var extension in bySize)
        {
            DataChartExtSize.Add(new PieSeries<long>() {
                Values = new long[] {extension.Size},
                IsHoverable = true,
                Name = extension.Name,
                Fill = GetColor(i),
                DataLabelsPosition = PolarLabelsPosition.Outer,
                DataLabelsFormatter = x => settings.ShowLabelsExtensions ? x.Context.Series.Name ?? string.Empty : string.Empty,
                DataLabelsPaint = ForegroundColor is null? null : new SolidColorPaint(new SKColor(ForegroundColor.Color.R, ForegroundColor.Color.G, ForegroundColor.Color.B, ForegroundColor.Color.A)),
                ToolTipLabelFormatter = point => CobTools.SizeToHuman(extension.Size, CultureInfo.CurrentCulture),
            });
            i++;
        }

        if (!ShowExtensionsInSize && byFiles == null)
        {
            return null;
        }

        i = 0;
        foreach (var extension in byFiles)
        {
            DataChartExtNumbers.Add(new PieSeries<long>() {
                Values = new long[] {extension.Count},
                IsHoverable = true,
                Name = extension.Name,
                Fill = GetColor(i),
                DataLabelsPosition = PolarLabelsPosition.Outer,
                DataLabelsFormatter = x => settings.ShowLabelsExtensions ? x.Context.Series.Name ?? string.Empty : string.Empty,
                DataLabelsPaint = ForegroundColor is null? null : new SolidColorPaint(new SKColor(ForegroundColor.Color.R, ForegroundColor.Color.G, ForegroundColor.Color.B, ForegroundColor.Color.A)),
                ToolTipLabelFormatter = _ => extension.Count.ToString(CultureInfo.CurrentCulture),
            });
            i++;
        }

        return ShowExtensionsInSize ? bySize : byFiles;
    }

    /// <summary>List of all folders</summary>
    private void PopulateFolders(IEnumerable<StatItemFS>? folders)
    {
        // Same contract as PopulateExtensions, but for the folder tree, using ShowFoldersInSize
        // and the model's folder ranking with a limit of 0.
        foldersData.Clear();
        if (folders == null && model != null)
        {
            var items = model.GetTopFolders(ShowFoldersInSize, 0);
            if (items == null)
            {
                return;
            }

            foldersData.AddRange(items);
        }
        else
        {
            foldersData.AddRange(folders);
        }
    }

    private async Task CancelOperationAsync(object? arg)
    {
        // Yes/No mode, so Yes comes back as OK. Any other answer keeps the run going.
        var prompt = await MessageDialogAsync(polyglot["DoYouWantToCancelTheCurrentOperation"], true).ConfigureAwait(true);
        if (prompt != null && prompt.Result == CobDialogResult.OK)
        {
            // Only requests cancellation. WorkAsync notices it at the top of its next tick, up to
            // one UI delay later, then tears down in finally.
            _cancelSource?.Cancel();
        }
    }
    #endregion

    #region Exiting

    /// <summary>Exit now if possible</summary>
    private void ExitNow(object? obj)
    {
        // Repeats the CanExecute rule, so a direct call during a run also leaves the window open.
        if (!Working)
        {
            OnSignalizeClose(EventArgs.Empty);
        }
    }

    /// <summary>Pause or resume work</summary>
    private void PauseResume(object? obj)
    {
        // The model is told the new state before the flag flips; true means pause. Without a
        // model, only the flag changes.
        if (Paused)
        {
            model?.SetPauseOrResume(false);
        }
        else
        {
            model?.SetPauseOrResume(true);
        }

        Paused = !Paused;
    }
    #endregion

    #region Dialogs
    /// <summary>Show the about dialog</summary>
    private async Task ShowAboutAsync(object? arg)
    {
        await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgAbout, Owner, null).ConfigureAwait(true);
    }

    /// <summary>Shows a details dialog</summary>
    public async Task ShowDetailsAsync(StatItemFS? item)
    {
        // Public so the view can open details for a row. It does nothing for a null item or during
        // a run, and passes the selected item together with the whole tree.
        if (item == null)
        {
            return;
        }

        if (Working)
        {
            return;
        }
        await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDetailsWindow, Owner, new object?[] { item, fileSystemItems }).ConfigureAwait(true);
    }

    /// <summary>Shows the settings dialog</summary>
    private async Task ShowSettingsAsync(object? arg)
    {
        // The dialog receives the current settings object. On OK, its first output item is the
        // edited copy.
        var res = await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgSettings, Owner, settings).ConfigureAwait(true);
        if (res.Result == CobDialogResult.OK)
        {
            // The changes are applied on the UI thread because they raise bindings and rename grid
            // headers.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Update settings
                var newSettings = (Settings)res.Output[0]!;
                // Fields are copied one by one into the existing instance, so everything holding
                // the settings reference sees the new values.
                settings.Theme = newSettings.Theme;
                settings.Language = newSettings.Language;
                settings.Palette = newSettings.Palette;
                settings.AutoCheckUpdates = newSettings.AutoCheckUpdates;
                settings.ShowLabelsExtensions = newSettings.ShowLabelsExtensions;
                settings.ShowLabelsFolders = newSettings.ShowLabelsFolders;
                settings.UpdateUIFrequency = newSettings.UpdateUIFrequency;

                // Apply the theme and palette immediately
                Theme = newSettings.Theme;
                Palette = newSettings.Palette;

                // Check if we need to update the language
                if (newSettings.Language != currentLanguage)
                {
                    polyglot.LoadCurrentLanguage(newSettings.Language);
                    currentLanguage = newSettings.Language;

                    // Redraw the UI
                    OnPropertyChanged(Constants.MagicIndexerPropertyName);  // All bindings, anyway
                    SetExtensionAndFolderTitles();
                    SetStatusText();
                    OnPropertyChanged(nameof(WorkStatus));
                    RefreshTreeColumnHeaders();
                }

                // Save the new settings
                SaveSettings();
            });
        }
    }

    /// <summary>Loads settings from INI file</summary>
    private void LoadSettings()
    {
        // The file is named after AppName with its extension replaced by ExtSettings, inside the
        // local settings folder. SaveSettings builds the same path, so the two always match.
        string fileName = Path.Combine(ElementalToolsEx.PathLocalSettings, Path.ChangeExtension(Constants.AppName, Constants.ExtSettings));
        settings.LoadFromFile(fileName);
    }

    /// <summary>Saves settings to INI file</summary>
    private void SaveSettings()
    {
        string fileName = Path.Combine(ElementalToolsEx.PathLocalSettings, Path.ChangeExtension(Constants.AppName, Constants.ExtSettings));
        // Writes to the same path LoadSettings reads, so changes persist for the next start-up.
        settings.SaveToFile(fileName);
    }

    /// <summary>Applies the new settings</summary>
    /// <remarks>Called at application initialization</remarks>
    private void ApplySettings()
    {
        // Language
        polyglot.LoadCurrentLanguage(settings.Language);
        currentLanguage = settings.Language;
        OnPropertyChanged(Constants.MagicIndexerPropertyName);  // All bindings, anyway
        Theme = settings.Theme;
        Palette = settings.Palette;
    }

    /// <summary>Shows a message box</summary>
    /// <param name="prompt">Prompt to show in the message box</param>
    /// <param name="yesNo">false if the message box shows an OK only button, true to Yes/No</param>
    private async Task<CobOutputResult> MessageDialogAsync(string prompt, bool yesNo)
    {
        // The dialog takes a title, the prompt and two captions. Yes/No mode puts Yes first, on
        // the button that answers OK, and the caller checks for an OK result.
        return await BrilaraDialogManager.ExecuteDialogAsync(Constants.DlgDialogBox, Owner, [
                Constants.AppName,
                prompt,
                yesNo?polyglot["Yes"]:polyglot["OK"],
                yesNo?polyglot["No"]:polyglot["Cancel"]
            ]).ConfigureAwait(true);
    }
    #endregion

    /// <summary>
    /// Clears the three data collections, releases a pending update timer and, on Windows only,
    /// where the mutex is created, the mutex, then lets the base class finish.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        fileSystemItems.Clear();
        extensionsData.Clear();
        foldersData.Clear();

        autoCheckTimer?.Dispose();

        if (isWindows)
        {
            mutex?.Dispose();
        }

        base.Dispose(disposing);
    }
}
