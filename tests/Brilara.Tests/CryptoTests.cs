/*
 * Exercises the Crypto class end to end on a 100,000-byte file: password encryption at three AES
 * key sizes, key pairs saved to files and read back, and public-key encryption. Each test writes
 * its own files into a fresh folder from TestApp.NewFolder, and several assertions count the files
 * there to show that failed or cancelled runs leave no partial output. Progress and cancel go
 * through a callback that receives an ActionClass; the tests read Status and FileExists and set
 * Cancel or IsPaused. Failures are told apart by error codes: CryptoException.ErrorCode for
 * encryption and decryption, and CryptographicException.HResult for loading keys.
 */
using System.Security.Cryptography;
using System.Text;
using Brilara.Common.Core.Lists;
using Brilara.Encryptor.Cryptography;
using Brilara.Encryptor.Cryptography.Exceptions;
using Brilara.Encryptor.Enums;
using Xunit;

namespace Brilara.Tests;

public class CryptoTests
{
    /// <summary>
    /// Byte i is i*7 cut to its low eight bits, so i = 37 gives 259 and stores 3. At this length
    /// the data spans many steps of the 4096 size argument.
    /// </summary>
    private static readonly byte[] Data = Enumerable.Range(0, 100_000).Select(i => (byte)(i * 7)).ToArray();

    /// <summary>
    /// Writes Data as data.bin in a new folder and returns its path; callers build the .enc and
    /// .back names next to it.
    /// </summary>
    private static string Source()
    {
        string file = Path.Combine(TestApp.NewFolder(), "data.bin");
        File.WriteAllBytes(file, Data);
        return file;
    }

    /// <summary>
    /// Callback for runs where progress doesn't matter: it leaves every ActionClass as it came, so
    /// nothing is cancelled or paused.
    /// </summary>
    private static void Overwrite(ActionClass a)
    {
    }

    /// <summary>Makes a key pair in a key folder and returns its two key files.</summary>
    internal static (string Private, string Public) MakeKeyPair(string keyFolder, string name, string? password, int size = 2048)
    {
        // The private key file gets the password and 1000, which LoadKey later reports back as
        // rounds; the public key file gets neither. The two files go under Private and Public
        // subfolders and are named after name.
        Crypto.CreateKeyPair(size, out byte[] privateKey, out byte[] publicKey);
        Directory.CreateDirectory(Path.Combine(keyFolder, "Private"));
        Directory.CreateDirectory(Path.Combine(keyFolder, "Public"));
        string prv = Path.Combine(keyFolder, "Private", name + ".prv"), pub = Path.Combine(keyFolder, "Public", name + ".pub");
        Crypto.SaveKey(true, prv, privateKey, password, 1000);
        Crypto.SaveKey(false, pub, publicKey, null, null);
        return (prv, pub);
    }

    /// <summary>
    /// Loads a key file and turns its bytes into Base64, the text form that the asymmetric calls
    /// take.
    /// </summary>
    internal static string KeyText(string file, string? password = null) => Convert.ToBase64String(Crypto.LoadKey(file, password, out _, out _)!);

    [Theory]
    [InlineData(SymmetricKeySize.Aes128)]
    [InlineData(SymmetricKeySize.Aes192)]
    [InlineData(SymmetricKeySize.Aes256)]
    public void PasswordRoundTripAtEachKeySize(SymmetricKeySize size)
    {
        string source = Source(), encrypted = source + ".enc", back = source + ".back";
        var calls = new List<ActionOperation>();
        // Records every Status the callback sees, so the order of the reports can be checked.
        Assert.True(Crypto.EncryptSymmetric(source, encrypted, size, "secret", 4096, a => calls.Add(a.Status)));
        Assert.Equal(ActionOperation.FileBegins, calls[0]);
        Assert.Equal(ActionOperation.FileEnds, calls[^1]);
        // 100,000 / 4096 is 24 in integer division, so at least 24 progress reports are expected.
        Assert.True(calls.Count(x => x == ActionOperation.ProgressReport) >= Data.Length / 4096);
        // The tail of the encrypted file, as long as Data, must differ from Data. The range also
        // needs the file to be at least that long.
        Assert.NotEqual(Data, File.ReadAllBytes(encrypted)[^Data.Length..]);
        Assert.True(Crypto.DecryptSymmetric(encrypted, back, "secret", 4096, Overwrite));
        Assert.Equal(Data, File.ReadAllBytes(back));
    }

    [Fact]
    public void WrongEmptyPasswordsAndDamagedFilesAreErrorsWithoutOutput()
    {
        string source = Source(), encrypted = source + ".enc", back = source + ".back";
        // An empty password is refused with code 100.
        Assert.Equal(100, Assert.Throws<CryptoException>(() => Crypto.EncryptSymmetric(source, encrypted, SymmetricKeySize.Aes256, "", 4096, Overwrite)).ErrorCode);
        Crypto.EncryptSymmetric(source, encrypted, SymmetricKeySize.Aes256, "secret", 4096, Overwrite);
        Assert.Equal(100, Assert.Throws<CryptoException>(() => Crypto.DecryptSymmetric(encrypted, back, "", 4096, Overwrite)).ErrorCode);
        // A wrong password gives 103 and, as the next line checks, leaves no output file.
        Assert.Equal(103, Assert.Throws<CryptoException>(() => Crypto.DecryptSymmetric(encrypted, back, "wrong", 4096, Overwrite)).ErrorCode);
        Assert.False(File.Exists(back));

        // A file already at the destination stays as it was until the right password replaces it.
        File.WriteAllText(back, "keep");
        Assert.Equal(103, Assert.Throws<CryptoException>(() => Crypto.DecryptSymmetric(encrypted, back, "wrong", 4096, Overwrite)).ErrorCode);
        Assert.Equal("keep", File.ReadAllText(back));
        // Only data.bin, data.bin.enc and data.bin.back are here, so the failed run left no extra
        // file behind.
        Assert.Equal(3, Directory.GetFiles(Path.GetDirectoryName(source)!).Length);
        Assert.True(Crypto.DecryptSymmetric(encrypted, back, "secret", 4096, Overwrite));
        Assert.Equal(Data, File.ReadAllBytes(back));
        File.Delete(back);

        byte[] bytes = File.ReadAllBytes(encrypted);
        // Flips the lowest bit of the middle byte. This must be caught as 103, just like a wrong
        // password.
        bytes[bytes.Length / 2] ^= 1;
        File.WriteAllBytes(encrypted, bytes);
        Assert.Equal(103, Assert.Throws<CryptoException>(() => Crypto.DecryptSymmetric(encrypted, back, "secret", 4096, Overwrite)).ErrorCode);
        Assert.False(File.Exists(back));
        // Decrypting a file that was never encrypted gives 102.
        Assert.Equal(102, Assert.Throws<CryptoException>(() => Crypto.DecryptSymmetric(source, back, "secret", 4096, Overwrite)).ErrorCode);
    }

    [Fact]
    public void KeyPairIsSavedAnalysedAndLoadedWithItsPassword()
    {
        string folder = TestApp.NewFolder();
        // One 1024-bit pair with a password and one 2048-bit pair without, so AnalyzeKey can tell
        // both size and encryption apart.
        var (prv, pub) = MakeKeyPair(folder, "alice", "pass", 1024);
        var (plain, _) = MakeKeyPair(folder, "bob", null, 2048);

        var lines = new CobStringList();
        lines.LoadFromFile(prv, Encoding.UTF8);
        // AnalyzeKey reads the key file's lines, not its path, which is why a CobStringList is
        // loaded first.
        Crypto.AnalyzeKey(lines, out bool isPrivate, out bool isEncrypted, out int? size);
        Assert.Equal((true, true, 1024), (isPrivate, isEncrypted, size));
        lines.LoadFromFile(pub, Encoding.UTF8);
        Crypto.AnalyzeKey(lines, out isPrivate, out isEncrypted, out size);
        // The public key reports the size of its pair but is not encrypted.
        Assert.Equal((false, false, 1024), (isPrivate, isEncrypted, size));
        lines.LoadFromFile(plain, Encoding.UTF8);
        Crypto.AnalyzeKey(lines, out isPrivate, out isEncrypted, out size);
        Assert.Equal((true, false, 2048), (isPrivate, isEncrypted, size));

        Assert.NotNull(Crypto.LoadKey(prv, "pass", out bool used, out int? rounds));
        Assert.Equal((true, 1000), (used, rounds));
        // LoadKey reports through CryptographicException.HResult, using the same numbers as the
        // file calls: 103 for a wrong password, 100 when none is given, 102 for a file that is not
        // a key.
        Assert.Equal(103, Assert.Throws<CryptographicException>(() => Crypto.LoadKey(prv, "wrong", out _, out _)).HResult);
        Assert.Equal(100, Assert.Throws<CryptographicException>(() => Crypto.LoadKey(prv, null, out _, out _)).HResult);
        Assert.Equal(102, Assert.Throws<CryptographicException>(() => Crypto.LoadKey(Source(), null, out _, out _)).HResult);
    }

    [Fact]
    public void KeysRoundTripAndAnotherPairIsRefused()
    {
        string folder = TestApp.NewFolder();
        var (prv, pub) = MakeKeyPair(folder, "alice", "pass");
        var (otherPrv, otherPub) = MakeKeyPair(folder, "eve", null);
        string source = Source(), encrypted = source + ".enc", back = source + ".back";

        // Encryption needs the public key only; decryption needs both keys of the pair, with the
        // private one unlocked by its password.
        Assert.True(Crypto.EncryptAsymmetric(source, encrypted, KeyText(pub), Overwrite));
        Assert.True(Crypto.DecryptAsymmetric(encrypted, back, KeyText(pub), KeyText(prv, "pass"), Overwrite));
        Assert.Equal(Data, File.ReadAllBytes(back));

        File.Delete(back);
        // Eve's pair cannot open what Alice's public key encrypted: the call fails with code 108
        // and no output file is made.
        Assert.Equal(108, Assert.Throws<CryptoException>(() => Crypto.DecryptAsymmetric(encrypted, back, KeyText(otherPub), KeyText(otherPrv), Overwrite)).ErrorCode);
        Assert.False(File.Exists(back));
    }

    [Fact]
    public void ExistingTargetIsSkippedAndCancelLeavesNoOutput()
    {
        string source = Source(), target = source + ".enc";
        File.WriteAllText(target, "keep");
        Assert.False(Crypto.EncryptSymmetric(source, target, SymmetricKeySize.Aes128, "secret", 4096, a =>
        {
            // Cancelling at FileBegins when the target exists makes the call return false and
            // leaves the old file untouched.
            if (a.Status == ActionOperation.FileBegins)
                a.Cancel = a.FileExists;
        }));
        Assert.Equal("keep", File.ReadAllText(target));

        string other = source + ".other";
        int reports = 0;
        Assert.False(Crypto.EncryptSymmetric(source, other, SymmetricKeySize.Aes128, "secret", 4096, a =>
        {
            if (a.Status == ActionOperation.ProgressReport)
            {
                // Paused twice, then cancelled.
                reports++;
                // Reports one and two set IsPaused; the third sets Cancel.
                a.IsPaused = reports < 3;
                a.Cancel = reports >= 3;
            }
        }));
        // Exactly three reports means none arrived after the cancel.
        Assert.Equal(3, reports);
        Assert.False(File.Exists(other));
        // Only data.bin and the kept target remain; the cancelled run's output was removed.
        Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(source)!).Length);
    }
}
