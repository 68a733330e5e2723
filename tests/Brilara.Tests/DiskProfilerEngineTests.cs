/*
 * Drives WorkingModel directly, as the main window does, over the fixed tree that MakeTree builds:
 * seven files totalling 2060 bytes in four folders below the root. Work starts the scan and
 * callers poll IsComplete. Only after that does GatherData fill the results, which are then read
 * from FinalResult, GetTopFolders, GetTopExtensions and GetFSItems. Filters are checked by the
 * file counts they leave, pause and cancel by what the run produces, and finished runs by what
 * HistoryModel and ExportModel return afterwards.
 */
using System.Text.Json;
using Brilara.DiskProfiler;
using Brilara.DiskProfiler.Classes;
using Brilara.DiskProfiler.Models;
using Xunit;

namespace Brilara.Tests;

/// <summary>
/// The scanning engine, through WorkingModel as the main window drives it, on a tree of known
/// files: root a.txt 100, b.log 200; sub1 c.txt 1000, d.bin 50; sub1/deep e.txt 300;
/// sub1x h.txt 10; sub2 f.log 400.
/// </summary>
public class DiskProfilerEngineTests
{
    /// <summary>
    /// Builds the tree in a fresh folder and backdates a.txt to 2020-01-15 12:30, so it is the only
    /// file the date filters treat as old.
    /// </summary>
    internal static string MakeTree()
    {
        string root = TestApp.NewFolder();
        // This local function hides System.IO.File, which is why its body and the lines after it
        // spell out System.IO.File in full.
        void File(string name, int size)
        {
            string path = Path.Combine(root, name);
            // Creates parent folders such as sub1/deep on demand, so the order of the calls below
            // doesn't matter.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            System.IO.File.WriteAllBytes(path, new byte[size]);
        }
        File("a.txt", 100); File("b.log", 200); File("sub1/c.txt", 1000); File("sub1/d.bin", 50);
        File("sub1/deep/e.txt", 300); File("sub1x/h.txt", 10); File("sub2/f.log", 400);
        System.IO.File.SetLastWriteTime(Path.Combine(root, "a.txt"), new DateTime(2020, 1, 15, 12, 30, 0));
        System.IO.File.SetCreationTime(Path.Combine(root, "a.txt"), new DateTime(2020, 1, 15, 12, 30, 0));
        return root;
    }

    internal static async Task<WorkingModel> RunAsync(JobSettings job, CancellationToken token = default)
    {
        var model = new WorkingModel(job, token);
        model.Work();
        // Polls at most 500 times with 20 ms waits, about ten seconds in all; the assert below
        // fails if the scan is still running then.
        for (int i = 0; i < 500 && !model.IsComplete; i++)
            await Task.Delay(20);
        // GatherData runs after the scan has finished, and results are read only after it.
        model.GatherData();
        Assert.True(model.IsComplete);
        return model;
    }

    private static async Task<long> CountFilesAsync(string root, params Filter[] filters)
    {
        var job = new JobSettings { Folder = root };
        job.Filters.AddRange(filters);
        using var model = await RunAsync(job);
        // The filter tests need only the file count.
        return model.FinalResult!.Files;
    }

    [Fact]
    public async Task ScanGivesTotalsTreeAndExtensions()
    {
        string root = MakeTree();
        using var model = await RunAsync(new JobSettings { Folder = root, Case = CaseSensitivity.CaseSensitive });
        // The tuple is files, bytes, folders and errors: 100+200+1000+50+300+10+400 = 2060 bytes,
        // and sub1, sub1/deep, sub1x and sub2 make four folders.
        Assert.Equal((7, 2060, 4, 0), (model.FinalResult!.Files, model.FinalResult.Size, model.FinalResult.Directories, model.FinalResult.Errors));
        Assert.NotNull(model.GetLog());

        var tree = Assert.Single(model.GetTopFolders(true, 0));
        Assert.Equal(root, tree.Name);
        // Children are ordered by size, not by name: sub1 holds 1000+50+300 = 1350, sub2 holds
        // 400, and sub1x holds 10.
        Assert.Equal(["sub1", "sub2", "sub1x"], tree.Children.Select(x => Path.GetFileName(x.Name)));
        Assert.Equal(1350, tree.Children[0].Size);
        Assert.Equal("deep", Path.GetFileName(Assert.Single(tree.Children[0].Children).Name));
        // With false and 2, the call is expected to give two entries.
        Assert.Equal(2, model.GetTopFolders(false, 2).Count);

        var extensions = model.GetTopExtensions(true, 0).ToList();
        // .txt is a 100 + c 1000 + e 300 + h 10 = 1410 bytes in four files, .log is 200 + 400 =
        // 600 in two, and .bin is 50 in one, listed largest first.
        Assert.Equal([(".txt", 1410L, 4L), (".log", 600L, 2L), (".bin", 50L, 1L)], extensions.Select(x => (x.Name, x.Size, x.Count)));
        // Twelve items: the seven files, the four folders and the root itself.
        Assert.Equal(12, model.GetFSItems().Count);
    }

    [Fact]
    public async Task WithoutSubfoldersTheRootFilesAreCounted()
    {
        string root = MakeTree();
        using var model = await RunAsync(new JobSettings { Folder = root, IncludeSubdirectories = false });
        // Only a.txt and b.log count: 2 files, 300 bytes, and no folders.
        Assert.Equal((2, 300, 0), (model.FinalResult!.Files, model.FinalResult.Size, model.FinalResult.Directories));
    }

    [Fact]
    public async Task MaskAndRegularExpressionFiltersIncludeAndExclude()
    {
        string root = MakeTree();
        Assert.Equal(4, await CountFilesAsync(root, new Filter { FilterKind = FilterType.Mask, Affinity = FilterAffinity.IncludeOnly, Mask = "*.txt" }));
        // Excluding the four .txt files leaves b.log, d.bin and f.log.
        Assert.Equal(3, await CountFilesAsync(root, new Filter { FilterKind = FilterType.Mask, Affinity = FilterAffinity.Exclude, Mask = "*.txt" }));
        // '?' stands for exactly one character.
        Assert.Equal(4, await CountFilesAsync(root, new Filter { FilterKind = FilterType.Mask, Affinity = FilterAffinity.IncludeOnly, Mask = "?.txt" }));
        // a, c, e and h all have one-letter names, so no file fits two '?'.
        Assert.Equal(0, await CountFilesAsync(root, new Filter { FilterKind = FilterType.Mask, Affinity = FilterAffinity.IncludeOnly, Mask = "??.txt" }));
        // The pattern selects b.log and f.log.
        Assert.Equal(2, await CountFilesAsync(root, new Filter { FilterKind = FilterType.RegularExpression, Affinity = FilterAffinity.IncludeOnly, Mask = @".*\.log" }));
        // A relative folder part matches the last folders of the path.
        Assert.Equal(1, await CountFilesAsync(root, new Filter { FilterKind = FilterType.Mask, Affinity = FilterAffinity.IncludeOnly, Mask = Path.Combine("deep", "*.txt") }));
    }

    [Fact]
    public async Task SizeFiltersCompareTheRightWay()
    {
        string root = MakeTree();
        // Only c at 1000, e at 300 and f at 400 are above 250.
        Assert.Equal(3, await CountFilesAsync(root, new Filter { FilterKind = FilterType.SizeLargerThan, Affinity = FilterAffinity.IncludeOnly, Size = 250 }));
        // Excluding files under 100 drops d at 50 and h at 10. a.txt, at exactly 100, stays, so
        // the comparison is strict.
        Assert.Equal(5, await CountFilesAsync(root, new Filter { FilterKind = FilterType.SizeSmallerThan, Affinity = FilterAffinity.Exclude, Size = 100 }));
        // Only a.txt is exactly 100 bytes.
        Assert.Equal(1, await CountFilesAsync(root, new Filter { FilterKind = FilterType.SizeEqualTo, Affinity = FilterAffinity.IncludeOnly, Size = 100 }));
    }

    [Fact]
    public async Task DateFiltersCompareDaysAndTurnPresetsIntoDates()
    {
        string root = MakeTree();
        // Only a.txt was modified before 2021; the other files carry the time of the test run.
        Assert.Equal(1, await CountFilesAsync(root, new Filter { FilterKind = FilterType.ModifyDateOlderThan, Affinity = FilterAffinity.IncludeOnly, TimeStamp = new DateTime(2021, 1, 1) }));
        // Excluding files created before 2021 drops only a.txt, which leaves six.
        Assert.Equal(6, await CountFilesAsync(root, new Filter { FilterKind = FilterType.CreateDateOlderThan, Affinity = FilterAffinity.Exclude, TimeStamp = new DateTime(2021, 1, 1) }));
        // a.txt was modified at 12:30 on that day, yet it matches a midnight date, so equality is
        // by day.
        Assert.Equal(1, await CountFilesAsync(root, new Filter { FilterKind = FilterType.ModifyDateEqualTo, Affinity = FilterAffinity.IncludeOnly, TimeStamp = new DateTime(2020, 1, 15) }));
        var preset = new Filter { FilterKind = FilterType.ModifyDateNewerThan, Affinity = FilterAffinity.Exclude, TimeStamp = Constants.Yesterday };
        // Excluding files newer than the Yesterday preset drops the six fresh files and keeps
        // a.txt.
        Assert.Equal(1, await CountFilesAsync(root, preset));
        // The caller's filter keeps its preset marker.
        Assert.Equal(Constants.Yesterday, preset.TimeStamp);
    }

    [Fact]
    public async Task WholeDirectoryFiltersKeepOrSkipAFolderAndNotItsSiblings()
    {
        string root = MakeTree();
        // Including sub1 keeps its three files plus the two root files, which makes 5. sub1x is
        // left out even though its name starts with sub1, and sub2 is left out too.
        Assert.Equal(5, await CountFilesAsync(root, new Filter { FilterKind = FilterType.WholeDirectory, Affinity = FilterAffinity.IncludeOnly, Mask = Path.Combine(root, "sub1") }));
        // Excluding sub1 leaves a, b, h and f, which makes 4.
        Assert.Equal(4, await CountFilesAsync(root, new Filter { FilterKind = FilterType.WholeDirectory, Affinity = FilterAffinity.Exclude, Mask = Path.Combine(root, "sub1") }));
    }

    [Fact]
    public async Task PauseHoldsTheScanUntilResumed()
    {
        string root = MakeTree();
        using var model = new WorkingModel(new JobSettings { Folder = root }, CancellationToken.None);
        // Pausing before Work makes the scan wait from the start, so half a second later it is
        // still unfinished.
        model.SetPauseOrResume(true);
        model.Work();
        await Task.Delay(500);
        Assert.False(model.IsComplete);
        model.SetPauseOrResume(false);
        for (int i = 0; i < 500 && !model.IsComplete; i++)
            await Task.Delay(20);
        Assert.Equal(7, model.FinalResult!.Files);

        // A folder removed while the scan waits is counted as errors, and the scan ends.
        string removed = MakeTree();
        using var second = new WorkingModel(new JobSettings { Folder = removed }, CancellationToken.None);
        second.SetPauseOrResume(true);
        second.Work();
        await Task.Delay(500);
        // The whole tree is deleted while the scan is held; after resuming, the scan must still
        // finish, with three errors counted.
        Directory.Delete(removed, true);
        second.SetPauseOrResume(false);
        for (int i = 0; i < 500 && !second.IsComplete; i++)
            await Task.Delay(20);
        Assert.True(second.IsComplete);
        Assert.Equal(3, second.FinalResult!.Errors);
    }

    [Fact]
    public async Task CancelledScanIsNotSavedToTheHistory()
    {
        string root = MakeTree();
        using var source = new CancellationTokenSource();
        using var model = new WorkingModel(new JobSettings { Folder = root }, source.Token);
        // The scan is paused first, so the cancel lands before it gets far; resuming then lets it
        // see the token and end.
        model.SetPauseOrResume(true);
        model.Work();
        source.Cancel();
        model.SetPauseOrResume(false);
        for (int i = 0; i < 500 && !model.IsComplete; i++)
            await Task.Delay(20);
        Assert.True(model.IsComplete);
        // The history holds no entry for this folder.
        Assert.DoesNotContain(await HistoryModel.LoadHistoryListAsync(), x => x.Name == root);
    }

    [Fact]
    public async Task FinishedRunIsListedAndLoadedBackFromTheHistory()
    {
        // Removes the local history files and clears the stored history, so Assert.Single below
        // finds exactly this run.
        if (Directory.Exists(ElementalToolsEx.PathLocalHistory))
            Directory.Delete(ElementalToolsEx.PathLocalHistory, true);
        await HistoryModel.ClearHistoryAsync();

        string root = MakeTree();
        (await RunAsync(new JobSettings { Folder = root, Case = CaseSensitivity.CaseSensitive })).Dispose();
        var item = Assert.Single(await HistoryModel.LoadHistoryListAsync(), x => x.Name == root);
        Assert.True(item.CaseSensitive);
        Assert.Equal(7, item.Files);

        // The stored run rebuilds one root with its three subfolders.
        var folders = Assert.Single(await HistoryModel.GetDirectoriesAsync(item.HistoryId, item.DriveSize, item.DriveFreeSize));
        Assert.Equal(3, folders.Children.Count);
        var extensions = await HistoryModel.GetExtensionsAsync(item.HistoryId, item.CaseSensitive, item.DriveSize, item.DriveFreeSize);
        // .txt leads with 1410 bytes, the same as in the live scan.
        Assert.Equal((".txt", 1410L), (extensions[0].Name, extensions[0].Size));
        // Seven of the stored items are files.
        Assert.Equal(7, (await HistoryModel.GetFSItemsAsync(item.HistoryId, null, null)).Count(x => !x.IsDirectory));

        await HistoryModel.DeleteHistoryItemsAsync([item.HistoryId]);
        Assert.DoesNotContain(await HistoryModel.LoadHistoryListAsync(), x => x.HistoryId == item.HistoryId);
    }

    [Fact]
    public async Task ResultsExportAsTextAndAsJson()
    {
        string root = MakeTree();
        using var model = await RunAsync(new JobSettings { Folder = root });
        var items = model.GetFSItems();
        string folder = TestApp.NewFolder();
        // A null return means the export succeeded; writing into a folder that doesn't exist
        // returns something non-null, as the last line checks.
        Assert.Null(await ExportModel.ExportToTextAsync(Path.Combine(folder, "out.txt"), items));
        Assert.Contains("ObjectName = " + Path.Combine(root, "sub1", "c.txt"), File.ReadAllText(Path.Combine(folder, "out.txt")));
        Assert.Null(await ExportModel.ExportToJsonAsync(Path.Combine(folder, "out.json"), items));
        // The JSON file starts directly with '[', and the next lines check that it holds one array
        // element per item.
        Assert.Equal((byte)'[', File.ReadAllBytes(Path.Combine(folder, "out.json"))[0]);
        using var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "out.json")));
        Assert.Equal(items.Count, json.RootElement.GetArrayLength());
        // Size is written as a string, "1000" for c.txt.
        Assert.Equal("1000", json.RootElement.EnumerateArray().Single(x => x.GetProperty("ObjectName").GetString()!.EndsWith("c.txt")).GetProperty("Size").GetString());
        Assert.NotNull(await ExportModel.ExportToTextAsync(Path.Combine(folder, "missing", "out.txt"), items));
    }
}
