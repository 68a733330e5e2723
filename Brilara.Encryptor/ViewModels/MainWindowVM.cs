/*
 * Drives the main window. It holds the log text, progress, status and key list that the view binds
 * to, and it exposes commands that open dialogs through BrilaraDialogManager and act on their
 * results. An encryption or decryption run takes the dialog's sources and destination and counts
 * the files on a worker thread. It then walks each source, recursing into folders, and hands each
 * file to Crypto on a worker thread, with FileEncryptionCallback as the progress hook that reads
 * the shared cancel and Paused flags. The counters are reset at the start of every run and
 * summarised in the log at its end, while key management lists, copies, deletes or re-saves the
 * .prv and .pub files under the configured key storage.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Threading;
using Brilara.Common.Core.Elementals;
using Brilara.Common.Core.Lists;
using Brilara.Encryptor.Classes;
using Brilara.Encryptor.Cryptography;
using Brilara.Encryptor.Cryptography.Exceptions;
using Brilara.Encryptor.Enums;
using Brilara.Encryptor.EventArgs;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;

namespace Brilara.Encryptor.ViewModels;

/// <summary>
/// Main view model for the application window.
/// </summary>
public class MainWindowVM : CobViewModel
{
    /// <summary>
    /// Index of the tab shown in the window. Index 1 is the keys tab, and every key command's
    /// CanExecute tests for it.
    /// </summary>
    private int _selectedTab;
    private bool working;
    private int progressSingle;
    private int progressTotal;
    /// <summary>
    /// Starts with the same single line break that ClearLog writes, so a fresh log and a cleared
    /// log look the same.
    /// </summary>
    private string logText = "\r\n";
    /// <summary>
    /// Read-buffer size in bytes for symmetric runs. The 65536 here only holds until ApplySettings,
    /// called from the constructor, replaces it with the configured value.
    /// </summary>
    private int symmetricBufferSize = 65536;
    /// <summary>
    /// These two flags are also replaced from settings by ApplySettings. When set, the folder walks
    /// skip reparse-point folders and hidden files or folders, and log each skip.
    /// </summary>
    private bool ignoreJunctions = true;
    private bool ignoreHiddenFiles = true;
    private string currentFile = string.Empty;
    /// <summary>
    /// Run counters, reset at the start of each encryption or decryption. files counts attempts,
    /// positiveFiles counts successes and errors counts failures. totalFiles is the up-front count
    /// that ProgressTotal divides by.
    /// </summary>
    private long files;
    private long positiveFiles;
    private long errors;
    private long totalFiles;
    /// <summary>
    /// Last theme and palette applied. ApplySettings compares these with the settings, so
    /// ThemeOrPaletteChanged only fires when one of them differs.
    /// </summary>
    private UiTheme? theme;
    private UiThemePalette? palette;

    /// <summary>
    /// Taken from the run dialog. FileEncryptionCallback uses it to cancel a file whose destination
    /// already exists.
    /// </summary>
    private bool overwrite;
    /// <summary>
    /// Volatile because worker threads read it, in the counting pass and in FileEncryptionCallback,
    /// while the UI thread sets it from CancelOperationAsync. Each recursion level checks it
    /// between entries, so a run stops at the next check rather than mid-file.
    /// </summary>
    private volatile bool cancel;
    private bool paused;
    /// <summary>
    /// One-shot timer for the automatic update check. It is created only when AutoCheckUpdates is
    /// set.
    /// </summary>
    private Timer? timer;
    /// <summary>
    /// Language currently loaded into the translator. It starts empty, so the first ApplySettings
    /// loads the configured language whenever the configured value is not empty.
    /// </summary>
    private string language = string.Empty;
    /// <summary>
    /// Key storage path the key list was last loaded for. ShowOptionsAsync compares it with the
    /// settings to decide whether the keys must be reloaded.
    /// </summary>
    private string oldKeyStorage;
    private readonly Settings settings;
    private readonly Translator translator = Translator.Instance;

    /// <summary>
    /// Parent windows (needed for some behavior)
    /// </summary>
    public Window? Owner { get; set; }

    /// <summary>
    /// Title of the application
    /// </summary>
    public string Title { get; } = AssemblyCore.ApplicationName;

    /// <summary>
    /// True while the keys tab is shown
    /// </summary>
    public bool KeyTabSelected => SelectedTab == 1;

    /// <summary>
    /// Raised by ApplySettings with either the theme or the palette set and the other one null.
    /// Handlers can only attach after construction, so the call made from the constructor records
    /// the initial values without notifying anyone.
    /// </summary>
    public event EventHandler<ThemeOrPaletteChangedEventArgs>? ThemeOrPaletteChanged;

    /// <summary>
    /// Raised after every assignment to LogText, including clears.
    /// </summary>
    public event EventHandler? LogArrived;

    /// <summary>
    /// Gets the keys found
    /// </summary>
    public ObservableCollection<KeyToken> Keys { get; } = [];

    /// <summary>
    /// Gets the keys selected
    /// </summary>
    public ObservableCollection<KeyToken> SelectedKeys { get; } = [];

    /// <summary>
    /// Gets or sets the selected tab
    /// </summary>
    public int SelectedTab
    {
        get => _selectedTab;
        set
        {
            // The equality check keeps a repeated set from re-raising notifications and
            // re-querying the key commands.
            if (_selectedTab != value)
            {
                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
                // KeyTabSelected is computed from SelectedTab, so it needs its own notification
                // here. The key commands' CanExecute also tests the tab, hence the refresh.
                OnPropertyChanged(nameof(KeyTabSelected));
                RefreshKeyCommands();
            }
        }
    }

    /// <summary>
    /// Gets or sets the text in the log window
    /// </summary>
    public string LogText
    {
        get => logText;
        set
        {
            // Unlike the other setters there is no equality check: every assignment notifies and
            // raises LogArrived. LogAsync relies on this for each line it appends.
            logText = value;
            OnPropertyChanged(nameof(LogText));
            OnLogArrived();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the engine is working
    /// </summary>
    public bool Working
    {
        get => working;
        set
        {
            // Status depends on Working, and the four run commands plus Cancel test it in
            // CanExecute. All of them are refreshed together when a run starts or ends.
            if (working != value)
            {
                working = value;
                OnPropertyChanged(nameof(Working));
                OnPropertyChanged(nameof(Status));
                CmdCancel.OnRaiseCanExecuteChanged();
                CmdEncryptionAsymmetric.OnRaiseCanExecuteChanged();
                CmdEncryptionSymmetric.OnRaiseCanExecuteChanged();
                CmdDecryptionAsymmetric.OnRaiseCanExecuteChanged();
                CmdDecryptionSymmetric.OnRaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Gets or sets the progress of the current file [0..100]
    /// </summary>
    public int ProgressSingle
    {
        get => progressSingle;
        set
        {
            if (progressSingle != value)
            {
                progressSingle = value;
                OnPropertyChanged(nameof(ProgressSingle));
            }
        }
    }

    /// <summary>
    /// Gets or sets the the progress of total work [0..100]
    /// </summary>
    public int ProgressTotal
    {
        get => progressTotal;
        set
        {
            if (progressTotal != value)
            {
                progressTotal = value;
                OnPropertyChanged(nameof(ProgressTotal));
            }
        }
    }

    /// <summary>
    /// Gets the source file of the current encryption/decryption
    /// </summary>
    public string CurrentFile
    {
        get => currentFile;
        set
        {
            if (value != currentFile)
            {
                currentFile = value;
                OnPropertyChanged(nameof(CurrentFile));
            }
        }
    }

    /// <summary>
    /// Gets the status string
    /// </summary>
    public string Status
    {
        get
        {
            // Three states in priority order: not working, working but paused, and working. Paused
            // on its own does not change the text while idle.
            if (!Working)
                return translator[302];
            if (Paused)
                return translator[303];
            return translator[304];
        }
    }

    /// <summary>
    /// Binding indexer for translated strings looked up by key. Raising a change for "Item" makes
    /// bindings re-read every indexed string, which the constructor and ApplySettings do after
    /// loading a language.
    /// </summary>
    public string this[string key]
    {
        get => translator[key];
        private set => OnPropertyChanged("Item");
    }

    /// <summary>
    /// Gets or sets a value indicating whether we're paused
    /// </summary>
    public bool Paused
    {
        get => paused;
        set
        {
            if (paused != value)
            {
                // Pausing changes Status and the pause button caption as well, so both are
                // notified together with Paused.
                paused = value;
                OnPropertyChanged(nameof(Paused));
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(PauseContinueCaption));
            }
        }
    }

    /// <summary>
    /// Returns the caption that should appear in the pause/continue button / menu
    /// </summary>
    public string PauseContinueCaption => Paused ? translator[281] : translator[280];

    /// <summary>
    /// Command for showing the settings dialog
    /// </summary>
    public IAsyncCommand CmdOptions { get; }

    /// <summary>
    /// Create a new public key/private key pair
    /// </summary>
    public IAsyncCommand CmdCreateKeyPair { get; }

    /// <summary>
    /// Command for deleting selected private/public keys. It will ask the user for
    /// confirmation
    /// </summary>
    public IAsyncCommand CmdKeyDelete { get; }

    /// <summary>
    /// Copy selected keys to another place
    /// </summary>
    public IAsyncCommand CmdBackupSelected { get; }

    /// <summary>
    /// Copy all keys to another place
    /// </summary>
    public IAsyncCommand CmdBackupAll { get; }

    /// <summary>
    /// Command to clear the log window
    /// </summary>
    public IAsyncCommand CmdClearLog { get; }

    /// <summary>
    /// Command for changing the password of the selected private keys
    /// </summary>
    public IAsyncCommand CmdChangePassword { get; }

    /// <summary>
    /// Encrypt using symmetric key
    /// </summary>
    public IAsyncCommand CmdEncryptionSymmetric { get; }

    /// <summary>
    /// Encrypt using a public key and a private key
    /// </summary>
    public IAsyncCommand CmdEncryptionAsymmetric { get; }

    /// <summary>
    /// Decrypt using symmetric key
    /// </summary>
    public IAsyncCommand CmdDecryptionSymmetric { get; }

    /// <summary>
    /// Decrypt using asymmetric keys (public and private keys)
    /// </summary>
    public IAsyncCommand CmdDecryptionAsymmetric { get; }

    /// <summary>
    /// Command to show the about box
    /// </summary>
    public IAsyncCommand CmdAbout { get; }

    /// <summary>
    /// Command to show the readme.txt file
    /// </summary>
    public IAsyncCommand CmdReadme { get; private set; }

    /// <summary>
    /// Command to show license
    /// </summary>
    public IAsyncCommand CmdLicense { get; private set; }

    /// <summary>
    /// Command to check for updates
    /// </summary>
    public IAsyncCommand CmdUpdate { get; private set; }

    /// <summary>
    /// Command to show the web site
    /// </summary>
    public IAsyncCommand CmdWebSite { get; private set; }

    /// <summary>
    /// Command to show the support forum
    /// </summary>
    public IAsyncCommand CmdSupportForum { get; private set; }

    /// <summary>
    /// Command to show donations page
    /// </summary>
    public IAsyncCommand CmdDonations { get; private set; }

    /// <summary>
    /// Command to cancel work
    /// </summary>
    public IAsyncCommand CmdCancel { get; private set; }

    /// <summary>
    /// Command to pause (or continue) operation
    /// </summary>
    public ICommand CmdPause { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public MainWindowVM()
    {
        // Settings must be loaded before anything else here, because the key storage path,
        // language, theme and run options below all come from them.
        settings = new Settings();
        settings.LoadFromFile();
        // Recorded so ShowOptionsAsync can tell later whether the storage path changed.
        oldKeyStorage = settings.KeyStorage;
        // The default language is loaded first, so strings exist even when no language is
        // configured. ApplySettings then switches to the configured one if it differs.
        translator.LoadDefaultLanguage();
        OnPropertyChanged("Item");
        ApplySettings();
        // Only the folders are made here. The key list itself stays empty until LoadKeysAsync is
        // called.
        EnsureKeyDirectory();

        CmdOptions = new CobRelayCommandAsync(ShowOptionsAsync);
        CmdCreateKeyPair = new CobRelayCommandAsync(CreateKeyPairAsync);
        // Key commands are enabled only on the keys tab (index 1). Those acting on a selection
        // also need at least one selected key. RefreshKeyCommands re-queries them when either
        // condition changes.
        CmdKeyDelete = new CobRelayCommandAsync(DeleteKeysAsync, _ => SelectedTab == 1 && SelectedKeys.Count > 0);
        CmdBackupSelected =
            new CobRelayCommandAsync(BackupSelectedKeys, _ => SelectedTab == 1 && SelectedKeys.Count > 0);
        CmdBackupAll = new CobRelayCommandAsync(BackupAllKeys, _ => SelectedTab == 1);
        CmdClearLog = new CobRelayCommandAsync(ClearLogAsync);
        CmdChangePassword =
            new CobRelayCommandAsync(ChangePasswordAsync, _ => SelectedTab == 1 && SelectedKeys.Count > 0);
        // The same two methods serve both key kinds. The bool passed in picks symmetric (true) or
        // asymmetric (false). All four commands are disabled while a run is in progress.
        CmdEncryptionSymmetric = new CobRelayCommandAsync(_ => EncryptAsync(true), _ => !Working);
        CmdEncryptionAsymmetric = new CobRelayCommandAsync(_ => EncryptAsync(false), _ => !Working);
        CmdDecryptionSymmetric = new CobRelayCommandAsync(_ => DecryptAsync(true), _ => !Working);
        CmdDecryptionAsymmetric = new CobRelayCommandAsync(_ => DecryptAsync(false), _ => !Working);
        CmdAbout = new CobRelayCommandAsync(ShowAboutBoxAsync);
        // Both text files are looked up in the application folder and shown in the reader dialog.
        CmdReadme = new CobRelayCommandAsync(_ => ShowTextFile(Path.Combine(ElementalPaths.PathApplication, "Readme.txt")));
        CmdLicense =
            new CobRelayCommandAsync(_ => ShowTextFile(Path.Combine(ElementalPaths.PathApplication, "License.txt")));
        CmdUpdate = new CobRelayCommandAsync(CheckForUpdatesAsync);
        CmdWebSite = new CobRelayCommandAsync(_ => ShowSiteAsync(AboutWindowVM.WebSite));
        CmdSupportForum =
            new CobRelayCommandAsync(_ => ShowSiteAsync("https://forum.vendor.example"));
        CmdDonations = new CobRelayCommandAsync(_ => ShowSiteAsync("https://www.vendor.example/donations.html"));
        // Cancel is enabled only while a run is in progress. The Working setter refreshes it.
        CmdCancel = new CobRelayCommandAsync(CancelOperationAsync, _ => Working);
        // Plain toggle with no CanExecute. The new value reaches the crypto code at the next
        // FileEncryptionCallback call, not immediately.
        CmdPause = new CobRelayCommand(_ => { Paused = !Paused; });
        // Selecting or unselecting keys changes the CanExecute of the selection-based commands.
        SelectedKeys.CollectionChanged += (_, _) => RefreshKeyCommands();
        if (settings.AutoCheckUpdates)
        {
            // Fires once, 500 ms after construction, because the period is Timeout.Infinite.
            timer = new Timer(TimerCallback, null, 500, Timeout.Infinite);
        }
    }

    /// <summary>
    /// The key commands depend on the tab and on the selected keys
    /// </summary>
    private void RefreshKeyCommands()
    {
        // The null checks make the call harmless if it happens before the constructor has assigned
        // the commands.
        CmdKeyDelete?.RaiseCanExecuteChanged();
        CmdBackupSelected?.RaiseCanExecuteChanged();
        CmdBackupAll?.RaiseCanExecuteChanged();
        CmdChangePassword?.RaiseCanExecuteChanged();
    }

    private async Task CancelOperationAsync(object? arg)
    {
        // Asks for confirmation first. Only a Yes sets the flag, and the run then stops at its
        // next check of cancel.
        var r = await BrilaraDialogManager.ExecuteDialogAsync(
            "MessageDialogDialog",
            AssemblyCore.ApplicationName,
            translator[289],
            translator[52],
            translator[53]).ConfigureAwait(true);

        if (r!.Result == CobDialogResult.Yes)
            cancel = true;
    }

    private async Task ShowSiteAsync(object? site)
    {
        if (site != null)
        {
            // Opening a link needs the launcher of the owner window's top level. With no top level
            // found, nothing happens.
            if (TopLevel.GetTopLevel(Owner!) is {} topLevel)
            {
                await topLevel.Launcher.LaunchUriAsync(new Uri((string)site)).ConfigureAwait(true);
            }
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread from the one-shot timer. The check goes ahead only when no
    /// earlier check is recorded or the last one is more than seven days old. Otherwise the timer
    /// is left for Dispose to release.
    /// </summary>
    private async void TimerCallback(object? _)
    {
        // Once per week
        var lastUpdate = UpdateFlag.GetLastUpdate();
        if (!lastUpdate.HasValue || (DateTime.Now - lastUpdate.Value).TotalDays > 7)
        {
            // LogText raises change notifications, so the log is written on the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() => LogAsync(translator[269], false)).ConfigureAwait(true);
            // The network check runs off the UI thread, and only the logging is marshalled back.
            var updater = new UpdateChecker();
            var r = await updater.CheckForUpdates().ConfigureAwait(true);
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                // A null result and a failed result both log as errors; the failure uses its own
                // message when it has one. A successful check logs either the new version number
                // or the up-to-date text.
                if (r is not null)
                {
                    if (r.Result)
                        await LogAsync(r.NewVersionFound ? translator.FormatString(278, r.Version ?? string.Empty) : translator[277], false).ConfigureAwait(true);
                    else
                        await LogAsync(r.ErrorMessage ?? translator[273], true).ConfigureAwait(true);
                }
                else
                {
                    await LogAsync(translator[273], true).ConfigureAwait(true);
                }

                // Disposed on the UI thread after logging. This is safe because the timer never
                // fires again, and Dispose then finds the field null.
                timer?.Dispose();
                timer = null;
            }).ConfigureAwait(true);
        }
    }

    private async Task CheckForUpdatesAsync(object? arg)
    {
        await BrilaraDialogManager.ExecuteDialogAsync("UpdateDialog", true).ConfigureAwait(true);
    }

    private static async Task ShowTextFile(object? fileName)
    {
        if (fileName != null)
        {
            await BrilaraDialogManager.ExecuteDialogAsync("ReaderDialog", fileName).ConfigureAwait(true);
        }
    }

    private static async Task ShowAboutBoxAsync(object? arg)
    {
        await BrilaraDialogManager.ExecuteDialogAsync("AboutDialog").ConfigureAwait(true);
    }

    private async Task DecryptAsync(object? arg)
    {
        // The command passes a boxed bool. A null argument falls back to symmetric.
        bool symmetric = (bool?)arg ?? true;
        var r = await BrilaraDialogManager.ExecuteDialogAsync("DecryptionDialog", symmetric).ConfigureAwait(true);
        // Only an OK with output starts a run. Cancelling the dialog changes nothing, not even the
        // counters or the log.
        if (r is { Result: CobDialogResult.OK, Output: not null })
        {
            files = 0L;
            positiveFiles = 0L;
            errors = 0L;
            totalFiles = 0L;
            overwrite = false;
            ClearLog();
            CobStringList sources = new CobStringList();
            string destination = string.Empty;
            string privateKey = string.Empty;
            string publicKey = string.Empty;
            string password = string.Empty;
            // The output layout depends on the mode. Symmetric gives sources, destination,
            // password and overwrite; asymmetric gives sources, destination, public key, private
            // key and overwrite. Sources arrive as one comma-separated string, which CommaText
            // splits.
            if (symmetric)
            {
                sources.CommaText = (string)r.Output[0]!;
                destination = (string)r.Output[1]!;
                password = (string)r.Output[2]!;
                overwrite = (bool)r.Output[3]!;
            }
            else
            {
                sources.CommaText = (string)r.Output[0]!;
                destination = (string)r.Output[1]!;
                publicKey = (string)r.Output[2]!;
                privateKey = (string)r.Output[3]!;
                overwrite = (bool)r.Output[4]!;
            }


            // A destination that cannot be created ends the run before Working is set. Only that
            // error is logged, with no summary.
            if (!Directory.Exists(destination))
                try
                {
                    Directory.CreateDirectory(destination);
                }
                catch (Exception ex)
                {
                    errors++;
                    await LogAsync(translator.FormatString(290, ex.Message), true).ConfigureAwait(true);
                    return;
                }

            // Any exception from the run is held here, so the state reset and summary below always
            // happen. It is then rethrown afterwards with its original stack trace.
            Exception? error = null;
            try
            {
                Working = true;
                Paused = false;
                cancel = false;
                CurrentFile = string.Empty;
                await LogAsync(translator[293], false).ConfigureAwait(true);
                // Counting runs on a worker thread before any file is touched, so totalFiles is
                // known before the overall progress bar starts moving.
                await Task.Run(() => CountFiles(sources)).ConfigureAwait(true);
                await LogAsync(translator[294], false).ConfigureAwait(true);
                await LogAsync(translator[overwrite ? 311 : 310], false).ConfigureAwait(true);
                object[] keyArgs;
                // Key arguments travel as an object array. Symmetric holds the password at index
                // 0; asymmetric holds the public key at 0 and the private key at 1, matching the
                // casts in DecryptFileAsync.
                if (symmetric)
                    keyArgs = [password];
                else
                    keyArgs = [publicKey, privateKey];
                foreach (string s in sources)
                {
                    // A file source goes straight into destination with its last extension
                    // removed: report.pdf.enc becomes destination\report.pdf. Any other source is
                    // treated as a folder whose contents are written directly into destination,
                    // not into a subfolder named after it.
                    if (File.Exists(s))
                    {
                        string d = Path.Combine(destination, Path.ChangeExtension(Path.GetFileName(s), null));
                        await LogAsync(translator.FormatString(325, s), false).ConfigureAwait(true);
                        await DecryptFileAsync(s, d, symmetric, keyArgs).ConfigureAwait(true);
                    }
                    else
                    {
                        await LogAsync(translator.FormatString(326, s), false).ConfigureAwait(true);
                        await DecryptDirectoryAsync(s, destination, symmetric, keyArgs)
                            .ConfigureAwait(true);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Reset after the run whether it finished, was cancelled or threw, so the commands
            // become usable again.
            Working = false;
            Paused = false;
            cancel = false;
            CurrentFile = string.Empty;
            await LogAsync(translator[297], false).ConfigureAwait(true);
            await LogAsync(translator.FormatString(327, files.ToString(CultureInfo.InvariantCulture),
                positiveFiles.ToString(CultureInfo.InvariantCulture)), false).ConfigureAwait(true);
            // The error count line is added only when at least one file or folder failed.
            if (errors > 0)
            {
                await LogAsync(translator.FormatString(307, errors.ToString(CultureInfo.InvariantCulture)), false)
                    .ConfigureAwait(true);
            }

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// Runs on a worker thread. A file source counts as one, and a folder source is counted
    /// recursively. A source that is neither adds nothing.
    /// </summary>
    private void CountFiles(IEnumerable<string> sources)
    {
        foreach (string s in sources)
        {
            if (File.Exists(s))
                totalFiles++;
            else if (Directory.Exists(s))
                CountDirectory(s);
        }
    }

    /// <summary>
    /// Counts every file in the tree, including hidden files and files under reparse-point folders
    /// that the walk may later skip, so the total can exceed the files actually attempted. A folder
    /// that cannot be enumerated adds nothing and logs nothing. The cancel checks let a long count
    /// stop early.
    /// </summary>
    private void CountDirectory(string directory)
    {
        if (cancel)
            return;
        try
        {
            foreach (string s in Directory.EnumerateDirectories(directory, "*", SearchOption.TopDirectoryOnly))
            {
                CountDirectory(s);
                if (cancel)
                    return;
            }

            if (cancel)
                return;
            var files = Directory.EnumerateFiles(directory, "*", SearchOption.TopDirectoryOnly);
            totalFiles += files.Count();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Handles one folder level. It creates the matching destination folder, recurses into
    /// subfolders first, then decrypts the files. Each child folder maps to destination\name, so
    /// the tree shape is kept.
    /// </summary>
    private async Task DecryptDirectoryAsync(string source, string destination, bool symmetric, object?[] param)
    {
        if (cancel)
            return;
        // A destination folder that cannot be created counts as one error and skips this whole
        // subtree.
        if (!Directory.Exists(destination))
        {
            try
            {
                Directory.CreateDirectory(destination);
            }
            catch (Exception ex)
            {
                errors++;
                await LogAsync(translator.FormatString(290, ex.Message), true).ConfigureAwait(true);
                return;
            }
        }

        IEnumerable<FileSystemInfo> entries;
        try
        {
            // EnumerateFileSystemInfos is lazy, and each of the two loops below enumerates it
            // afresh. The folder is therefore read twice: once for subfolders and once for files.
            var dirInfo = new DirectoryInfo(source);
            entries = dirInfo.EnumerateFileSystemInfos("*", SearchOption.TopDirectoryOnly);
        }
        catch (Exception ex)
        {
            await LogAsync(translator.FormatString(291, source, ex.Message), true).ConfigureAwait(true);
            return;
        }

        foreach (FileSystemInfo file in entries)
        {
            if (cancel)
                return;
            if (file.Attributes.HasFlag(FileAttributes.Directory))
            {
                // Reparse-point folders are skipped when ignoreJunctions is set, and hidden
                // folders when ignoreHiddenFiles is set. A folder that is both is logged as a
                // reparse point.
                if (ignoreJunctions && file.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    await LogAsync(translator.FormatString(300, file.FullName), false);
                else if (ignoreHiddenFiles && file.Attributes.HasFlag(FileAttributes.Hidden))
                    await LogAsync(translator.FormatString(333, file.FullName), false);
                else
                    await DecryptDirectoryAsync(file.FullName, Path.Combine(destination, file.Name), symmetric, param)
                        .ConfigureAwait(true);
            }
        }

        if (cancel)
            return;
        foreach (FileSystemInfo file in entries)
        {
            if (cancel)
                return;
            // Files only get the hidden check, and the destination name drops the last extension.
            if (!file.Attributes.HasFlag(FileAttributes.Directory))
            {
                if (ignoreHiddenFiles && file.Attributes.HasFlag(FileAttributes.Hidden))
                    await LogAsync(translator.FormatString(334, file.FullName), false);
                else
                    await DecryptFileAsync(file.FullName,
                        Path.Combine(destination, Path.ChangeExtension(file.Name, null)), symmetric, param).ConfigureAwait(true);
            }
        }
    }

    /// <summary>
    /// Progress hook handed to Crypto and called on the worker thread. At FileBegins it only
    /// decides about overwriting: an existing destination sets Cancel unless overwrite was chosen.
    /// Every other call copies the pause and cancel flags into the status, then updates progress on
    /// the UI thread.
    /// </summary>
    private void FileEncryptionCallback(ActionClass status)
    {
        if (status.Status == ActionOperation.FileBegins)
        {
            if (status.FileExists)
                status.Cancel = !overwrite;
        }
        else
        {
            status.IsPaused = Paused;
            status.Cancel = cancel;
            // Invoke rather than InvokeAsync, so the worker thread waits until the UI thread has
            // applied the new values.
            Dispatcher.UIThread.Invoke(() =>
            {
                CurrentFile = status.Source;
                // files already includes the current file, because the per-file methods increment
                // it before starting. The 3rd of 12 files gives 3 / 12 * 100 = 25. A zero total
                // shows 0 instead of dividing by zero.
                if (totalFiles != 0)
                    ProgressTotal = (int)(files / (double)totalFiles * 100);
                else
                    ProgressTotal = 0;
                // Per-file percentage from bytes done over file size: 32768 of 131072 bytes gives
                // 25. An empty file shows 0.
                if (status.Size != 0)
                    ProgressSingle = (int)(status.Progress / (double)status.Size * 100);
                else
                    ProgressSingle = 0;
            });
        }
    }

    /// <summary>
    /// Decrypts one file on a worker thread and records the outcome. A true result counts as a
    /// success. A false result or any exception counts as an error and is logged with source and
    /// destination.
    /// </summary>
    private async Task DecryptFileAsync(string source, string destination, bool symmetric, object?[] param)
    {
        files++;
        try
        {
            bool result;
            if (symmetric)
            {
                // param[0] is the password, as built in DecryptAsync.
                result = await Task.Run(() => Crypto.DecryptSymmetric(source, destination, (string)param[0]!, symmetricBufferSize, FileEncryptionCallback)).ConfigureAwait(true);
            }
            else
            {
                // param[0] is the public key and param[1] the private key, in that order.
                result = await Task.Run(() => Crypto.DecryptAsymmetric(source, destination, (string)param[0]!,
                    (string)param[1]!, FileEncryptionCallback)).ConfigureAwait(true);
            }

            if (result)
                positiveFiles++;
            else
            {
                errors++;
                await LogAsync(translator.FormatString(330, source, destination), true).ConfigureAwait(true);
            }
        }
        catch (CryptoException ex)
        {
            // Maps the CryptoException error code to a message number; any code not listed gets
            // the same message as 105. Code 108 has a case here but none in EncryptFileAsync,
            // where it falls to the default.
            string s = string.Empty;
            switch (ex.ErrorCode)
            {
                case 108:
                    s = translator[328];
                    break;
                case 102:
                    s = translator[315];
                    break;
                case 106:
                    s = translator[319];
                    break;
                case 107:
                    s = translator[320];
                    break;
                case 100:
                    s = translator[313];
                    break;
                case 101:
                    s = translator[314];
                    break;
                case 103:
                    s = translator[316];
                    break;
                case 104:
                    s = translator[317];
                    break;
                case 105:
                    s = translator[318];
                    break;
                default:
                    s = translator[318];
                    break;
            }

            errors++;
            await LogAsync(translator.FormatString(329, source, destination, s), true).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Any other exception logs its own message in the same format as the crypto errors.
            errors++;
            await LogAsync(translator.FormatString(329, source, destination, ex.Message), true).ConfigureAwait(true);
        }
    }

    private async Task EncryptAsync(object? arg)
    {
        // The command passes a boxed bool, and a null argument falls back to symmetric.
        bool symmetric = (bool?)arg ?? true;

        var r = await BrilaraDialogManager.ExecuteDialogAsync("EncryptionDialog", symmetric).ConfigureAwait(true);
        // Only an OK with output starts a run. A cancelled dialog leaves the counters and log as
        // they were.
        if (r is { Result: CobDialogResult.OK, Output: not null })
        {
            files = 0L;
            positiveFiles = 0L;
            errors = 0L;
            totalFiles = 0L;
            overwrite = false;
            ClearLog();
            CobStringList sources = new CobStringList();
            string destination = string.Empty;
            SymmetricKeySize keySize = SymmetricKeySize.Aes256;
            string password = string.Empty;
            string privateKey = string.Empty;
            // Symmetric output gives sources, destination, key size, password and overwrite.
            // Asymmetric output gives sources, destination, private key and overwrite, so only one
            // key file is passed on in that mode.
            if (symmetric)
            {
                sources.CommaText = (string)r.Output[0]!;
                destination = (string)r.Output[1]!;
                keySize = (SymmetricKeySize)r.Output[2]!;
                password = (string)r.Output[3]!;
                overwrite = (bool)r.Output[4]!;
            }
            else
            {
                sources.CommaText = (string)r.Output[0]!;
                destination = (string)r.Output[1]!;
                privateKey = (string)r.Output[2]!;
                overwrite = (bool)r.Output[3]!;
            }


            // A destination that cannot be created ends the run before Working is set, with only
            // the error logged.
            if (!Directory.Exists(destination))
                try
                {
                    Directory.CreateDirectory(destination);
                }
                catch (Exception ex)
                {
                    errors++;
                    await LogAsync(translator.FormatString(290, ex.Message), true).ConfigureAwait(true);
                    return;
                }

            // Any exception from the run is held so the reset and summary below always run, then
            // rethrown with its original stack trace.
            Exception? error = null;
            try
            {
                Working = true;
                Paused = false;
                cancel = false;
                CurrentFile = string.Empty;
                await LogAsync(translator[293], false).ConfigureAwait(true);
                // Counting on a worker thread sets totalFiles before any file is encrypted.
                await Task.Run(() => CountFiles(sources)).ConfigureAwait(true);
                await LogAsync(translator[294], false).ConfigureAwait(true);
                await LogAsync(translator[overwrite ? 311 : 310], false).ConfigureAwait(true);
                object?[] keyArgs;
                // Symmetric holds the key size at index 0 and the password at 1; asymmetric holds
                // only the private key at 0. These match the casts in EncryptFileAsync.
                if (symmetric)
                    keyArgs = [keySize, password];
                else
                    keyArgs = [privateKey];
                foreach (string s in sources)
                {
                    // A file source gets .enc appended to its full name, so report.pdf becomes
                    // destination\report.pdf.enc. A folder source writes its contents directly
                    // into destination.
                    if (File.Exists(s))
                    {
                        string d = Path.Combine(destination, Path.GetFileName(s) + ".enc");
                        await LogAsync(translator.FormatString(295, s), false).ConfigureAwait(true);
                        await EncryptFileAsync(s, d, symmetric, keyArgs).ConfigureAwait(true);
                    }
                    else
                    {
                        await LogAsync(translator.FormatString(296, s), false).ConfigureAwait(true);
                        await EncryptDirectoryAsync(s, destination, symmetric, keyArgs)
                            .ConfigureAwait(true);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Reset after the run whether it finished, was cancelled or threw.
            Working = false;
            Paused = false;
            cancel = false;
            CurrentFile = string.Empty;
            await LogAsync(translator[297], false).ConfigureAwait(true);
            await LogAsync(translator.FormatString(301, files.ToString(CultureInfo.InvariantCulture),
                positiveFiles.ToString(CultureInfo.InvariantCulture)), false).ConfigureAwait(true);
            // The error count line is added only when something failed.
            if (errors > 0)
            {
                await LogAsync(translator.FormatString(307, errors.ToString(CultureInfo.InvariantCulture)), false)
                    .ConfigureAwait(true);
            }

            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// Same walk as DecryptDirectoryAsync: it makes the destination folder, recurses into
    /// subfolders first, then encrypts the files, keeping the tree shape.
    /// </summary>
    private async Task EncryptDirectoryAsync(string source, string destination, bool symmetric, object?[] param)
    {
        if (cancel)
            return;
        // A destination folder that cannot be created counts as one error and skips this subtree.
        if (!Directory.Exists(destination))
        {
            try
            {
                Directory.CreateDirectory(destination);
            }
            catch (Exception ex)
            {
                errors++;
                await LogAsync(translator.FormatString(290, ex.Message), true).ConfigureAwait(true);
                return;
            }
        }

        IEnumerable<FileSystemInfo> entries;
        try
        {
            var dirInfo = new DirectoryInfo(source);
            // Lazy enumeration, read once by each loop below.
            entries = dirInfo.EnumerateFileSystemInfos("*", SearchOption.TopDirectoryOnly);
        }
        catch (Exception ex)
        {
            await LogAsync(translator.FormatString(291, source, ex.Message), true).ConfigureAwait(true);
            return;
        }

        foreach (FileSystemInfo file in entries)
        {
            if (cancel)
                return;
            if (file.Attributes.HasFlag(FileAttributes.Directory))
            {
                // Reparse-point folders are skipped when ignoreJunctions is set, hidden folders
                // when ignoreHiddenFiles is set.
                if (ignoreJunctions && file.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    await LogAsync(translator.FormatString(300, file.FullName), false);
                else if (ignoreHiddenFiles && file.Attributes.HasFlag(FileAttributes.Hidden))
                    await LogAsync(translator.FormatString(333, file.FullName), false);
                else
                    await EncryptDirectoryAsync(file.FullName, Path.Combine(destination, file.Name), symmetric, param)
                        .ConfigureAwait(true);
            }
        }

        if (cancel)
            return;
        foreach (FileSystemInfo file in entries)
        {
            if (cancel)
                return;
            if (!file.Attributes.HasFlag(FileAttributes.Directory))
            {
                // Hidden files are skipped when ignoreHiddenFiles is set. Other files get .enc
                // appended to their name.
                if (ignoreHiddenFiles && file.Attributes.HasFlag(FileAttributes.Hidden))
                    await LogAsync(translator.FormatString(334, file.FullName), false);
                else
                    await EncryptFileAsync(file.FullName,
                        Path.Combine(destination, string.Concat(file.Name, ".enc")), symmetric, param).ConfigureAwait(true);
            }
        }
    }

    /// <summary>
    /// Encrypts one file on a worker thread. A true result counts as a success. A false result or
    /// any exception counts as an error and is logged with source and destination.
    /// </summary>
    private async Task EncryptFileAsync(string source, string destination, bool symmetric, object?[] param)
    {
        files++;
        try
        {
            bool result;
            if (symmetric)
            {
                // param[0] is the key size and param[1] the password, as built in EncryptAsync.
                result = await Task.Run(() => Crypto.EncryptSymmetric(source, destination,
                    (SymmetricKeySize)param[0]!,
                    (string)param[1]!, symmetricBufferSize, FileEncryptionCallback)).ConfigureAwait(true);
            }
            else
            {
                // param[0] is the private key file.
                result = await Task.Run(() => Crypto.EncryptAsymmetric(source, destination, (string)param[0]!,
                    FileEncryptionCallback)).ConfigureAwait(true);
            }

            if (result)
                positiveFiles++;
            else
            {
                errors++;
                await LogAsync(translator.FormatString(312, source, destination), true).ConfigureAwait(true);
            }
        }
        catch (CryptoException ex)
        {
            string s = string.Empty;
            // Maps the error code to a message number. Unlisted codes, including 108, share the
            // message used for 105.
            switch (ex.ErrorCode)
            {
                case 100:
                    s = translator[313];
                    break;
                case 101:
                    s = translator[314];
                    break;
                case 102:
                    s = translator[315];
                    break;
                case 106:
                    s = translator[319];
                    break;
                case 107:
                    s = translator[320];
                    break;
                case 103:
                    s = translator[316];
                    break;
                case 104:
                    s = translator[317];
                    break;
                case 105:
                    s = translator[318];
                    break;
                default:
                    s = translator[318];
                    break;
            }

            errors++;
            await LogAsync(translator.FormatString(292, source, destination, s), true).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Any other exception logs its own message in the same format.
            errors++;
            await LogAsync(translator.FormatString(292, source, destination, ex.Message), true).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Blank or whitespace-only entries are turned into null before being passed on. Public keys in
    /// the selection are logged and skipped. Each private key is handled on its own, so one failure
    /// does not stop the rest.
    /// </summary>
    private async Task ChangePasswordAsync(object? arg)
    {
        var r = await BrilaraDialogManager.ExecuteDialogAsync("ChangePasswordDialog").ConfigureAwait(true);
        if (r is { Result: CobDialogResult.OK })
        {
            string? oldPassword = (string)r.Output[0]!;
            string? newPassword = (string)r.Output[1]!;
            if (string.IsNullOrWhiteSpace(oldPassword))
                oldPassword = null;
            if (string.IsNullOrWhiteSpace(newPassword))
                newPassword = null;
            foreach (KeyToken t in SelectedKeys)
            {
                if (!t.IsPrivate)
                {
                    await LogAsync(translator.FormatString(192, t.KeyName), true).ConfigureAwait(true);
                    continue;
                }

                await ChangePrivatePassword(t.FullName, t.KeyName, oldPassword, newPassword).ConfigureAwait(true);
            }
        }
    }

    /// <summary>
    /// Re-saves one private key under a new password. It loads the key with the old password,
    /// reports a load failure by kind, then writes the key again with the new password.
    /// </summary>
    private async Task ChangePrivatePassword(string privateKey, string shortName, string? oldPassword,
        string? newPassword)
    {
        await LogAsync(translator.FormatString(193, shortName), false).ConfigureAwait(true);

        // failure records which catch ran: 1 for CryptographicException and 2 for anything else.
        // The logging, which awaits, happens after the try block.
        int failure = 0;
        byte[]? keyRaw = null;
        bool loadedPassword;
        int? rounds = null;
        object? loadError = null;
        try
        {
            // rounds comes back from loading and is passed to SaveKey, so the re-saved key keeps
            // the same value.
            keyRaw = Crypto.LoadKey(privateKey, oldPassword, out loadedPassword, out rounds);
        }
        catch (CryptographicException ex)
        {
            loadError = ex;
            failure = 1;
        }
        catch (Exception ex)
        {
            loadError = ex;
            failure = 2;
        }

        switch (failure)
        {
            case 1:
                var cex = (CryptographicException)loadError!;
                string error = string.Empty;
                // Selects the message by the exception's HResult; values outside 100 to 104 share
                // the message used for 105.
                switch (cex.HResult)
                {
                    case 100:
                        error = translator[194];
                        break;
                    case 101:
                        error = translator[195];
                        break;
                    case 102:
                        error = translator[196];
                        break;
                    case 103:
                        error = translator[197];
                        break;
                    case 104:
                        error = translator[198];
                        break;
                    case 105:
                        error = translator[199];
                        break;
                    default:
                        error = translator[199];
                        break;
                }

                await LogAsync(translator.FormatString(200, error), true).ConfigureAwait(true);
                return;
            case 2:
                var oex = (Exception)loadError!;
                await LogAsync(translator.FormatString(201, shortName, oex.Message), true).ConfigureAwait(true);
                return;

            default:
                break;
        }

        // A load that neither threw nor returned data is logged as its own case.
        if (keyRaw == null)
        {
            await LogAsync(translator.FormatString(202, shortName), true).ConfigureAwait(true);
            return;
        }

        try
        {
            // The new key is written to a temporary sibling whose extension is a fresh GUID, so
            // work.prv becomes work.<guid>. It is copied over the original only after SaveKey has
            // finished. A failed save therefore leaves the original key file untouched.
            string newName = Guid.NewGuid().ToString();
            string newPath = Path.ChangeExtension(privateKey, newName);
            Crypto.SaveKey(true, newPath, keyRaw, newPassword, rounds);
            File.Copy(newPath, privateKey, true);
            if (File.Exists(newPath))
                File.Delete(newPath);
            await LogAsync(translator.FormatString(204, shortName), false).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await LogAsync(translator.FormatString(203, shortName, ex.Message), true).ConfigureAwait(true);
        }
    }

    private async Task ClearLogAsync(object? args)
    {
        var r = await BrilaraDialogManager.ExecuteDialogAsync("MessageDialogDialog", AssemblyCore.ApplicationName,
            translator[174], translator[52], translator[53]).ConfigureAwait(true);
        // The log is cleared only after a Yes.
        if (r is { Result: CobDialogResult.Yes })
            ClearLog();
    }

    private void OnLogArrived()
    {
        LogArrived?.Invoke(this, System.EventArgs.Empty);
    }

    private void ClearLog()
    {
        // Goes through the setter, so listeners see a change and LogArrived fires.
        LogText = "\r\n";
    }

    /// <summary>
    /// Each line waits 50 ms first. It is then prefixed with ERR or three spaces so messages line
    /// up, giving "ERR text" or "    text". Appending goes through the LogText setter, so every
    /// line raises PropertyChanged and LogArrived.
    /// </summary>
    private async Task LogAsync(string message, bool error)
    {
        await Task.Delay(50).ConfigureAwait(true);
        string s = string.Format(CultureInfo.CurrentCulture, "{0} {1}", error ? "ERR" : "   ", message);
        LogText += s + "\r\n";
    }

    private async Task BackupSelectedKeys(object? arg)
    {
        await BackupKeys(false).ConfigureAwait(true);
    }

    private async Task BackupAllKeys(object? arg)
    {
        await BackupKeys(true).ConfigureAwait(true);
    }

    private async Task BackupKeys(bool all)
    {
        // Works on the live collection, either the full list or the current selection.
        var keys = all ? Keys : SelectedKeys;
        string[]? folders = await BrilaraDialogManager.SelectFolderDialogAsync(translator[168]).ConfigureAwait(true);
        int gotten = 0;
        // Only the first chosen folder is used. If none is chosen, nothing is copied and the log
        // still reports 0.
        if (folders is { Length: > 0 })
        {
            foreach (KeyToken t in keys)
            {
                string s = Path.Combine(folders[0], Path.GetFileName(t.FullName));
                // An existing file with the same name is replaced only after a Yes. Any other
                // answer skips that key, and it is not counted.
                if (File.Exists(s))
                {
                    CobOutputResult? result = await BrilaraDialogManager.ExecuteDialogAsync("MessageDialogDialog",
                            AssemblyCore.ApplicationName, translator.FormatString(171, s), translator[52], translator[53]).ConfigureAwait(true);
                    if (result is not {Result: CobDialogResult.Yes})
                    {
                        continue;
                    }
                }


                try
                {
                    // The count includes only keys that were actually copied; a failed copy is
                    // logged with its reason.
                    File.Copy(t.FullName, s, true);
                    gotten++;
                }
                catch (Exception ex)
                {
                    await LogAsync(translator.FormatString(169, t.FullName, ex.Message), true).ConfigureAwait(true);
                }
            }
        }

        await LogAsync(translator.FormatString(170, gotten.ToString(CultureInfo.CurrentCulture)), false)
            .ConfigureAwait(true);
    }

    private async Task DeleteKeysAsync(object? arg)
    {
        var r = await BrilaraDialogManager.ExecuteDialogAsync("MessageDialogDialog", AssemblyCore.ApplicationName,
            translator[165], translator[52], translator[53]).ConfigureAwait(true);
        if (r is { Result: CobDialogResult.Yes })
        {
            int gotten = 0;
            // Each delete is tried on its own. Failures are logged and left out of the count.
            foreach (KeyToken t in SelectedKeys)
                try
                {
                    File.Delete(t.FullName);
                    gotten++;
                }
                catch (Exception ex)
                {
                    await LogAsync(translator.FormatString(172, t.FullName, ex.Message), true).ConfigureAwait(true);
                }

            await LogAsync(translator.FormatString(175, gotten.ToString(CultureInfo.CurrentCulture)), false)
                .ConfigureAwait(true);
            // Reloading clears both Keys and SelectedKeys, which also disables the selection
            // commands again.
            await LoadKeysAsync().ConfigureAwait(true);
        }
    }

    private async Task CreateKeyPairAsync(object? arg)
    {
        // The dialog receives the key storage path. After OK the list is reloaded and the keys tab
        // is shown.
        var r = await BrilaraDialogManager
            .ExecuteDialogAsync("CreateKeyPairDialog", settings.KeyStorage)
            .ConfigureAwait(true);

        if (r is { Result: CobDialogResult.OK })
        {
            await LoadKeysAsync().ConfigureAwait(true);
            SelectedTab = 1;
        }
    }

    /// <summary>
    /// Load the keys from the key store. Removes all the keys already loaded and repopulates the
    /// list with the found keys
    /// </summary>
    public async Task LoadKeysAsync()
    {
        // Clearing SelectedKeys raises CollectionChanged, so the selection-based commands are
        // refreshed as well.
        Keys.Clear();
        SelectedKeys.Clear();
        var prPath = Path.Combine(settings.KeyStorage, "Private");
        var puPath = Path.Combine(settings.KeyStorage, "Public");
        try
        {
            // A new key folder has no Private or Public subfolder yet, so they are made first.
            EnsureKeyDirectory();
            // Runs off the UI thread; a subfolder that can't be made or read throws, is logged as
            // 173 and leaves the list empty.
            IEnumerable<KeyToken>? found = await Task.Run(() => LoadKeys(prPath, puPath)).ConfigureAwait(true);
            if (found != null)
            {
                foreach (KeyToken t in found)
                    Keys.Add(t);
            }
        }
        catch (Exception ex)
        {
            await LogAsync(translator.FormatString(173, ex.Message), true).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Lists *.prv in the private folder and *.pub in the public folder. Public keys come first,
    /// then private keys, and each file is read and analysed by GetKeyToken. Any I/O or parsing
    /// error propagates to LoadKeysAsync.
    /// </summary>
    private static IEnumerable<KeyToken> LoadKeys(string privateStorage, string publicStorage)
    {
        IEnumerable<string> privateKeys = Directory.EnumerateFiles(privateStorage, "*.prv");
        IEnumerable<string> publicKeys = Directory.EnumerateFiles(publicStorage, "*.pub");
        List<KeyToken> result = [];
        foreach (string u in publicKeys)
            result.Add(GetKeyToken(u));
        foreach (string u in privateKeys)
            result.Add(GetKeyToken(u));
        return result;
    }

    private static KeyToken GetKeyToken(string file)
    {
        // KeyName drops only the last extension, so Private\work.prv gives work. The file is read
        // as UTF-8 lines, and Crypto.AnalyzeKey fills in the private and encrypted flags and the
        // key size, which can be null.
        KeyToken k = new KeyToken { FullName = file, KeyName = Path.ChangeExtension(Path.GetFileName(file), null) };
        CobStringList keys = new CobStringList();
        keys.LoadFromFile(file, Encoding.UTF8);
        bool isPrivate, isEncrypted;
        int? keySize;
        Crypto.AnalyzeKey(keys, out isPrivate, out isEncrypted, out keySize);
        k.IsPrivate = isPrivate;
        k.IsEncrypted = isEncrypted;
        k.KeySize = keySize;
        return k;
    }

    /// <summary>
    /// LoadKeys needs both the Private and the Public subfolder; a failure here throws out of the
    /// constructor, and is logged when the keys are loaded.
    /// </summary>
    private void EnsureKeyDirectory()
    {
        if (!Directory.Exists(settings.KeyStorage))
            Directory.CreateDirectory(settings.KeyStorage);
        var prPath = Path.Combine(settings.KeyStorage, "Private");
        var puPath = Path.Combine(settings.KeyStorage, "Public");
        if (!Directory.Exists(prPath))
            Directory.CreateDirectory(prPath);
        if (!Directory.Exists(puPath))
            Directory.CreateDirectory(puPath);
    }

    /// <summary>
    /// Copies settings into the view model. Language, theme and palette are compared with their
    /// last applied values so only real changes notify. The run options are copied every time.
    /// </summary>
    private void ApplySettings()
    {
        if (language != settings.Language)
        {
            // After loading a language, "Item" is raised so every indexed string binding
            // refreshes.
            translator.LoadCurrentLanguage(settings.Language);
            language = settings.Language;
            OnPropertyChanged("Item");
        }

        // Apply the colors
        if (theme != settings.Theme)
        {
            theme = settings.Theme;
            ThemeOrPaletteChanged?.Invoke(this, new ThemeOrPaletteChangedEventArgs(theme, null));
        }

        if (palette != settings.Palette)
        {
            palette = settings.Palette;
            ThemeOrPaletteChanged?.Invoke(this, new ThemeOrPaletteChangedEventArgs(null, palette));
        }


        // CmdOptions has no CanExecute, so these can change during a run. The flags are read per
        // folder and the buffer size per file, so later entries use the new values.
        symmetricBufferSize = settings.SymmetricBufferSize;
        ignoreJunctions = settings.IgnoreJunctions;
        ignoreHiddenFiles = settings.IgnoreHiddenFiles;
    }

    private async Task ShowOptionsAsync(object? arg)
    {
        // Settings are read back from file after OK rather than taken from the dialog output.
        var r = await BrilaraDialogManager.ExecuteDialogAsync("OptionsDialog").ConfigureAwait(true);

        if (r is { Result: CobDialogResult.OK })
        {
            settings.LoadFromFile();
            ApplySettings();
            // The key list is reloaded only when the storage path actually changed.
            if (oldKeyStorage != settings.KeyStorage)
            {
                oldKeyStorage = settings.KeyStorage;
                await LoadKeysAsync().ConfigureAwait(true);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Releases the update timer if it is still pending; the timer callback clears the same
        // field after its check.
        timer?.Dispose();
        timer = null;
    }
}
