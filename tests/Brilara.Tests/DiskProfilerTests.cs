/*
 * Drives the DiskProfiler user interface headlessly through its view models and answers each
 * dialog it opens. One MainWindow is shared by every test in the run, and settings are written
 * before it is first built. Tests reach its dialogs through Owned and TestApp.WaitForDialog, and
 * they pump the UI thread while command tasks run. A scan is set up by saving a job file, running
 * the work command and confirming the work dialog; the tests then read statistics, trees, charts,
 * the log, the history and the saved settings. The further classes check the about, readme,
 * translation and Encryptor windows, the filter dialog's dates, and how the work dialog edits its
 * filter list.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Headless.XUnit;
using Brilara.Common.Core.Elementals;
using Brilara.DiskProfiler;
using Brilara.DiskProfiler.Classes;
using Brilara.DiskProfiler.Models;
using Brilara.DiskProfiler.ViewModels;
using Brilara.DiskProfiler.Views;
using Brilara.MVVM.Classes;
using Xunit;

namespace Brilara.Tests;

/// <summary>
/// The DiskProfiler's main view model as its window drives it, with its dialogs answered.
/// </summary>
public class DiskProfilerTests
{
    /// <summary>
    /// Shared across tests; Main creates it once.
    /// </summary>
    private static MainWindow? main;
    private static readonly string SettingsFile = Path.Combine(ElementalToolsEx.PathLocalSettings, "Brilara DiskProfiler.ini");
    private static readonly string JobFile = Path.Combine(ElementalToolsEx.PathLocalSettings, "Brilara DiskProfiler Latest Job.ini");

    /// <summary>The one main window of the run: it registers the dialogs.</summary>
    internal static MainWindow Main()
    {
        if (main == null)
        {
            // Settings are saved before the first window exists, with update checks off and an
            // UpdateUIFrequency of 1.
            new Settings { AutoCheckUpdates = false, UpdateUIFrequency = 1 }.SaveToFile(SettingsFile);
            main = new MainWindow();
            main.Show();
        }
        // The window is shown, activated and pumped on every call, so each test starts with an
        // up-to-date, active main window.
        main.Show();
        main.Activate();
        Dispatcher.UIThread.RunJobs();
        return main;
    }

    /// <summary>
    /// Lists the windows the main window owns, each followed by the windows it owns in turn, so a
    /// filter dialog opened from the work dialog is found too.
    /// </summary>
    internal static IEnumerable<Window> Owned() => main!.OwnedWindows.SelectMany(w => w.OwnedWindows.Prepend(w));

    internal static async Task RunAsync(Task command)
    {
        // Pumps UI jobs every 10 ms for at most 3000 rounds, about half a minute, then awaits the
        // task so its exceptions surface.
        for (int i = 0; i < 3000 && !command.IsCompleted; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        await command;
    }

    /// <summary>Scans the folder with the work dialog, adding the filter in the filter dialog.</summary>
    private static async Task ScanAsync(MainWindowVM vm, string folder, Action<FilterWindowVM>? filter = null)
    {
        // The saved job sets the folder that the work dialog scans.
        new JobSettings { Folder = folder }.SaveToFile(JobFile);
        var work = ((IAsyncCommand)vm.CmdWork).ExecuteAsync(null);
        var workWindow = TestApp.WaitForDialog<WorkWindow>(Owned, work).VM;
        if (filter != null)
        {
            workWindow.CmdAddFilter.Execute(null);
            var filterWindow = TestApp.WaitForDialog<FilterWindow>(Owned, work);
            filter((FilterWindowVM)filterWindow.DataContext!);
            ((FilterWindowVM)filterWindow.DataContext!).CmdOK.Execute(null);
            // Adding the filter finishes through queued UI work, so jobs are run up to 100 times
            // until the list holds the new filter.
            for (int i = 0; i < 100 && workWindow.Filters.Count == 0; i++)
                Dispatcher.UIThread.RunJobs();
        }
        // OK on the work dialog starts the scan, and the command's task is then awaited while the
        // UI is pumped.
        workWindow.CmdOK.Execute(null);
        await RunAsync(work);
    }

    [AvaloniaFact]
    public async Task ScanWithAFilterFillsTreeTableChartsStatisticsAndLog()
    {
        var vm = Main().Vm;
        string root = DiskProfilerEngineTests.MakeTree();
        // Excluding *.bin removes d.bin, so six files remain and only .txt and .log are listed.
        await ScanAsync(vm, root, f =>
        {
            f.SelectedFilterType = f.FilterTypes.Single(x => (FilterType)x.GenericValue! == FilterType.Mask);
            f.SelectedBehavior = f.Behaviors.Single(x => (FilterAffinity)x.GenericValue! == FilterAffinity.Exclude);
            f.Mask = "*.bin";
        });

        Assert.False(vm.Working);
        Assert.Equal("6", vm.StatsFiles);
        Assert.Equal("4", vm.StatsSubdirectories);
        Assert.Equal(root, vm.StatsFolderName);
        Assert.Equal(new DirectoryInfo(root).LastWriteTime.ToString(CultureInfo.CurrentCulture), vm.StatsModified);
        Assert.NotEmpty(vm.StatsCreated);
        Assert.NotEmpty(vm.StatsAttributes);
        Assert.NotEmpty(vm.StatsAttributesLong);
        var tree = Assert.Single(vm.FoldersData.Items);
        Assert.Equal(3, tree.Children.Count);
        Assert.Equal([".txt", ".log"], vm.ExtensionsData.Items.Select(x => x.Name));
        Assert.Equal(2, vm.DataChartExtSize.Count);
        Assert.Equal(2, vm.DataChartExtNumbers.Count);
        Assert.Equal(5, vm.DataChartFoldersSize.Count);
        Assert.Equal(5, vm.DataChartFoldersNumbers.Count);
        // The view is expected to be on tab index 1 after the scan.
        Assert.Equal(1, vm.SelectedTabIndex);
        Assert.Contains(root, vm.LogText);
        Assert.True(vm.CmdSaveText.CanExecute(null));

        // The job and its filter are remembered for the next run.
        var job = JobSettings.LoadFromFile(JobFile)!;
        // The saved job holds the filter exactly as it was set in the dialog.
        Assert.Equal((FilterType.Mask, FilterAffinity.Exclude, "*.bin"), (job.Filters[0].FilterKind, job.Filters[0].Affinity, job.Filters[0].Mask));
    }

    [AvaloniaFact]
    public async Task CancelledScanStopsAndIsNotKept()
    {
        var vm = Main().Vm;
        string root = TestApp.NewFolder();
        // 40 folders of 500 empty files, 20,000 in all, so the scan is still running when the test
        // pauses and cancels it.
        for (int d = 0; d < 40; d++)
        {
            Directory.CreateDirectory(Path.Combine(root, "d" + d));
            for (int f = 0; f < 500; f++)
                File.WriteAllBytes(Path.Combine(root, "d" + d, f + ".dat"), []);
        }
        new JobSettings { Folder = root }.SaveToFile(JobFile);
        var work = ((IAsyncCommand)vm.CmdWork).ExecuteAsync(null);
        TestApp.WaitForDialog<WorkWindow>(Owned, work).VM.CmdOK.Execute(null);
        // Waits up to 300 rounds of 5 ms for the view model to report Working.
        for (int i = 0; i < 300 && !vm.Working; i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(5);
        }
        Assert.True(vm.Working);
        // Exit is disabled while a scan runs.
        Assert.False(vm.CmdExit.CanExecute(null));
        vm.CmdPauseResume.Execute(null);
        Assert.True(vm.Paused);

        // Cancel asks first, and OK on its question confirms it.
        var cancel = ((IAsyncCommand)vm.CmdCancel).ExecuteAsync(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(Owned, cancel).DataContext!).CmdOK.Execute(null);
        await RunAsync(cancel);
        // Both tasks must end, and the cancelled run must be missing from the history.
        await RunAsync(work);
        Assert.False(vm.Working);
        Assert.DoesNotContain(await HistoryModel.LoadHistoryListAsync(), x => x.Name == root);

        // A run that ends while the cancel question is open leaves nothing to cancel.
        new JobSettings { Folder = DiskProfilerEngineTests.MakeTree() }.SaveToFile(JobFile);
        work = ((IAsyncCommand)vm.CmdWork).ExecuteAsync(null);
        TestApp.WaitForDialog<WorkWindow>(Owned, work).VM.CmdOK.Execute(null);
        // The question is opened while the short scan still runs and answered only after the scan
        // has finished; the cancel task must still complete.
        cancel = ((IAsyncCommand)vm.CmdCancel).ExecuteAsync(null);
        var question = (DialogBoxVM)TestApp.WaitForDialog<DialogBox>(Owned, cancel).DataContext!;
        await RunAsync(work);
        question.CmdOK.Execute(null);
        await RunAsync(cancel);
    }

    [AvaloniaFact]
    public async Task HistoryListsShowsDeletesAndClearsRuns()
    {
        var vm = Main().Vm;
        string root = DiskProfilerEngineTests.MakeTree();
        await ScanAsync(vm, root);

        var history = ((IAsyncCommand)vm.CmdHistory).ExecuteAsync(null);
        var window = TestApp.WaitForDialog<HistoryWindow>(Owned, history);
        // The history list fills after the window opens, so the test waits until this run appears.
        for (int i = 0; i < 300 && !window.VM.HistoryData.Any(x => x.Name == root); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        window.VM.CmdOrder.Execute("Size");
        // Ordering by Size puts the largest first and breaks ties by name.
        Assert.Equal(window.VM.HistoryData.OrderByDescending(x => x.Size).ThenBy(x => x.Name).Select(x => x.HistoryId), window.VM.HistoryData.Select(x => x.HistoryId));
        window.VM.SelectedItems.Add(window.VM.HistoryData.Single(x => x.Name == root));
        // Showing a stored run asks for confirmation; after OK, the history command ends and the
        // main window shows that run.
        var show = ((IAsyncCommand)window.VM.CmdShow).ExecuteAsync(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(Owned, show).DataContext!).CmdOK.Execute(null);
        await RunAsync(history);
        Assert.Equal(root, vm.StatsFolderName);
        Assert.Equal(3, Assert.Single(vm.FoldersData.Items).Children.Count);
        // No filter is set this time, so .bin is back and three extensions are listed.
        Assert.Equal(3, vm.ExtensionsData.Items.Count());
        Assert.Equal(3, vm.DataChartExtSize.Count);

        // A view model on its own, with the main window as Owner, so its questions can be found
        // through Owned.
        var historyVM = new HistoryWindowVM { Owner = main };
        for (int i = 0; i < 300 && historyVM.HistoryData.Count == 0; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        int count = historyVM.HistoryData.Count;
        historyVM.SelectedItems.Add(historyVM.HistoryData.First());
        // After OK, deleting the first entry removes exactly one.
        var delete = ((IAsyncCommand)historyVM.CmdDelete).ExecuteAsync(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(Owned, delete).DataContext!).CmdOK.Execute(null);
        await RunAsync(delete);
        Assert.Equal(count - 1, historyVM.HistoryData.Count);

        var clear = ((IAsyncCommand)historyVM.CmdClear).ExecuteAsync(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(Owned, clear).DataContext!).CmdOK.Execute(null);
        await RunAsync(clear);
        // Clear empties both the list in the window and the stored history.
        Assert.Empty(historyVM.HistoryData);
        Assert.Empty(await HistoryModel.LoadHistoryListAsync());
    }

    [AvaloniaFact]
    public async Task SettingsAreEditedAppliedAndSaved()
    {
        var vm = Main().Vm;
        var settings = ((IAsyncCommand)vm.CmdSettings).ExecuteAsync(null);
        var dialog = (SettingsWindowVM)TestApp.WaitForDialog<SettingsWindow>(Owned, settings).DataContext!;
        Assert.Contains("English", dialog.Languages);
        // Themes[2] and Palettes[2] are expected to be Dark and Forest, as the asserts below show.
        dialog.SelectedTheme = dialog.Themes[2];
        dialog.SelectedPalette = dialog.Palettes[2];
        dialog.ShowLabelsFolders = false;
        dialog.UpdateUIFrequency = 3;
        dialog.CmdOK.Execute(null);
        await RunAsync(settings);
        Assert.Equal((ThemeMode.Dark, ThemePalette.Forest), (vm.Theme, vm.Palette));
        var saved = new Settings();
        saved.LoadFromFile(SettingsFile);
        // The file holds the new values, and AutoCheckUpdates is still false from Main.
        Assert.Equal((ThemeMode.Dark, ThemePalette.Forest, false, 3, false), (saved.Theme, saved.Palette, saved.ShowLabelsFolders, saved.UpdateUIFrequency, saved.AutoCheckUpdates));

        var copy = new SettingsWindowVM(saved);
        copy.SelectedTheme = copy.Themes[1];
        copy.CmdCancel.Execute(null);
        // Cancel sets the result and leaves the Settings passed in unchanged.
        Assert.Equal((CobDialogResult.Cancel, ThemeMode.Dark), (copy.Result.Result, saved.Theme));
    }

    [Fact]
    public async Task DetailsGoDownIntoAFolderAndBackUp()
    {
        string root = DiskProfilerEngineTests.MakeTree();
        using var model = await DiskProfilerEngineTests.RunAsync(new JobSettings { Folder = root });
        var items = model.GetFSItems();
        // The dialog opens on the root, with folders before files and each group largest first:
        // sub1 1350, sub2 400, sub1x 10, then b.log 200 and a.txt 100.
        var details = new DetailsWindowVM(items.Single(x => x.Name == root), items);
        Assert.Equal(["sub1", "sub2", "sub1x", "b.log", "a.txt"], details.FSData.Items.Select(x => Path.GetFileName(x.Name)));
        details.SelectNewFolder(details.FSData.Items.First());
        Assert.True(details.ParentFound);
        // Inside sub1, the folder deep comes first, then c.txt at 1000 and d.bin at 50.
        Assert.Equal(["deep", "c.txt", "d.bin"], details.FSData.Items.Select(x => Path.GetFileName(x.Name)));
        // The last item, d.bin, is a file, and selecting it leaves the list as it was.
        details.SelectNewFolder(details.FSData.Items.Last());
        Assert.Equal(3, details.FSData.Items.Count());
        // Going back to the parent returns to the root with its five items.
        details.CmdBackToParent.Execute(null);
        Assert.Equal(root, details.CurrentItem.Name);
        Assert.Equal(5, details.FSData.Items.Count());
    }

    [Fact]
    public void TranslationCheckListsMissingAndExtraKeys()
    {
        string english = Path.Combine(ElementalToolsEx.PathLanguages, "English.txt");
        string[] lines = File.ReadAllLines(english);
        // Takes the key of the sixth line, the text before its '='. That line must hold one, or
        // the slice throws.
        string missing = lines[5][..lines[5].IndexOf('=')];
        string other = Path.Combine(ElementalToolsEx.PathLanguages, "Checkish.txt");
        // Checkish.txt is English.txt without that line and with one key of its own.
        File.WriteAllLines(other, lines.Where((_, i) => i != 5).Append("OnlyInCheckish=x"));
        try
        {
            var vm = new TranslationWindowVM();
            string log = string.Empty;
            // Keeps the latest LogText each time a log arrives.
            vm.LogArrived += (_, _) => log = vm.LogText;
            vm.CmdAction.Execute(null);
            // Only the part from Checkish onward is checked, so entries for other languages don't
            // count.
            string checkish = log[log.IndexOf("Checkish", StringComparison.Ordinal)..];
            Assert.Contains("Missing key: " + missing, checkish);
            Assert.Contains("Extra key: OnlyInCheckish", checkish);
            // Exactly two key lines are expected: one missing and one extra.
            Assert.Equal(2, checkish.Split('\n').Count(l => l.Contains("key:")));
        }
        finally
        {
            // Deleted even on failure, so the languages folder doesn't keep the extra file.
            File.Delete(other);
        }
    }
}

/// <summary>
/// Opens the DiskProfiler info dialogs from the main window, and the Encryptor windows on a bare
/// owner, and checks that each shows its content.
/// </summary>
public class DialogsOpenTests
{
    [AvaloniaFact]
    public async Task DiskProfilerDialogsOpenFromTheMainWindow()
    {
        var vm = DiskProfilerTests.Main().Vm;
        var about = ((IAsyncCommand)vm.CmdAbout).ExecuteAsync(null);
        var aboutWindow = TestApp.WaitForDialog<AboutWindow>(DiskProfilerTests.Owned, about);
        // The about text includes Constants.Version.
        Assert.Contains(Constants.Version, aboutWindow.VM.Version);
        aboutWindow.VM.CmdClose.Execute(null);
        await DiskProfilerTests.RunAsync(about);

        var readme = ((IAsyncCommand)vm.CmdReadme).ExecuteAsync(null);
        var reader = TestApp.WaitForDialog<ReaderWindow>(DiskProfilerTests.Owned, readme);
        // The reader shows Readme.txt from the application folder exactly as it is on disk.
        Assert.Equal(File.ReadAllText(Path.Combine(ElementalToolsEx.PathApplication, "Readme.txt")), reader.VM.Text);
        reader.VM.CmdClose.Execute(null);
        await DiskProfilerTests.RunAsync(readme);

        var translate = ((IAsyncCommand)vm.CmdTranslate).ExecuteAsync(null);
        var translation = TestApp.WaitForDialog<TranslationWindow>(DiskProfilerTests.Owned, translate);
        // Closing the window directly also lets the command end.
        translation.Close();
        await DiskProfilerTests.RunAsync(translate);
    }

    [AvaloniaFact]
    public void EncryptorDialogsOpen()
    {
        var owner = new Window();
        owner.Show();
        // Each window is shown owned by the new window, checked for visibility, then closed before
        // the next one opens.
        var windows = new Window[] { new Encryptor.Views.AboutWindow(), new Encryptor.Views.ReaderWindow(Path.Combine(ElementalToolsEx.PathApplication, "License.txt")), new Encryptor.Views.OptionsWindow(), new Encryptor.Views.MessageBox("t", "p", "OK") };
        foreach (var window in windows)
        {
            window.Show(owner);
            Dispatcher.UIThread.RunJobs();
            Assert.True(window.IsVisible);
            window.Close();
        }
        // The reader's view model holds License.txt exactly as read from disk.
        Assert.Equal(File.ReadAllText(Path.Combine(ElementalToolsEx.PathApplication, "License.txt")), ((Encryptor.ViewModels.ReaderWindowVM)windows[1].DataContext!).Text);
        owner.Close();
    }
}

/// <summary>
/// Checks the filter dialog's output without a window: date presets, a custom date and cancel.
/// </summary>
public class FilterDialogTests
{
    [Fact]
    public void DatePresetsAndCustomDatesComeBackFromTheFilterDialog()
    {
        // The test requires a local time zone ahead of UTC and fails at once otherwise.
        Assert.True(TimeZoneInfo.Local.BaseUtcOffset > TimeSpan.Zero);
        var created = new FilterWindowVM(null!);
        // OK is disabled in a new dialog until a filter type is chosen.
        Assert.False(created.CmdOK.CanExecute(null));
        created.SelectedFilterType = created.FilterTypes.Single(x => (FilterType)x.GenericValue! == FilterType.ModifyDateNewerThan);
        created.SelectedSpecialDate = created.SpecialDates.Single(x => (DateTime)x.GenericValue! == Constants.Today);
        created.CmdOK.Execute(null);
        Assert.Equal(CobDialogResult.OK, created.Result.Result);
        // A preset comes back as the preset value itself, not as a resolved date.
        Assert.Equal((FilterType.ModifyDateNewerThan, Constants.Today), (((Filter)created.Result.Output[0]).FilterKind, ((Filter)created.Result.Output[0]).TimeStamp));

        var edited = new FilterWindowVM(new Filter { FilterKind = FilterType.CreateDateEqualTo, Affinity = FilterAffinity.IncludeOnly, TimeStamp = Constants.LastYear });
        // Opening an existing filter selects its preset.
        Assert.Equal(Constants.LastYear, edited.SelectedSpecialDate.GenericValue);
        edited.SelectedSpecialDate = edited.SpecialDates.Single(x => (DateTime)x.GenericValue! == Constants.CustomDate);
        edited.TimeStamp = new DateTimeOffset(new DateTime(2024, 2, 29));
        edited.CmdOK.Execute(null);
        // With CustomDate chosen, the date set in TimeStamp is what comes back.
        Assert.Equal(new DateTime(2024, 2, 29), ((Filter)edited.Result.Output[0]).TimeStamp);

        var cancelled = new FilterWindowVM(null!);
        cancelled.CmdCancel.Execute(null);
        // Cancel gives no output.
        Assert.Equal((CobDialogResult.Cancel, 0), (cancelled.Result.Result, cancelled.Result.Output.Count));
    }
}

public class WorkDialogFilterTests
{
    /// <summary>
    /// Opens the filter dialog from the work dialog, sets a mask filter and confirms it, then runs
    /// UI jobs so the list is updated.
    /// </summary>
    private static void AddMask(WorkWindow work, FilterAffinity affinity, string mask)
    {
        work.VM.CmdAddFilter.Execute(null);
        var filter = (FilterWindowVM)TestApp.WaitForDialog<FilterWindow>(() => work.OwnedWindows).DataContext!;
        filter.SelectedFilterType = filter.FilterTypes.Single(x => (FilterType)x.GenericValue! == FilterType.Mask);
        filter.SelectedBehavior = filter.Behaviors.Single(x => (FilterAffinity)x.GenericValue! == affinity);
        filter.Mask = mask;
        filter.CmdOK.Execute(null);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void FiltersAreAddedEditedArrangedMovedDeletedAndCleared()
    {
        var owner = DiskProfilerTests.Main();
        var work = new WorkWindow();
        work.Show(owner);
        // Clears the list first and confirms the question, so filters saved by earlier tests don't
        // shift the indexes below.
        work.VM.CmdClearFilters.Execute(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(() => work.OwnedWindows).DataContext!).CmdOK.Execute(null);
        Dispatcher.UIThread.RunJobs();

        AddMask(work, FilterAffinity.Exclude, "*.tmp");
        AddMask(work, FilterAffinity.IncludeOnly, "*.doc");
        // Each entry's Value is its affinity as a number, kept in the order the filters were
        // added.
        Assert.Equal([(int)FilterAffinity.Exclude, (int)FilterAffinity.IncludeOnly], work.VM.Filters.Select(x => x.Value));

        work.VM.CmdArrangeFilters.Execute(null);
        // Arranging puts *.doc before *.tmp.
        Assert.Equal(["*.doc", "*.tmp"], work.VM.Filters.Select(x => ((Filter)x.GenericValue!).Mask));

        work.VM.SelectedFilters.Add(work.VM.Filters[1]);
        // The last filter can't move down.
        Assert.False(work.VM.CmdFilterDown.CanExecute(null));
        work.VM.CmdFilterUp.Execute(null);
        Assert.Equal(["*.tmp", "*.doc"], work.VM.Filters.Select(x => ((Filter)x.GenericValue!).Mask));

        work.VM.SelectedFilters.Clear();
        work.VM.SelectedFilters.Add(work.VM.Filters[0]);
        work.VM.CmdEditFilter.Execute(null);
        var edit = (FilterWindowVM)TestApp.WaitForDialog<FilterWindow>(() => work.OwnedWindows).DataContext!;
        Assert.Equal("*.tmp", edit.Mask);
        edit.Mask = "*.bak";
        edit.CmdOK.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // The caption ends with the new mask.
        Assert.EndsWith("*.bak", work.VM.Filters[0].Caption);

        work.VM.SelectedFilters.Clear();
        work.VM.SelectedFilters.Add(work.VM.Filters[0]);
        work.VM.CmdDeleteFilters.Execute(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(() => work.OwnedWindows).DataContext!).CmdCancel.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(2, work.VM.Filters.Count);
        work.VM.CmdDeleteFilters.Execute(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(() => work.OwnedWindows).DataContext!).CmdOK.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // OK deletes the selected *.bak filter.
        Assert.Equal(["*.doc"], work.VM.Filters.Select(x => ((Filter)x.GenericValue!).Mask));

        work.VM.CmdClearFilters.Execute(null);
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(() => work.OwnedWindows).DataContext!).CmdOK.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(work.VM.Filters);

        // Turning link skipping off asks first: Yes keeps it off, No turns it back on.
        work.VM.IgnoreReparsePoints = false;
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(() => work.OwnedWindows).DataContext!).CmdOK.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.False(work.VM.IgnoreReparsePoints);
        work.VM.IgnoreReparsePoints = false;
        ((DialogBoxVM)TestApp.WaitForDialog<DialogBox>(() => work.OwnedWindows).DataContext!).CmdCancel.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.True(work.VM.IgnoreReparsePoints);
        work.VM.CmdCancel.Execute(null);
    }
}
