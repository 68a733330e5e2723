/*
 * Drives the Encryptor's main view model through its commands in a headless Avalonia application,
 * answering each dialog it opens by filling in the dialog's view model and executing its OK, Yes
 * or No command. Each UI test calls Start, which writes the settings, registers the dialogs and
 * leaves one shown, active owner window. A command is then started without awaiting, WaitForDialog
 * finds the visible dialog, and RunAsync pumps the dispatcher until the command finishes. Keys and
 * folders are made in fresh temporary folders. The last test builds dialog view models without
 * windows and checks the output they hand back.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Brilara.Encryptor.Classes;
using Brilara.Encryptor.Enums;
using Brilara.Encryptor.ViewModels;
using Brilara.Encryptor.Views;
using Brilara.MVVM.Avalonia;
using Brilara.MVVM.Classes;
using Xunit;

namespace Brilara.Tests;

/// <summary>
/// The Encryptor's main view model as its window drives it, with its dialogs answered.
/// </summary>
public class EncryptorTests
{
    /// <summary>
    /// Dialog names mapped to the window types that show them, handed pair by pair to
    /// BrilaraDialogManager.
    /// </summary>
    private static readonly Dictionary<string, Type> Dialogs = new()
    {
        ["MessageDialogDialog"] = typeof(MessageDialog),
        ["EncryptionDialog"] = typeof(CryptoWindow),
        ["DecryptionDialog"] = typeof(DecryptoWindow),
        ["CreateKeyPairDialog"] = typeof(KeyWindow),
        ["ChangePasswordDialog"] = typeof(KeyEditWindow),
        ["OptionsDialog"] = typeof(OptionsWindow),
    };

    /// <summary>
    /// Registers the dialogs these tests open, as MainWindow.RegisterDialogs does; the
    /// DiskProfiler's tests register an about box of the same name.
    /// </summary>
    private static void RegisterDialogs()
    {
        foreach (var (name, type) in Dialogs)
        {
            // Registrations outlast a single test, because every call to Start registers again, so
            // a name already taken is skipped by swallowing CobDialogAlreadyRegisteredException.
            try { BrilaraDialogManager.RegisterDialog(name, type); }
            catch (Brilara.MVVM.Exceptions.CobDialogAlreadyRegisteredException) { }
        }
    }

    /// <summary>
    /// Reads the windows of the ClassicDesktopStyleApplicationLifetime that TestApp installs; the
    /// cast throws if another lifetime is in place. It is passed to WaitForDialog as a delegate so
    /// each poll sees the current windows.
    /// </summary>
    private static IEnumerable<Window> Windows() => ((ClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!).Windows;

    /// <summary>Settings with the key folder given and no update check, and a shown owner.</summary>
    private static (MainWindowVM Vm, Window Owner) Start(string keyFolder)
    {
        // Loading first keeps the other saved settings; only the key folder and the update check
        // are overridden before saving.
        var settings = new Settings();
        settings.LoadFromFile();
        settings.KeyStorage = keyFolder;
        // With this on, a new main view model checks for updates at start and logs the result, as
        // UpdateTests shows.
        settings.AutoCheckUpdates = false;
        // Written to disk before the view model below is constructed.
        settings.SaveToFile();
        RegisterDialogs();
        // Only the owner may be active; the DiskProfiler tests keep their main window, hidden.
        foreach (var window in Windows().ToList())
        {
            if (window is Brilara.DiskProfiler.Views.MainWindow)
                window.Hide();
            else
                window.Close();
        }
        // A plain window is the owner the dialogs open over; RunJobs lets the show and activation
        // take effect before the view model is made.
        var owner = new Window();
        owner.Show();
        owner.Activate();
        Dispatcher.UIThread.RunJobs();
        var vm = new MainWindowVM { Owner = owner };
        return (vm, owner);
    }

    /// <summary>
    /// Waits for a command started earlier, pumping the dispatcher every 10 ms so the work the
    /// command queues on the UI thread keeps running; at most 3000 rounds, about 30 seconds of
    /// delays.
    /// </summary>
    private static async Task RunAsync(Task command)
    {
        for (int i = 0; i < 3000 && !command.IsCompleted; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        // Awaiting rethrows the command's failure, so the test fails with its exception; if the
        // rounds ran out, it waits on without pumping.
        await command;
    }

    [Fact]
    public void SettingsAreSavedAndLoadedBack()
    {
        // A plain Fact, because saving and loading settings need no UI thread.
        var settings = new Settings { Language = "Testish", Theme = UiTheme.Dark, Palette = UiThemePalette.Forest, KeyStorage = "/keys", AutoCheckUpdates = false, IgnoreJunctions = false, IgnoreHiddenFiles = false, SymmetricBufferSize = 4096 };
        settings.SaveToFile();
        var back = new Settings();
        back.LoadFromFile();
        // One tuple compares all eight fields, so a failure shows every value that was read back.
        Assert.Equal(("Testish", UiTheme.Dark, UiThemePalette.Forest, "/keys", false, false, false, 4096),
            (back.Language, back.Theme, back.Palette, back.KeyStorage, back.AutoCheckUpdates, back.IgnoreJunctions, back.IgnoreHiddenFiles, back.SymmetricBufferSize));
    }

    [AvaloniaFact]
    public async Task KeysAreListedAndDeletedWhenTheUserSaysYes()
    {
        // MakeKeyPair gets no password for alice and "pw" for bob; the checks below expect only
        // bob's private key to load as encrypted.
        string keys = TestApp.NewFolder();
        CryptoTests.MakeKeyPair(keys, "alice", null, 1024);
        CryptoTests.MakeKeyPair(keys, "bob", "pw", 1024);
        var (vm, owner) = Start(keys);
        await vm.LoadKeysAsync();
        // Two pairs give four keys, listed public before private; the names are sorted before
        // comparing because their order is not checked.
        Assert.Equal([false, false, true, true], vm.Keys.Select(k => k.IsPrivate));
        Assert.Equal(["alice", "alice", "bob", "bob"], vm.Keys.Select(k => k.KeyName).Order());
        Assert.True(vm.Keys.Single(k => k.KeyName == "bob" && k.IsPrivate).IsEncrypted);

        vm.SelectedTab = 1;
        // Delete is disabled while nothing is selected and enabled once a key is.
        Assert.False(vm.CmdKeyDelete.CanExecute(null));
        vm.SelectedKeys.Add(vm.Keys.Single(k => k.KeyName == "alice" && !k.IsPrivate));
        Assert.True(vm.CmdKeyDelete.CanExecute(null));

        // Each command that opens a dialog starts with the owner activated and the dispatcher run,
        // since the dialog manager looks for the active window.
        owner.Activate();
        Dispatcher.UIThread.RunJobs();

        // Started without awaiting: the command waits on the confirmation dialog, which is
        // answered before RunAsync lets it finish.
        var delete = vm.CmdKeyDelete.ExecuteAsync(null);
        TestApp.WaitForDialog<MessageDialog>(Windows, delete).VM.CmdNo.Execute(null);
        await RunAsync(delete);
        // Answering No deletes nothing, so all four keys remain.
        Assert.Equal(4, vm.Keys.Count);

        // alice's public key is selected again for the second attempt, which is answered Yes.
        vm.SelectedKeys.Add(vm.Keys.Single(k => k.KeyName == "alice" && !k.IsPrivate));
        owner.Activate();
        Dispatcher.UIThread.RunJobs();
        delete = vm.CmdKeyDelete.ExecuteAsync(null);
        TestApp.WaitForDialog<MessageDialog>(Windows, delete).VM.CmdYes.Execute(null);
        await RunAsync(delete);
        // Only that public key goes: three keys remain, and its file under the Public subfolder is
        // gone.
        Assert.Equal(3, vm.Keys.Count);
        Assert.False(File.Exists(Path.Combine(keys, "Public", "alice.pub")));
        owner.Close();
    }

    [AvaloniaFact]
    public async Task FolderRoundTripsWithAPassword()
    {
        // The key folder is new and empty, because this round trip uses only a password.
        var (vm, owner) = Start(TestApp.NewFolder());
        string source = TestApp.NewFolder(), encrypted = TestApp.NewFolder(), decrypted = TestApp.NewFolder();
        // One file at the top and one in a subfolder, so the folder's structure must survive both
        // directions.
        File.WriteAllText(Path.Combine(source, "one.txt"), "first file");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllBytes(Path.Combine(source, "sub", "two.bin"), [1, 2, 3, 4, 5]);

        owner.Activate();
        Dispatcher.UIThread.RunJobs();

        var encrypt = vm.CmdEncryptionSymmetric.ExecuteAsync(null);
        var crypto = TestApp.WaitForDialog<CryptoWindow>(Windows, encrypt).VM;
        crypto.NewSource = source;
        crypto.CmdAddSource.Execute(null);
        crypto.Destination = encrypted;
        (crypto.Password, crypto.PasswordRepeat) = ("secret", "secret");
        crypto.CmdOK.Execute(null);
        await RunAsync(encrypt);
        // Encryption mirrors the tree into the destination with .enc appended, so sub/two.bin
        // becomes sub/two.bin.enc.
        Assert.True(File.Exists(Path.Combine(encrypted, "sub", "two.bin.enc")));

        owner.Activate();
        Dispatcher.UIThread.RunJobs();

        var decrypt = vm.CmdDecryptionSymmetric.ExecuteAsync(null);
        var decrypto = TestApp.WaitForDialog<DecryptoWindow>(Windows, decrypt).VM;
        decrypto.NewSource = encrypted;
        decrypto.CmdAddSource.Execute(null);
        decrypto.Destination = decrypted;
        // A wrong password is logged as an error and no decrypted file is written.
        decrypto.Password = "wrong";
        decrypto.CmdOK.Execute(null);
        await RunAsync(decrypt);
        Assert.Contains("ERR", vm.LogText);
        Assert.False(File.Exists(Path.Combine(decrypted, "one.txt")));

        owner.Activate();
        Dispatcher.UIThread.RunJobs();

        // A fresh dialog with the right password and the same destination; both files must come
        // back byte for byte.
        decrypt = vm.CmdDecryptionSymmetric.ExecuteAsync(null);
        decrypto = TestApp.WaitForDialog<DecryptoWindow>(Windows, decrypt).VM;
        decrypto.NewSource = encrypted;
        decrypto.CmdAddSource.Execute(null);
        decrypto.Destination = decrypted;
        decrypto.Password = "secret";
        decrypto.CmdOK.Execute(null);
        await RunAsync(decrypt);
        Assert.Equal("first file", File.ReadAllText(Path.Combine(decrypted, "one.txt")));
        Assert.Equal([1, 2, 3, 4, 5], File.ReadAllBytes(Path.Combine(decrypted, "sub", "two.bin")));
        owner.Close();
    }

    [AvaloniaFact]
    public async Task FolderRoundTripsWithAKeyPairMadeInTheDialogAndItsPasswordChanges()
    {
        string keys = TestApp.NewFolder();
        var (vm, owner) = Start(keys);
        owner.Activate();
        Dispatcher.UIThread.RunJobs();
        var create = vm.CmdCreateKeyPair.ExecuteAsync(null);
        var keyWindow = TestApp.WaitForDialog<KeyWindow>(Windows, create).VM;
        (keyWindow.KeyName, keyWindow.KeySize, keyWindow.Password, keyWindow.PasswordRepeat) = ("carol", 1024, "pw", "pw");
        keyWindow.CmdOK.Execute(null);
        await RunAsync(create);
        Assert.Equal(2, vm.Keys.Count);

        string source = TestApp.NewFolder(), encrypted = TestApp.NewFolder(), decrypted = TestApp.NewFolder();
        File.WriteAllText(Path.Combine(source, "note.txt"), "for carol");
        owner.Activate();
        Dispatcher.UIThread.RunJobs();
        var encrypt = vm.CmdEncryptionAsymmetric.ExecuteAsync(null);
        var crypto = TestApp.WaitForDialog<CryptoWindow>(Windows, encrypt).VM;
        crypto.NewSource = source;
        crypto.CmdAddSource.Execute(null);
        crypto.Destination = encrypted;
        // Asymmetric encryption is given only the key name, with no password; the assertion
        // message carries the dialog's error text and the log to show why a file is missing.
        crypto.SelectedKey = "carol";
        crypto.CmdOK.Execute(null);
        await RunAsync(encrypt);
        Assert.True(File.Exists(Path.Combine(encrypted, "note.txt.enc")), crypto.ErrorText + vm.LogText);

        // The pair's only private key is selected for the password change.
        vm.SelectedKeys.Add(vm.Keys.Single(k => k.IsPrivate));
        owner.Activate();
        Dispatcher.UIThread.RunJobs();
        var change = vm.CmdChangePassword.ExecuteAsync(null);
        var edit = TestApp.WaitForDialog<KeyEditWindow>(Windows, change).VM;
        (edit.OldPassword, edit.NewPassword, edit.NewPasswordRepeat) = ("pw", "new", "new");
        edit.CmdOK.Execute(null);
        await RunAsync(change);

        owner.Activate();
        Dispatcher.UIThread.RunJobs();

        var decrypt = vm.CmdDecryptionAsymmetric.ExecuteAsync(null);
        var decrypto = TestApp.WaitForDialog<DecryptoWindow>(Windows, decrypt).VM;
        decrypto.NewSource = encrypted;
        decrypto.CmdAddSource.Execute(null);
        decrypto.Destination = decrypted;
        decrypto.SelectedKey = "carol";
        // Decrypting with "new" shows that the changed password took effect on the private key
        // that opens carol's file.
        decrypto.Password = "new";
        decrypto.CmdOK.Execute(null);
        await RunAsync(decrypt);
        Assert.True(File.Exists(Path.Combine(decrypted, "note.txt")), vm.LogText);
        Assert.Equal("for carol", File.ReadAllText(Path.Combine(decrypted, "note.txt")));
        owner.Close();
    }

    [AvaloniaFact]
    public async Task OptionsAreSavedAndAppliedWithTheKeysOfANewFolder()
    {
        // Starts on an empty key folder, then fills a second folder with dave's pair for the
        // options dialog to switch to.
        var (vm, owner) = Start(TestApp.NewFolder());
        await vm.LoadKeysAsync();
        Assert.Empty(vm.Keys);
        string other = TestApp.NewFolder();
        CryptoTests.MakeKeyPair(other, "dave", null, 1024);
        var changes = new List<Brilara.Encryptor.EventArgs.ThemeOrPaletteChangedEventArgs>();
        // Theme and palette events are collected to check what the options dialog applied.
        vm.ThemeOrPaletteChanged += (_, e) => changes.Add(e);

        owner.Activate();
        Dispatcher.UIThread.RunJobs();
        var options = vm.CmdOptions.ExecuteAsync(null);
        var dialog = TestApp.WaitForDialog<OptionsWindow>(Windows, options).VM;
        (dialog.KeyStorage, dialog.ThemeIndex, dialog.PaletteIndex) = (other, (int)UiTheme.Dark, (int)UiThemePalette.Lavender);
        dialog.CmdOK.Execute(null);
        await RunAsync(options);

        // Two keys show that the view model reloaded the keys from the new folder after OK.
        Assert.Equal(2, vm.Keys.Count);
        Assert.Contains(changes, e => e.NewTheme == UiTheme.Dark);
        Assert.Contains(changes, e => e.NewPalette == UiThemePalette.Lavender);

        // A fresh folder with no subfolders: once applied, it gains Private and Public, lists no
        // keys and logs no error.
        string empty = TestApp.NewFolder();
        owner.Activate();
        options = vm.CmdOptions.ExecuteAsync(null);
        dialog = TestApp.WaitForDialog<OptionsWindow>(Windows, options).VM;
        dialog.KeyStorage = empty;
        dialog.CmdOK.Execute(null);
        await RunAsync(options);
        Assert.True(Directory.Exists(Path.Combine(empty, "Private")) && Directory.Exists(Path.Combine(empty, "Public")));
        Assert.Empty(vm.Keys);
        Assert.DoesNotContain("ERR", vm.LogText);
        owner.Close();
    }

    [Fact]
    public void DialogsHandBackTheirOutputInTheOrderTheMainWindowReads()
    {
        // A plain Fact: the dialog view models are built without windows, and CmdOK fills Result
        // directly.
        var crypto = new CryptoWindowVM(true) { Destination = "/out", Password = "p", PasswordRepeat = "p", KeySizeIndex = 0, Overwrite = true };
        crypto.NewSource = "/a,b";
        crypto.CmdAddSource.Execute(null);
        crypto.CmdOK.Execute(null);
        Assert.Equal(CobDialogResult.OK, crypto.Result.Result);
        // The output order is sources, destination, key size, password, overwrite. The source
        // containing a comma comes back quoted, as in comma text, and key size index 0 gives
        // Aes128.
        Assert.Equal(["\"/a,b\"", "/out", SymmetricKeySize.Aes128, "p", true], crypto.Result.Output);

        var mismatch = new CryptoWindowVM(true) { Destination = "/out", Password = "p", PasswordRepeat = "q" };
        mismatch.NewSource = "/a";
        mismatch.CmdAddSource.Execute(null);
        mismatch.CmdOK.Execute(null);
        // Passwords that differ leave Output empty.
        Assert.Empty(mismatch.Result.Output);

        var decrypto = new DecryptoWindowVM(true) { Destination = "/out", Password = "p" };
        decrypto.NewSource = "/a";
        decrypto.CmdAddSource.Execute(null);
        decrypto.CmdOK.Execute(null);
        // Decryption output has no key size: sources, destination, password and overwrite, which
        // is false here. A source without a comma stays unquoted.
        Assert.Equal(["/a", "/out", "p", false], decrypto.Result.Output);

        var edit = new KeyEditWindowVM { OldPassword = "o", NewPassword = "n", NewPasswordRepeat = "n" };
        edit.CmdOK.Execute(null);
        // Only the old and new passwords are handed back, not the repeat.
        Assert.Equal(["o", "n"], edit.Result.Output);
    }
}
