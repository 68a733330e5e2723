/*
 * Walks a directory tree on its own thread and counts folders, files, links, errors and bytes,
 * keeping per-folder, per-file and per-extension results in concurrent bags for later queries.
 * Work starts the thread. WorkingThread opens the root folder, reads the drive's size and then
 * calls Count, which recurses through GetDirectoryProperties and applies directory and file
 * filters before adding totals. While the walk runs, a running total in partialStats is cloned
 * into the PartialStats channel at timed intervals and into FinalResult each time a folder
 * finishes. PauseResume and the cancellation token are checked before each entry, and an
 * uncanceled walk ends in SaveAnalysis, which writes history records under a new GUID.
 * GetTopFolders and GetTopExtensions rank what the bags hold against the drive's capacity.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Brilara.Common.Core.Elementals;
using Brilara.Common.Core.Lists;

namespace Brilara.DiskProfiler;

/// <summary>
/// Typical use is to construct, call Work, then poll IsCompleted, CurrentDirectory or the
/// PartialStats channel, optionally resetting PauseResume to pause, and finally read the bags or
/// rank them. Dispose releases a paused worker and joins it before clearing the bags.
/// </summary>
public class Engine : IDisposable
{
    /// <summary>
    ///     CancellationToken provided by the caller.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    /// <summary>
    /// Root path of the walk. It is never filtered or checked against the directory filters.
    /// </summary>
    private readonly string _initialDirectory;
    /// <summary>
    /// Holds file filters of every kind except WholeDirectory, split by affinity in the
    /// constructor. The two Dirs arrays hold only WholeDirectory filters, which
    /// IsInFilterWholeDirectory matches against folder paths.
    /// </summary>
    private readonly Filter[] _inclusions;
    private readonly Filter[] _exclusions;
    private readonly Filter[] _inclusionsDirs;
    private readonly Filter[] _exclusionsDirs;
    /// <summary>
    /// Never null after the constructor. Its CaseType is rewritten there from OsDependent to a
    /// concrete value, which changes the options object the caller passed in.
    /// </summary>
    private readonly EngineOptions _options;

    /// <summary>
    /// Set once in the constructor and read only there, to resolve OsDependent case handling.
    /// </summary>
    private readonly bool isWindows;

    /// <summary>
    ///     String comparison mode based on <see cref="CaseSensitivity" /> selected.
    /// </summary>
    private readonly StringComparison _sensitivity = StringComparison.OrdinalIgnoreCase;

    /// <summary>
    ///     Internal stopwatch to update partial data.
    /// </summary>
    private readonly Stopwatch sw = new();

    /// <summary>
    ///     Result saving lock holder.
    /// </summary>
    private readonly object resultLocker = new();

    /// <summary>
    /// Whole-scan running totals, seeded from the root folder and updated by the worker as each
    /// entry is met. Clones of it go to the channel and to FinalResult.
    /// </summary>
    private readonly FolderStats partialStats = new();

    /// <summary>
    /// Supplies the numbered message texts that are passed to Log.
    /// </summary>
    private readonly Translator translator = Translator.Instance;

    /// <summary>
    ///     Stores the last available ID for calculations.
    /// </summary>
    private long _id;

    /// <summary>
    ///     Data container for final calculations. Is a Dedicated value due to partial data updates.
    /// </summary>
    private FolderStats _finalResult;

    /// <summary>
    ///     Directory where the engine is right now. That is the last one processed.
    /// </summary>
    private string currentDirectory;
    
    /// <summary>
    ///     Thread that will perform the analysis.
    /// </summary>
    private Thread? workingThread;

    /// <summary>
    ///     flag that indicates the engine has completed.
    /// </summary>
    private volatile bool _isCompleted;

    /// <summary>
    ///     Manages an EventWaitHandle for pause/resume.
    /// </summary>
    public EventWaitHandle PauseResume { get; } = new ManualResetEvent(true);

    /// <summary>
    /// With DropOldest, a full channel discards its oldest snapshot instead of rejecting the new
    /// one, so TryWrite in Count never blocks the worker. A slow reader only loses intermediate
    /// progress. The single reader and single writer flags require that only one consumer reads.
    /// </summary>
    public Channel<FolderStats> PartialStats { get; private set; } = Channel.CreateBounded<FolderStats>(
        new BoundedChannelOptions(Constants.ChannelCapacity)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true,
            SingleWriter = true
        });

    /// <summary>
    /// Each Log call appends one LogItem here. The list is emptied by Dispose.
    /// </summary>
    public ThreadSafeList<LogItem> Logger { get; private set; } = new();

    /// <summary>
    /// Guards Work against starting a second thread. It is cleared in WorkingThread's finally
    /// block.
    /// </summary>
    private bool IsWorking { get; set; }

    /// <summary>
    /// Holds the full path of the last subfolder the worker met. It is null before the walk and
    /// after it ends, and both accessors take resultLocker so a UI thread can poll it while the
    /// worker writes.
    /// </summary>
    public string CurrentDirectory
    {
        get
        {
            lock (resultLocker)
            {
                return currentDirectory;
            }
        }
        private set
        {
            lock (resultLocker)
            {
                if (value != currentDirectory)
                {
                    currentDirectory = value;
                    // No event as it is not reported on UI.
                }
            }
        }
    }
    /// <summary>
    /// A FolderStats is added only when Count finishes both passes for that folder. Folders skipped
    /// by filters, links or errors, or cut short by cancellation, are therefore absent.
    /// </summary>
    public ConcurrentBag<FolderStats> Directories { get; private set; } = new();

    /// <summary>
    /// Holds counted files that passed the filters. It stays empty when IgnoreFileStats is set.
    /// </summary>
    public ConcurrentBag<FileStats> Files { get; private set; } = new();

    /// <summary>
    /// Gets one entry per counted file, not per distinct extension. Grouping and summing happen in
    /// GetTopExtensions.
    /// </summary>
    public ConcurrentBag<ExtensionStats> Extensions { get; private set; } = new();

    /// <summary>
    /// Null until the first folder's Count finishes. After the root finishes, it holds the
    /// whole-scan totals that SaveAnalysis needs.
    /// </summary>
    public FolderStats FinalResult
    {
        get
        {
            lock (resultLocker) return _finalResult;
        }
        set
        {
            lock (resultLocker) _finalResult = value;
        }
    }
    /// <summary>
    /// The volatile backing field lets a polling thread see the worker's final write. It is set in
    /// WorkingThread's finally block even when the root could not be opened or the scan was
    /// canceled.
    /// </summary>
    public bool IsCompleted
    {
        get => _isCompleted;
        private set => _isCompleted = value;
    }
    /// <summary>
    /// Null when DriveInfo could not be read for the root. The ranking methods then treat capacity
    /// as 0 and report NaN percentages.
    /// </summary>
    public long? DriveCapacity { get; private set; }
    public long? DriveFreeSpace { get; private set; }
    /// <summary>
    /// Copied from the token once, at the end of WorkingThread.
    /// </summary>
    public bool WasCanceled { get; private set; }

    public Engine(string initialDirectory, CancellationToken cancellationToken)
        : this(initialDirectory, null, null, cancellationToken)
    {
    }

    public Engine(string initialDirectory, Filter[]? filters, CancellationToken cancellationToken)
        : this(initialDirectory, filters, null, cancellationToken)
    {
    }

    /// <summary>
    /// Resolves case handling first, because _sensitivity then drives every later path and regex
    /// comparison, then splits the filters and resolves their marker dates.
    /// </summary>
    public Engine(string initialDirectory, Filter[]? filters, EngineOptions? options, CancellationToken cancellationToken)
    {
        isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        _initialDirectory = initialDirectory;
        _cancellationToken = cancellationToken;
        _options = options ?? new EngineOptions();

        // OsDependent becomes CaseInsensitive on Windows and macOS and CaseSensitive on any other
        // platform, such as Linux.
        if (_options.CaseType == CaseSensitivity.OsDependent)
        {
            var isMacOs = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
            if (isWindows || isMacOs)
            {
                _options.CaseType = CaseSensitivity.CaseInsensitive;
            }
            else
            {
                _options.CaseType = CaseSensitivity.CaseSensitive;
            }
        }

        if (_options.CaseType == CaseSensitivity.CaseInsensitive)
        {
            _sensitivity = StringComparison.OrdinalIgnoreCase;
        }
        else
        {
            _sensitivity = StringComparison.Ordinal;
        }

        // A null filter array becomes four empty arrays, so later code tests Length without null
        // checks.
        if (filters != null)
        {
            _inclusions = filters.Where(x => x.Affinity == FilterAffinity.IncludeOnly && x.FilterKind != FilterType.WholeDirectory).ToArray();
            _exclusions = filters.Where(x => x.Affinity == FilterAffinity.Exclude && x.FilterKind != FilterType.WholeDirectory).ToArray();
            _inclusionsDirs = filters.Where(x => x.Affinity == FilterAffinity.IncludeOnly && x.FilterKind == FilterType.WholeDirectory).ToArray();
            _exclusionsDirs = filters.Where(x => x.Affinity == FilterAffinity.Exclude && x.FilterKind == FilterType.WholeDirectory).ToArray();
        }
        else
        {
            _inclusions = [];
            _exclusions = [];
            _inclusionsDirs = [];
            _exclusionsDirs = [];
        }

        // Marker dates are resolved once, at construction, so a relative date such as Today refers
        // to the day the engine was built, not the day Work runs.
        CheckFilters();
    }

    /// <summary>
    /// Projects every collected folder into a new StatItemFS and ranks by bytes or by file count.
    /// It returns the top entries flat, or all of them as a sorted tree when topLimit is zero or
    /// negative.
    /// </summary>
    public Collection<StatItemFS> GetTopFolders(bool inSize, int topLimit)
    {
        var query = Directories
            .Where(x => true) // This is useless but visually tells about what we are filtering.
            .Select(x => new StatItemFS
            {
                Name = x.Name ?? string.Empty,
                Id = x.Id,
                Size = x.Size,
                IsDirectory = true,
                Files = x.Files,
                Directories = x.Directories,
                Errors = x.Errors,
                Links = x.Links,
                CreationDate = x.CreationDate,
                LastModified = x.LastModified,
                Attributes = x.Attributes,
                ParentId = x.ParentId
            });
        var topQuery = inSize ? query.OrderByDescending(x => x.Size) : query.OrderByDescending(x => x.Files);
        var filteredQuery = topLimit <= 0 ? topQuery : topQuery.Take(topLimit);
        // The lazy query is materialized here so that the percentages set below stay on the same
        // objects that are returned; enumerating the query again would build fresh items.
        var col = new Collection<StatItemFS>(filteredQuery.ToList());
        var driveCapacity = DriveCapacity.GetValueOrDefault();
        var driveFreeSpace = DriveFreeSpace.GetValueOrDefault();
        foreach (var item in col)
        {
            // Example: a 50 GB folder on a 500 GB drive with 100 GB free gives 10 percent of the
            // disk and 50/400 = 12.5 percent of used space. A capacity of 0 (unknown) or no used
            // space yields NaN rather than a division by zero.
            item.TotalDiskPercent = driveCapacity == 0 ? double.NaN : (double)item.Size / driveCapacity * 100;
            item.TotalNonFreeDiskPercent = driveCapacity - driveFreeSpace == 0 ? double.NaN : (double)item.Size / (driveCapacity - driveFreeSpace) * 100;
        }

        // A positive limit returns a flat ranked list; a tree is built only from the complete set.
        if (topLimit > 0) 
            return col;
        
        var treeCollection = CreateTree(col);
        SortChildren(treeCollection, inSize);
        return treeCollection;
    }
    /// <summary>
    /// Reorders a level in place by clearing it and re-adding the items, then recurses into each
    /// child, so the caller's collection instances are kept. OrderByDescending is stable, so ties
    /// keep their previous order.
    /// </summary>
    private static void SortChildren(Collection<StatItemFS> children, bool isSize)
    {
        if (children.Count == 0)
            return;

        var sorted = isSize ?
            children.OrderByDescending(c => c.Size).ToList() :
            children.OrderByDescending(c => c.Files).ToList();

        children.Clear();
        
        foreach (var child in sorted)
        {
            children.Add(child);
            SortChildren(child.Children, isSize);
        }
    }

    /// <summary>
    /// Links each item to its parent through ParentId and returns the top-level items. ToDictionary
    /// throws if two folders share an Id, and ++_id keeps Ids unique within one scan.
    /// </summary>
    private static Collection<StatItemFS> CreateTree(Collection<StatItemFS> folders)
    {
        if (folders == null || folders.Count == 0)
            return [];

        // Crear un diccionario para acceso rápido por Id
        var folderLookup = folders.ToDictionary(f => f.Id);

        // Crear la colección raíz
        var rootCollection = new Collection<StatItemFS>();

        // Children are appended to the same objects held in the lookup, so the tree is built in
        // place. Each item lands either under its parent or at the top level.
        foreach (var folder in folders)
        {
            // Only the initial directory is created with a null ParentId.
            if (folder.ParentId == null) // Es un elemento raíz
            {
                rootCollection.Add(folder);
            }
            else if (folderLookup.TryGetValue(folder.ParentId.Value, out var parentFolder))
            {
                // Agregar como hijo del padre correspondiente
                parentFolder.Children.Add(folder);
            }
            else
            {
                // Padre no encontrado, se agrega a la raíz
                rootCollection.Add(folder);
            }
        }

        return rootCollection;
    }

    /// <summary>
    /// Groups extension entries by name, upper-casing the key unless the mode is CaseSensitive, and
    /// sums bytes and counts per group. The displayed Name comes from the group's first entry.
    /// Example: ".JPG" at 3 MB and ".jpg" at 1 MB form one group of 4 MB and count 2 when case is
    /// ignored.
    /// </summary>
    public IEnumerable<StatItemExtensions> GetTopExtensions(bool inSize, int topLimit)
    {
        var query = Extensions
            .Where(x => true) // This is useless but visually tells about what we are filtering.
            .GroupBy(x => _options.CaseType != CaseSensitivity.CaseSensitive ? x.Extension?.ToUpperInvariant() : x.Extension)
            .Select(static x => new StatItemExtensions
            {
                Name = x.First().Extension,
                Size = x.Sum(static c => c.Size),
                Count = x.Count()
            });
        // Ranks by total bytes or by the number of files carrying the extension.
        var topQuery = inSize ? query.OrderByDescending(x => x.Size) : query.OrderByDescending(x => x.Count);
        var filteredQuery = topLimit <= 0 ? topQuery : topQuery.Take(topLimit);
        // Materialized for the same reason as in GetTopFolders, so the percentages written below
        // stay on the returned items.
        var arr = filteredQuery.ToArray();
        var driveCapacity = DriveCapacity.GetValueOrDefault();
        var driveFreeSpace = DriveFreeSpace.GetValueOrDefault();
        foreach (var item in arr)
        {
            item.TotalDiskPercent = driveCapacity == 0 ? double.NaN : (double)item.Size / driveCapacity * 100;
            item.TotalNonFreeDiskPercent = driveCapacity - driveFreeSpace == 0 ? double.NaN : (double)item.Size / (driveCapacity - driveFreeSpace) * 100;
        }
        return arr;
    }

    /// <summary>
    /// Timestamp filters of both lists have their special marker dates turned into dates.
    /// </summary>
    private void CheckFilters()
    {
        foreach (var filter in _inclusions.Concat(_exclusions))
        {
            if (filter.IsTimeStampFilter())
            {
                filter.TimeStamp = ConvertSpecialTimeStamps(filter.TimeStamp);
            }
        }
    }

    /// <summary>
    /// Drops the time of day, then replaces any date equal to one of the Constants marker values
    /// with a date counted back from today. AddMonths and AddYears clamp to the last valid day of
    /// the earlier month. A null input stays null.
    /// </summary>
    private static DateTime? ConvertSpecialTimeStamps(DateTime? timeStamp)
    {
        DateTime? convertedValue;
        if (!timeStamp.HasValue)
            return null;

        convertedValue = timeStamp.Value.Date;

        if (convertedValue == Constants.Today)
        {
            convertedValue = DateTime.Now.Date;
        }

        if (convertedValue == Constants.Yesterday)
        {
            convertedValue = DateTime.Now.Date.AddDays(-1);
        }

        if (convertedValue == Constants.LastWeek)
        {
            convertedValue = DateTime.Now.Date.AddDays(-7);
        }

        if (convertedValue == Constants.LastMonth)
        {
            convertedValue = DateTime.Now.Date.AddMonths(-1);
        }

        if (convertedValue == Constants.LastYear)
        {
            convertedValue = DateTime.Now.Date.AddYears(-1);
        }

        return convertedValue;
    }

    /// <summary>
    /// Returns at once. IsBackground is false, so the process keeps running until the walk ends or
    /// the token is canceled. LowPriority lowers the thread's priority and also adds sleeps in
    /// Count.
    /// </summary>
    public void Work()
    {
        if (IsWorking) return;
        // Set here and not only by the thread, so a second call before it starts does nothing.
        IsWorking = true;
        IsCompleted = false;
        workingThread = new Thread(WorkingThread)
        {
            IsBackground = false,
            Priority = _options.LowPriority ? ThreadPriority.BelowNormal : ThreadPriority.Normal,
            Name = string.Format(System.Globalization.CultureInfo.InvariantCulture, Constants.WorkingThreadName, Constants.AppName)
        };
        workingThread.Start();
    }

    /// <summary>
    /// Assigns the next Id before any I/O, so a folder that fails to open still uses up an Id. On
    /// any failure it logs the error and returns (null, null), and the caller counts that as an
    /// error. Specific handlers come before the general one so each case logs its own message
    /// number.
    /// </summary>
    private (FolderStats? folder, IEnumerable<FileSystemInfo>? files) GetDirectoryProperties(string directory,
        long? parentId)
    {
        FolderStats folderStats = new()
        {
            Name = directory,
            Id = ++_id,
            Size = 0,
            Files = 0,
            Directories = 0,
            Errors = 0,
            Links = 0,
            ParentId = parentId
        };
        #pragma warning disable CA1416 // Validate platform compatibility
        try
        {
            var di = new DirectoryInfo(directory);
            folderStats.CreationDate = di.CreationTime;
            folderStats.LastModified = di.LastWriteTime;
            folderStats.Attributes = di.Attributes;
            // The listing is read here in full, so an access error met while reading it, or a
            // folder removed before Count walks it, is caught here and not in Count.
            var info = di.EnumerateFileSystemInfos(Constants.AllFiles, SearchOption.TopDirectoryOnly).ToArray();
            return (folderStats, info);
        }
        catch (System.Security.SecurityException ex)
        {
            Log(translator.FormatString(103, ex.Message), LogType.Error);
        }
        catch (ArgumentException ex)
        {
            Log(translator.FormatString(104, ex.Message), LogType.Error);
        }
        catch (PathTooLongException)
        {
            Log(translator[105], LogType.Error);
        }
        catch (UnauthorizedAccessException ex)
        {
            Log(translator.FormatString(103, ex.Message), LogType.Error);
        }
        catch (DirectoryNotFoundException ex)
        {
            Log(translator.FormatString(106, ex.Message), LogType.Error);
        }
        catch (Exception ex)
        {
            Log(translator.FormatString(110, ex.Message), LogType.Error);
        }
        #pragma warning restore CA1416 // Validate platform compatibility
        return (null, null);
    }

    /// <summary>
    /// Called only for entries without the Directory attribute, which is why the cast to FileInfo
    /// holds. Reading Length can fail, for example when the file vanished after listing; the
    /// failure is logged and null is returned, which Count records as an error on the parent.
    /// </summary>
    private FileStats? GetFileProperties(FileSystemInfo file, long parentId)
    {
        var result = new FileStats();
        #pragma warning disable CA1416 // Validate platform compatibility
        try
        {
            result.Name = file.FullName;
            result.Size = ((FileInfo)file).Length;
            result.ParentId = parentId;
            result.Extension = Path.GetExtension(file.FullName);
            result.CreationDate = file.CreationTime;
            result.LastModified = file.LastWriteTime;
            result.Attributes = file.Attributes;
            return result;
        }
        catch (System.Security.SecurityException ex)
        {
            Log(translator.FormatString(103, ex.Message), LogType.Error);
        }
        catch (ArgumentException ex)
        {
            Log(translator.FormatString(104, ex.Message), LogType.Error);
        }
        catch (PathTooLongException)
        {
            Log(translator[105], LogType.Error);
        }
        catch (UnauthorizedAccessException ex)
        {
            Log(translator.FormatString(103, ex.Message), LogType.Error);
        }
        catch (Exception ex)
        {
            Log(translator.FormatString(110, ex.Message), LogType.Error);
            return null;
        }
        #pragma warning restore CA1416 // Validate platform compatibility
        return null;
    }

    /// <summary>
    /// Runs on the worker thread. Every exit path, including early return and cancellation, passes
    /// through finally, which sets the completion flags.
    /// </summary>
    private void WorkingThread()
    {
        IsWorking = true;
        try
        {
            Log(translator[115], LogType.Info);
            // Reset so that the root folder receives Id 0 and its subfolders receive 1, 2 and so
            // on, in the order they are met.
            _id = -1;
            var result = GetDirectoryProperties(_initialDirectory, null);
            // If the root cannot be opened, nothing is counted or saved; IsCompleted still becomes
            // true and WasCanceled reflects the token.
            if (result.folder == null) return;
            
            partialStats.FromSource(result.folder);
            Log(translator.FormatString(100, _initialDirectory), LogType.Info);
            // Warns only for file filters. Directory filters do not trigger this message.
            if ((_inclusions?.Length > 0) || (_exclusions?.Length > 0))
            {
                Log(translator[107], LogType.Warning);
            }

            // DriveInfo failures, such as a path it cannot map to a drive, leave both sizes null
            // instead of stopping the scan.
            try
            {
                var driveInfo = new DriveInfo(_initialDirectory);
                DriveCapacity = driveInfo.TotalSize;
                DriveFreeSpace = driveInfo.TotalFreeSpace;
            }
            catch (Exception)
            {
                DriveCapacity = null;
                DriveFreeSpace = null;
            }
            // Starts the interval timer that Count checks before each partial snapshot.
            sw.Start();
            CurrentDirectory = null;
            Count(result);
            // A canceled walk leaves partial bags in memory but writes no history.
            if (!_cancellationToken.IsCancellationRequested)
                SaveAnalysis();
        }
        finally
        {
            // Release resources and states. 
            CurrentDirectory = null;
            // WasCanceled is written before the volatile IsCompleted write, so a thread that sees
            // IsCompleted true also sees the final WasCanceled value.
            WasCanceled = _cancellationToken.IsCancellationRequested;
            IsCompleted = true;
            IsWorking = false;
            if (WasCanceled)
            {
                Log(translator[117], LogType.Info);
            }
            else
            {
                Log(translator[116], LogType.Info);
            }
        }
    }

    /// <summary>
    /// Public and usable after a scan. It records one summary line in the history file and writes
    /// three data files named by a fresh GUID, which links the summary to its folder, file and
    /// extension data.
    /// </summary>
    public void SaveAnalysis()
    {
        Log(translator[504], LogType.Info);
        if (FinalResult == null)
        {
            Log(translator[491], LogType.Error);
            return;
        }

        if (!Directory.Exists(ElementalToolsEx.PathLocalHistory))
        {
            Directory.CreateDirectory(ElementalToolsEx.PathLocalHistory);
        }

        if (!Directory.Exists(ElementalToolsEx.PathLocalHistoryData))
        {
            Directory.CreateDirectory(ElementalToolsEx.PathLocalHistoryData);
        }

        // ChangeExtension on a GUID string, which has no dot, simply appends the data file's
        // extension.
        var historyId = Guid.NewGuid().ToString();

        HistoryItem historyItem = new(FinalResult)
        {
            HistoryId = historyId,
            HistoryTimeStamp = DateTime.Now,
            DriveSize = DriveCapacity,
            DriveFreeSize = DriveFreeSpace,
            CaseSensitive = _options.CaseType == CaseSensitivity.CaseSensitive
        };

        var historyFileName = Path.Combine(ElementalToolsEx.PathLocalHistory, Constants.FnHistory);
        
        // The whole history file is read, one line is added and the file is rewritten, so earlier
        // entries are kept.
        CobStringList list = new();
        if (File.Exists(historyFileName))
            list.LoadFromFile(historyFileName, Encoding.UTF8);
        
        list.Add(historyItem.ToString());
        list.SaveToFile(historyFileName, Encoding.UTF8);

        SaveDirectories(historyId);
        SaveFiles(historyId);
        SaveExtensions(historyId);

    }

    /// <summary>
    /// Writes one line per collected folder using its ToString form, replacing any file with the
    /// same name.
    /// </summary>
    private void SaveDirectories(string id)
    {
        CobStringList list = new();
        foreach (var item in Directories)
        {
            list.Add(item.ToString());
        }

        list.SaveToFile(Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataDirectories)), Encoding.UTF8);
    }

    /// <summary>
    /// Writes one line per collected file. The file is empty when IgnoreFileStats kept the bag
    /// empty.
    /// </summary>
    private void SaveFiles(string id)
    {
        CobStringList list = new();
        foreach (var item in Files)
        {
            list.Add(item.ToString());
        }

        list.SaveToFile(Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataFiles)), Encoding.UTF8);
    }

    /// <summary>
    /// Writes one line per counted file's extension entry, ungrouped.
    /// </summary>
    private void SaveExtensions(string id)
    {
        CobStringList list = new();
        foreach (var item in Extensions)
        {
            list.Add(item.ToString());
        }

        list.SaveToFile(Path.Combine(ElementalToolsEx.PathLocalHistoryData, Path.ChangeExtension(id, Constants.ExtDataExtensions)), Encoding.UTF8);
    }

    /// <summary>
    /// A file passes when no file filters exist. Otherwise, when inclusions exist it must match at
    /// least one of them, and it must match none of the exclusions. Each rejection is logged with
    /// the file's full path.
    /// </summary>
    private bool CheckFilters(string name, long size, DateTime? cDate, DateTime? mDate)
    {
        if (_inclusions.Length == 0 && _exclusions.Length == 0)
            return true;
        
        if (_inclusions.Length != 0 && !IsInFilters(name, size, cDate, mDate, true))
        {
            Log(translator.FormatString(114, name), LogType.Warning);
            return false;
        }

        if (IsInFilters(name, size, cDate, mDate, false))
        {
            Log(translator.FormatString(114, name), LogType.Warning);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Any single matching filter is enough. An empty inclusion list counts as matching and an
    /// empty exclusion list as not matching, so callers need not special-case empty lists.
    /// </summary>
    private bool IsInFilters(string name, long size, DateTime? cDate, DateTime? mDate, bool includeOnly)
    {
        var arr = includeOnly ? _inclusions : _exclusions;
        if (arr.Length == 0) return includeOnly;
        if (string.IsNullOrEmpty(name)) return false;
        var returnValue = false;
        foreach (var item in arr)
        {
            if (!IsInFilter(name, size, cDate, mDate, item))
                continue;

            returnValue = true;
            break;
        }

        return returnValue;
    }

    /// <summary>
    /// Size and date filters compare the file's values with the filter's. Unknown comparisons, from
    /// a missing size or date, never equal the wanted result, so they never match. Regex filters
    /// are applied to the full path; a null filter or an unknown kind never matches.
    /// </summary>
    private bool IsInFilter(string name, long size, DateTime? cDate, DateTime? mDate, Filter? filter)
    {
        return filter switch
        {
            { FilterKind: FilterType.Mask } => FilterInMask(name, filter.Mask ?? string.Empty),
            { FilterKind: FilterType.RegularExpression } => FilterFileInRegEx(name, filter.Mask),
            { FilterKind: FilterType.SizeLargerThan } => CompareSize(size, filter.Size) == SizeComparison.LargerThan,
            { FilterKind: FilterType.SizeSmallerThan} => CompareSize(size, filter.Size) == SizeComparison.SmallerThan,
            { FilterKind: FilterType.SizeEqualTo } => CompareSize(size, filter.Size) == SizeComparison.EqualTo,
            { FilterKind: FilterType.CreateDateNewerThan } => CompareTimeStamp(cDate, filter.TimeStamp) == TimeStampComparison.NewerThan,
            { FilterKind: FilterType.CreateDateOlderThan } => CompareTimeStamp(cDate, filter.TimeStamp) == TimeStampComparison.OlderThan,
            { FilterKind: FilterType.CreateDateEqualTo } => CompareTimeStamp(cDate, filter.TimeStamp) == TimeStampComparison.EqualTo,
            { FilterKind: FilterType.ModifyDateNewerThan } => CompareTimeStamp(mDate, filter.TimeStamp) == TimeStampComparison.NewerThan,
            { FilterKind: FilterType.ModifyDateOlderThan } => CompareTimeStamp(mDate, filter.TimeStamp) == TimeStampComparison.OlderThan,
            { FilterKind: FilterType.ModifyDateEqualTo } => CompareTimeStamp(mDate, filter.TimeStamp) == TimeStampComparison.EqualTo,
            _ => false,
        };
    }

    /// <summary>
    /// Compares calendar dates only. Example: a file modified late on the filter's day counts as
    /// EqualTo, not NewerThan.
    /// </summary>
    private static TimeStampComparison CompareTimeStamp(DateTime? fileTS, DateTime? filterTS)
    {
        if (!fileTS.HasValue || !filterTS.HasValue)
            return TimeStampComparison.Unknown;

        var comparison = DateTime.Compare(fileTS.Value.Date, filterTS.Value.Date);

        if (comparison < 0) return TimeStampComparison.OlderThan;
        return comparison > 0 ? TimeStampComparison.NewerThan : TimeStampComparison.EqualTo;
    }

    /// <summary>
    /// A filter without a size returns Unknown, so no size filter matches it.
    /// </summary>
    private static SizeComparison CompareSize(long fileSize, long? filterSize)
    {
        if (!filterSize.HasValue)
            return SizeComparison.Unknown;

        if (fileSize > filterSize.Value)
            return SizeComparison.LargerThan;
        return fileSize < filterSize.Value
            ? SizeComparison.SmallerThan
            : SizeComparison.EqualTo;
    }

    /// <summary>
    /// Splits the mask on commas and trims each part. It compares the file-name part of each mask
    /// with the file's name and, when the mask has a folder part, the folder part with the file's
    /// folder. The first mask that matches ends the loop. Example: "*.tmp" checks only "a.tmp" from
    /// "C:\Work\a.tmp" against the pattern ".*\.tmp".
    /// </summary>
    public bool FilterInMask(string fileName, string mask)
    {
        if (string.IsNullOrEmpty(fileName)) return false;
        if (string.IsNullOrEmpty(mask)) return false;

        var maskList = new CobStringList
        {
            CommaSeparator = Constants.SeparatorComma,
            CommaText = mask
        };
        for (var i = 0; i < maskList.Count; i++)
        {
            maskList[i] = maskList[i].Trim();
        }
        var returnValue = false;
        for (var i = 0; i < maskList.Count; i++)
        {
            var maskDir = Path.GetDirectoryName(maskList[i]);
            var maskFileName = Path.GetFileName(maskList[i]);
            // A bare root such as "C:\" has no directory and an empty file name, so the whole mask
            // is treated as the folder part.
            if (maskDir == null && maskFileName == string.Empty)
            {
                maskDir = maskList[i];
            }

            // A mask without a file part matches any file name.
            if (string.IsNullOrEmpty(maskFileName))
                maskFileName = "*";

            var fileDir = Path.GetDirectoryName(fileName);
            var fileFileName = Path.GetFileName(fileName);
            if (fileDir == null && fileFileName == string.Empty)
            {
                fileDir = fileName;
            }

            if (string.IsNullOrEmpty(fileFileName))
                fileFileName = "*";

            if (string.IsNullOrEmpty(maskDir))
            {
                returnValue = FilterFileInRegEx(fileFileName, WildcardToRegex(maskFileName));
            }
            else
            {
                // A relative folder part, as in "temp\*.tmp", matches the last folders of the path.
                returnValue = FilterFileInRegEx(fileFileName, WildcardToRegex(maskFileName)) && FilterFileInRegEx(fileDir ?? string.Empty, WildcardToRegex(Path.IsPathRooted(maskDir) ? maskDir : Path.Combine("*", maskDir)));
            }

            if (returnValue) break;
        }

        return returnValue;
    }

    /// <summary>
    /// Turns a wildcard into a regex: "*" becomes ".*", "?" becomes ".", and regex metacharacters,
    /// including the backslash of Windows paths, are escaped. Example: "a?.txt" becomes "a.\.txt".
    /// Null stays null.
    /// </summary>
    [SuppressMessage("Globalization", "CA1307:Specify StringComparison for clarity", Justification = "StringComparison needs to be specified.")]
    private static string? WildcardToRegex(string? wildcard)
    {
        if (wildcard == null)
            return null;

        var sb = new StringBuilder();
        var chars = wildcard.ToCharArray();
        for (var i = 0; i < chars.Length; i++)
        {
            if (chars[i] == '*') sb.Append(".*");
            else if (chars[i] == '?') sb.Append('.');
            else if ("+()^$.{}[]|\\".Contains(chars[i], StringComparison.Ordinal)) sb.Append('\\').Append(chars[i]);
            else sb.Append(chars[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Counts as a match only when the first match spans the whole string. Example: ".*\.tmp"
    /// matches "x.tmp", but "a" against "abc" yields "a" and fails. An invalid pattern throws
    /// inside Regex.Match and gives false, and case handling follows _sensitivity.
    /// </summary>
    public bool FilterFileInRegEx(string fileName, string regex)
    {
        if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(regex))
            return false;

        try
        {
            var match = Regex.Match(fileName, regex, _sensitivity == StringComparison.OrdinalIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            return match.Value == fileName;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Wraps the message with its kind and appends it to Logger.
    /// </summary>
    private void Log(string message, LogType logKind)
    {
        LogItem item = new(message, logKind);
        Logger.Add(item);
    }

    /// <summary>
    /// Returns true to keep walking into a folder. With inclusion filters, the folder must equal an
    /// included path or lie below it, and exclusions are not consulted. Otherwise an exclusion
    /// skips only the exact path, and its subfolders are never reached because the walk does not
    /// enter it.
    /// </summary>
    private bool IsInFilterWholeDirectory(string folder)
    {
        if (_inclusionsDirs.Length == 0 && _exclusionsDirs.Length == 0) return true;
        var value = false;
        if (_inclusionsDirs.Any())
        {
            foreach (var item in _inclusionsDirs)
            {
                var txtBegin = Path.TrimEndingDirectorySeparator(folder);
                var txtContained = Path.TrimEndingDirectorySeparator(item.Mask ?? string.Empty);
                // An inclusion matches by path prefix, so a folder under an included path, for
                // example C:\Data\Sub under C:\Data, is kept; a sibling such as C:\Data2 is not.
                if (txtBegin.Equals(txtContained, _sensitivity) || txtBegin.StartsWith(txtContained + Path.DirectorySeparatorChar, _sensitivity))
                {
                    value = true;
                    break;
                }
            }

            return value;
        }

        if (_exclusionsDirs.Any())
        {
            foreach (var item in _exclusionsDirs)
            {
                var folderTxt = Path.TrimEndingDirectorySeparator(folder);
                var maskTxt = Path.TrimEndingDirectorySeparator(item.Mask ?? string.Empty);
                if (folderTxt.Equals(maskTxt, _sensitivity))
                {
                    value = true;
                    break;
                }
            }

            return !value;
        }

        return true;
    }

    /// <summary>
    /// Returns true only on Linux, for an exact path match with one of the three Constants
    /// directories. On other platforms it always returns false.
    /// </summary>
    private bool IsDangerousDirectory(string directory)
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Linux) switch
        {
            true when Path.TrimEndingDirectorySeparator(directory).Equals(Path.TrimEndingDirectorySeparator(Constants.LinuxSpecialDirProc), _sensitivity) => true,
            true when Path.TrimEndingDirectorySeparator(directory).Equals(Path.TrimEndingDirectorySeparator(Constants.LinuxSpecialDirSys), _sensitivity) => true,
            true when Path.TrimEndingDirectorySeparator(directory).Equals(Path.TrimEndingDirectorySeparator(Constants.LinuxSpecialDirDev), _sensitivity) => true,
            _ => false
        };
    }

    /// <summary>
    /// Counts one folder using the listing read when it was opened. A first pass recurses into
    /// subfolders and rolls their totals into this folder; a second pass counts this folder's own
    /// files. Only after both passes is the folder added to Directories and FinalResult refreshed.
    /// A cancellation return skips both steps.
    /// </summary>
    private void Count((FolderStats? folder, IEnumerable<FileSystemInfo>? files) directory)
    {
        if (directory.folder == null) return;
        // Blocks here while PauseResume is reset, then honors a cancellation that arrived during
        // the pause.
        PauseResume.WaitOne();
        if (_cancellationToken.IsCancellationRequested) return;
        // With IncludeSubdirectories off, only the files of this folder are counted.
        if (_options.IncludeSubdirectories)
        {
            #pragma warning disable CA1416 // Validate platform compatibility
            // The listing, read once when the folder was opened, is walked twice: first for
            // subfolders, then for files.
            if (directory.files != null)
                foreach (var file in directory.files)
                {
                    PauseResume.WaitOne();
                    if (_cancellationToken.IsCancellationRequested) return;
                    if (file == null) continue;
                    try
                    {
                        if ((file.Attributes & FileAttributes.Directory) != 0)
                        {
                            // Updated before the filters run, so a skipped folder still briefly
                            // shows as current.
                            CurrentDirectory = file.FullName;
                            // Check directory filters. If filtered out, don't count the whole directory.
                            if (!IsInFilterWholeDirectory(file.FullName))
                            {
                                Log(translator.FormatString(579, file.FullName), LogType.Info);
                                continue;
                            }
                            if (_options.IgnoreNonFSDirectories)
                            {
                                if (IsDangerousDirectory(file.FullName))
                                {
                                    Log(translator.FormatString(580, file.FullName), LogType.Info);
                                    continue;
                                }                           
                            }
                            
                            
                            // The new folder's ParentId is this folder's Id, which is what
                            // CreateTree later links on.
                            var subfolder = GetDirectoryProperties(file.FullName, directory.folder.Id);
                            if (subfolder.folder == null)
                            {
                                // A subfolder that cannot be opened counts as one error on this
                                // folder and in the running total, and is not descended.
                                directory.folder.Errors++;
                                partialStats.Errors++;
                                continue;
                            }

                            // A reparse point is counted as a link whether or not it is then
                            // followed. With IgnoreLinks it is skipped and is not counted as a
                            // directory.
                            if (subfolder.folder.Attributes.HasFlag(FileAttributes.ReparsePoint))
                            {
                                directory.folder.Links++;
                                partialStats.Links++;
                                if (_options.IgnoreLinks)
                                {
                                    Log(translator.FormatString(108, subfolder.folder.Name ?? string.Empty), LogType.Warning);
                                    continue;
                                }
                            }

                            // The global total counts each folder once, when it is met. The
                            // per-folder figures are rolled up after recursion. Example: if child
                            // C holds 2 files and its child G holds 1, then G.Files is 1, C.Files
                            // is 3, and this folder gains 3.
                            directory.folder.Directories += 1;
                            partialStats.Directories += 1;
                            Count(subfolder);
                            directory.folder.Directories += subfolder.folder.Directories;
                            directory.folder.Files += subfolder.folder.Files;
                            directory.folder.Errors += subfolder.folder.Errors;
                            directory.folder.Links += subfolder.folder.Links;
                            directory.folder.Size += subfolder.folder.Size;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(translator.FormatString(586, directory.folder.Name ?? string.Empty, ex.Message), LogType.Error);
                        continue;
                    }
                    #pragma warning restore CA1416 // Validate platform compatibility
                    // After each entry, a snapshot is published once the interval has passed. In
                    // low-priority mode a short sleep follows, and the timer restarts either way.
                    if (sw.ElapsedMilliseconds > Constants.TransmissionInfoMs)
                    {
                        PartialStats.Writer.TryWrite((FolderStats)partialStats.Clone());
                        if (_options.LowPriority)
                        {
                            Thread.Sleep(Constants.SleepMs);
                        }
                        sw.Restart();
                    }
                }
            else
                Log(translator[111], LogType.Warning);
        }

        {
            // This pass runs even with IncludeSubdirectories off, so the root's own files are
            // always counted.
            if (directory.files != null)
                foreach (var file in directory.files)
                {
                    PauseResume.WaitOne();
                    if (_cancellationToken.IsCancellationRequested) return;
                    if (file == null) continue;
                    try
                    {
                        #pragma warning disable CA1416 // Validate platform compatibility
                        if ((file.Attributes & FileAttributes.Directory) == 0)
                        {
                            // The file's ParentId is this folder's Id.
                            var fileStats = GetFileProperties(file, directory.folder.Id);
                            if (fileStats == null)
                            {
                                directory.folder.Errors++;
                                partialStats.Errors++;
                                continue;
                            }

                            #pragma warning restore CA1416 // Validate platform compatibility

                            // Files rejected by the filters are neither counted nor treated as
                            // errors.
                            if (!CheckFilters(fileStats.Name ?? string.Empty,
                                    fileStats.Size,
                                    fileStats.CreationDate,
                                    fileStats.LastModified))
                                continue;

                            #pragma warning disable CA1416 // Validate platform compatibility
                            // The filter check runs first, so only files that pass it can count as
                            // links.
                            if (fileStats.Attributes.HasFlag(FileAttributes.ReparsePoint))
                            {
                                directory.folder.Links++;
                                partialStats.Links++;
                                if (_options.IgnoreLinks)
                                {
                                    Log(translator.FormatString(113, fileStats.Name ?? string.Empty), LogType.Warning);
                                    continue;
                                }
                            }

                            #pragma warning restore CA1416 // Validate platform compatibility
                            // The file counts toward this folder and toward the global total
                            // immediately. Its parent folders receive it later, through the rollup
                            // after their recursion returns.
                            directory.folder.Files += 1;
                            partialStats.Files += 1;
                            directory.folder.Size += fileStats.Size;
                            partialStats.Size += fileStats.Size;
                            var extensionInfo = new ExtensionStats
                            {
                                Extension = fileStats.Extension,
                                Size = fileStats.Size
                            };

                            // The extension entry is added even when IgnoreFileStats keeps the
                            // file itself out of Files.
                            Extensions.Add(extensionInfo);
                            if (!_options.IgnoreFileStats)
                                Files.Add(fileStats);
                        }

                    }
                    catch (Exception ex)
                    {
                        Log(translator.FormatString(587, directory.folder.Name ?? string.Empty, ex.Message), LogType.Error);
                        continue;
                    }

                    if (sw.ElapsedMilliseconds > Constants.TransmissionInfoMs)
                    {
                        PartialStats.Writer.TryWrite((FolderStats)partialStats.Clone());
                        if (_options.LowPriority)
                        {
                            Thread.Sleep(Constants.SleepMs);
                        }
                        sw.Restart();
                    }
                }
        }

        // Added after both passes, so this FolderStats carries its final rolled-up totals.
        Directories.Add(directory.folder);

        // After the root folder's call, this snapshot holds the totals for the whole scan.
        FinalResult = (FolderStats)partialStats.Clone();
        directory.files = null;
    }

    /// <summary>
    /// Setting PauseResume releases a paused worker so Join can return. Join waits until the walk
    /// finishes or sees the token canceled. The bags and log are cleared on both paths, and
    /// disposedValue makes repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                sw.Stop();
                PauseResume.Set();
                workingThread?.Join();
                PauseResume.Dispose();
            }

            // Ensure resources are cleared.
            Directories.Clear();
            Files.Clear();
            Extensions.Clear();
            Logger.Clear();
            // Set so pollers stop waiting even if no worker ever ran.
            IsCompleted = true;
            disposedValue = true;
        }
    }

    private bool disposedValue;

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
