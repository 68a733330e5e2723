using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Brilara.Common.Core.Lists;
using Brilara.Encryptor.Cryptography.Exceptions;
using Brilara.Encryptor.Enums;

namespace Brilara.Encryptor.Cryptography;

/// <summary>
/// Encrypts and decrypts files with a password (AES, key from PBKDF2) or with an RSA key pair
/// (a random AES key per file, wrapped with RSA-OAEP), and reads and writes the key files.
/// </summary>
/// <remarks>
/// An encrypted file starts with a header that names the method: "BRILARA", a method byte
/// (1 password, 2 keys), then the method's fields, then the AES-CBC ciphertext and an
/// HMAC-SHA256 of header and ciphertext, so a wrong password or a damaged file is reported and
/// never gives wrong output. Keys are handed around as the Base64 text of their DER bytes:
/// PKCS#8 for a private key, SubjectPublicKeyInfo for a public one.
/// </remarks>
public static class Crypto
{
    /// <summary>Iterations of PBKDF2 for a password-encrypted file.</summary>
    public const int FileRounds = 100_000;

    /// <summary>Iterations of PBKDF2 for a password-protected private key, when none is given.</summary>
    public const int DefaultKeyRounds = 100_000;

    /// <summary>The buffer size of the files encrypted with keys.</summary>
    public const int AsymmetricBufferSize = 65536;

    private const int ErrorEmptyPassword = 100;
    private const int ErrorUnknownMethod = 101;
    private const int ErrorBadHeader = 102;
    private const int ErrorBadPassword = 103;
    private const int ErrorBadInput = 104;
    private const int ErrorOtherKeyPair = 108;

    private static readonly byte[] Magic = Encoding.ASCII.GetBytes("BRILARA");
    private const byte MethodPassword = 1;
    private const byte MethodKeys = 2;

    private const string PrivateBegin = "-----BEGIN BRILARA PRIVATE KEY-----";
    private const string PrivateEnd = "-----END BRILARA PRIVATE KEY-----";
    private const string ProtectedBegin = "-----BEGIN BRILARA ENCRYPTED PRIVATE KEY-----";
    private const string ProtectedEnd = "-----END BRILARA ENCRYPTED PRIVATE KEY-----";
    private const string PublicBegin = "-----BEGIN BRILARA PUBLIC KEY-----";
    private const string PublicEnd = "-----END BRILARA PUBLIC KEY-----";
    private const string RoundsHeader = "Rounds: ";

    #region Files with a password

    /// <summary>
    /// Encrypts a file with a password: the AES key of the chosen size and the HMAC key come from
    /// PBKDF2. Returns false when the caller cancelled.
    /// </summary>
    public static bool EncryptSymmetric(string source, string dest, SymmetricKeySize keySize, string password, int bufferSize, FileCallback cb)
    {
        if (string.IsNullOrEmpty(password))
            throw new CryptoException(ErrorEmptyPassword);

        int keyBytes = keySize switch { SymmetricKeySize.Aes128 => 16, SymmetricKeySize.Aes192 => 24, _ => 32 };
        byte[] salt = RandomNumberGenerator.GetBytes(16);
        byte[] iv = RandomNumberGenerator.GetBytes(16);
        DerivePasswordKeys(password, salt, FileRounds, keyBytes, out byte[] key, out byte[] macKey);

        using var header = new MemoryStream();
        using (var writer = new BinaryWriter(header, Encoding.ASCII, true))
        {
            writer.Write(Magic);
            writer.Write(MethodPassword);
            writer.Write((byte)keyBytes);
            writer.Write(FileRounds);
            writer.Write(salt);
            writer.Write(PasswordCheck(macKey));
            writer.Write(iv);
        }
        return Encrypt(source, dest, header.ToArray(), key, iv, macKey, bufferSize, cb);
    }

    /// <summary>
    /// Decrypts a file encrypted with a password; a wrong password or a damaged file gives error
    /// 103. Returns false when the caller cancelled.
    /// </summary>
    public static bool DecryptSymmetric(string source, string dest, string password, int bufferSize, FileCallback cb)
    {
        if (string.IsNullOrEmpty(password))
            throw new CryptoException(ErrorEmptyPassword);

        return Decrypt(source, dest, bufferSize, cb, reader =>
        {
            if (reader.ReadByte() != MethodPassword)
                throw new CryptoException(ErrorUnknownMethod);
            int keyBytes = reader.ReadByte();
            int rounds = reader.ReadInt32();
            if (keyBytes is not (16 or 24 or 32) || rounds <= 0)
                throw new CryptoException(ErrorBadHeader);
            byte[] salt = reader.ReadBytes(16);
            byte[] check = reader.ReadBytes(32);
            byte[] iv = reader.ReadBytes(16);
            DerivePasswordKeys(password, salt, rounds, keyBytes, out byte[] key, out byte[] macKey);
            if (!CryptographicOperations.FixedTimeEquals(check, PasswordCheck(macKey)))
                throw new CryptoException(ErrorBadPassword);
            return (key, iv, macKey);
        });
    }

    private static void DerivePasswordKeys(string password, byte[] salt, int rounds, int keyBytes, out byte[] key, out byte[] macKey)
    {
        byte[] material = Rfc2898DeriveBytes.Pbkdf2(password, salt, rounds, HashAlgorithmName.SHA256, keyBytes + 32);
        key = material[..keyBytes];
        macKey = material[keyBytes..];
    }

    private static byte[] PasswordCheck(byte[] macKey) => HMACSHA256.HashData(macKey, Magic);

    #endregion

    #region Files with keys

    /// <summary>
    /// Encrypts for the owner of the key: its public half wraps the file's AES key. The key may
    /// be a public or a private key.
    /// </summary>
    public static bool EncryptAsymmetric(string source, string dest, string privateKey, FileCallback cb)
    {
        using RSA rsa = ImportKey(privateKey);
        byte[] publicKey = rsa.ExportSubjectPublicKeyInfo();
        // One random secret is wrapped, so it fits even a 1024-bit key; the AES and HMAC keys come
        // from it.
        byte[] secret = RandomNumberGenerator.GetBytes(32);
        (byte[] key, byte[] macKey) = SplitSecret(secret);
        byte[] iv = RandomNumberGenerator.GetBytes(16);
        byte[] wrapped = rsa.Encrypt(secret, RSAEncryptionPadding.OaepSHA256);

        using var header = new MemoryStream();
        using (var writer = new BinaryWriter(header, Encoding.ASCII, true))
        {
            writer.Write(Magic);
            writer.Write(MethodKeys);
            writer.Write(SHA256.HashData(publicKey));
            writer.Write(wrapped.Length);
            writer.Write(wrapped);
            writer.Write(iv);
        }
        return Encrypt(source, dest, header.ToArray(), key, iv, macKey, AsymmetricBufferSize, cb);
    }

    /// <summary>
    /// Decrypts a file made for this key pair; one made for another pair gives error 108.
    /// </summary>
    public static bool DecryptAsymmetric(string source, string dest, string publicKey, string privateKey, FileCallback cb)
    {
        using RSA rsa = ImportKey(privateKey);
        byte[] ownPublic = rsa.ExportSubjectPublicKeyInfo();
        if (!string.IsNullOrEmpty(publicKey) && !ownPublic.AsSpan().SequenceEqual(DecodeKey(publicKey)))
            throw new CryptoException(ErrorOtherKeyPair);

        return Decrypt(source, dest, AsymmetricBufferSize, cb, reader =>
        {
            if (reader.ReadByte() != MethodKeys)
                throw new CryptoException(ErrorUnknownMethod);
            byte[] fingerprint = reader.ReadBytes(32);
            if (!fingerprint.AsSpan().SequenceEqual(SHA256.HashData(ownPublic)))
                throw new CryptoException(ErrorOtherKeyPair);
            int length = reader.ReadInt32();
            if (length <= 0 || length > 4096)
                throw new CryptoException(ErrorBadHeader);
            byte[] wrapped = reader.ReadBytes(length);
            byte[] iv = reader.ReadBytes(16);
            byte[] secret;
            try
            {
                secret = rsa.Decrypt(wrapped, RSAEncryptionPadding.OaepSHA256);
            }
            catch (CryptographicException)
            {
                throw new CryptoException(ErrorOtherKeyPair);
            }
            (byte[] key, byte[] macKey) = SplitSecret(secret);
            return (key, iv, macKey);
        });
    }

    private static (byte[] Key, byte[] MacKey) SplitSecret(byte[] secret)
        => (HKDF.Expand(HashAlgorithmName.SHA256, secret, 32, Encoding.ASCII.GetBytes("BRILARA AES")),
            HKDF.Expand(HashAlgorithmName.SHA256, secret, 32, Encoding.ASCII.GetBytes("BRILARA HMAC")));

    private static RSA ImportKey(string key)
    {
        byte[] bytes = DecodeKey(key);
        var rsa = RSA.Create();
        try
        {
            rsa.ImportPkcs8PrivateKey(bytes, out _);
        }
        catch (CryptographicException)
        {
            try
            {
                rsa.ImportSubjectPublicKeyInfo(bytes, out _);
            }
            catch (CryptographicException)
            {
                rsa.Dispose();
                throw new CryptoException(ErrorBadInput);
            }
        }
        return rsa;
    }

    private static byte[] DecodeKey(string key)
    {
        try
        {
            return Convert.FromBase64String(key ?? string.Empty);
        }
        catch (FormatException)
        {
            throw new CryptoException(ErrorBadInput);
        }
    }

    #endregion

    #region The stream work

    private static bool Encrypt(string source, string dest, byte[] header, byte[] key, byte[] iv, byte[] macKey, int bufferSize, FileCallback cb)
    {
        return Process(source, dest, bufferSize, cb, (input, output, progress) =>
        {
            using var hmac = new HMACSHA256(macKey);
            output.Write(header);
            hmac.TransformBlock(header, 0, header.Length, null, 0);
            using var aes = Aes.Create();
            aes.Key = key;
            using var mac = new MacStream(output, hmac);
            using (var crypto = new CryptoStream(mac, aes.CreateEncryptor(aes.Key, iv), CryptoStreamMode.Write, true))
            {
                if (!Copy(input, crypto, bufferSize, progress))
                    return false;
            }
            hmac.TransformFinalBlock([], 0, 0);
            output.Write(hmac.Hash!);
            return true;
        });
    }

    private static bool Decrypt(string source, string dest, int bufferSize, FileCallback cb, Func<BinaryReader, (byte[] Key, byte[] Iv, byte[] MacKey)> readHeader)
    {
        return Process(source, dest, bufferSize, cb, (input, output, progress) =>
        {
            long headerEnd;
            (byte[] Key, byte[] Iv, byte[] MacKey) keys;
            using (var reader = new BinaryReader(input, Encoding.ASCII, true))
            {
                try
                {
                    if (!reader.ReadBytes(Magic.Length).AsSpan().SequenceEqual(Magic))
                        throw new CryptoException(ErrorBadHeader);
                    keys = readHeader(reader);
                }
                catch (EndOfStreamException)
                {
                    throw new CryptoException(ErrorBadHeader);
                }
                headerEnd = input.Position;
            }
            long cipherLength = input.Length - headerEnd - 32;
            if (cipherLength < 16 || cipherLength % 16 != 0)
                throw new CryptoException(ErrorBadInput);

            // The HMAC is checked over the whole file before anything is decrypted.
            using (var hmac = new HMACSHA256(keys.MacKey))
            {
                input.Position = 0;
                byte[] buffer = new byte[Math.Max(bufferSize, 4096)];
                long left = input.Length - 32;
                while (left > 0)
                {
                    int read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    hmac.TransformBlock(buffer, 0, read, null, 0);
                    left -= read;
                }
                hmac.TransformFinalBlock([], 0, 0);
                byte[] stored = new byte[32];
                input.ReadExactly(stored);
                if (!CryptographicOperations.FixedTimeEquals(stored, hmac.Hash))
                    throw new CryptoException(ErrorBadPassword);
            }

            input.Position = headerEnd;
            using var aes = Aes.Create();
            aes.Key = keys.Key;
            using var body = new SubStream(input, cipherLength);
            using var crypto = new CryptoStream(body, aes.CreateDecryptor(aes.Key, keys.Iv), CryptoStreamMode.Read);
            try
            {
                return Copy(crypto, output, bufferSize, progress);
            }
            catch (CryptographicException)
            {
                throw new CryptoException(ErrorBadPassword);
            }
        });
    }

    /// <summary>
    /// Tells the caller a file begins, runs the work with a progress report after each buffer,
    /// and tells it the file ends. The work writes to a temporary file beside the destination,
    /// which takes the destination's place only when the work finished; on an error or a cancel
    /// only the temporary file is removed, and a file already at the destination stays as it was.
    /// </summary>
    private static bool Process(string source, string dest, int bufferSize, FileCallback cb, Func<Stream, Stream, Func<long, bool>, bool> work)
    {
        if (bufferSize <= 0)
            throw new CryptoException(ErrorBadInput);

        long size = new FileInfo(source).Length;
        bool exists = File.Exists(dest);
        var begins = new ActionClass(ActionOperation.FileBegins, source, dest, exists, size, 0);
        cb(begins);
        if (begins.Cancel)
            return false;

        string temp = dest + "." + Path.GetRandomFileName() + ".tmp";
        bool done = false;
        try
        {
            using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 4096))
            using (var output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096))
            {
                done = work(input, output, progress => Report(cb, source, dest, exists, size, progress));
            }
            if (done)
            {
                File.Move(temp, dest, true);
                cb(new ActionClass(ActionOperation.FileEnds, source, dest, exists, size, size));
            }
            return done;
        }
        finally
        {
            if (File.Exists(temp))
                File.Delete(temp);
        }
    }

    /// <summary>
    /// Reports the progress, waits while the caller is paused, and returns false on cancel.
    /// </summary>
    private static bool Report(FileCallback cb, string source, string dest, bool exists, long size, long progress)
    {
        var report = new ActionClass(ActionOperation.ProgressReport, source, dest, exists, size, Math.Min(progress, size));
        cb(report);
        while (report.IsPaused && !report.Cancel)
        {
            Thread.Sleep(100);
            cb(report);
        }
        return !report.Cancel;
    }

    private static bool Copy(Stream input, Stream output, int bufferSize, Func<long, bool> progress)
    {
        byte[] buffer = new byte[bufferSize];
        long total = 0;
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
            total += read;
            if (!progress(total))
                return false;
        }
        return true;
    }

    /// <summary>Passes what is written on to the file and to the HMAC.</summary>
    private sealed class MacStream(Stream inner, HMAC hmac) : Stream
    {
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
            hmac.TransformBlock(buffer, offset, count, null, 0);
            inner.Write(buffer, offset, count);
        }
    }

    /// <summary>Reads at most length bytes of the stream under it.</summary>
    private sealed class SubStream(Stream inner, long length) : Stream
    {
        private long left = length;
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => length;
        public override long Position { get => length - left; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = inner.Read(buffer, offset, (int)Math.Min(count, left));
            left -= read;
            return read;
        }
    }

    #endregion

    #region Key files

    /// <summary>
    /// Makes a new RSA key pair of the given size in bits.
    /// </summary>
    public static void CreateKeyPair(int keySize, out byte[] privateKey, out byte[] publicKey)
    {
        using RSA rsa = RSA.Create(keySize);
        privateKey = rsa.ExportPkcs8PrivateKey();
        publicKey = rsa.ExportSubjectPublicKeyInfo();
    }

    /// <summary>
    /// Writes a key file: a private key (PKCS#8), protected by the password when one is given,
    /// or a public key; the last line gives the key size.
    /// </summary>
    public static void SaveKey(bool isPrivate, string keyFile, byte[] key, string? password, int? rounds)
    {
        using RSA rsa = RSA.Create();
        var lines = new CobStringList();
        if (isPrivate)
        {
            rsa.ImportPkcs8PrivateKey(key, out _);
            if (string.IsNullOrEmpty(password))
            {
                lines.Add(PrivateBegin);
                AddBase64(lines, key);
                lines.Add(PrivateEnd);
            }
            else
            {
                int iterations = rounds ?? DefaultKeyRounds;
                byte[] data = rsa.ExportEncryptedPkcs8PrivateKey(password, new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, iterations));
                lines.Add(ProtectedBegin);
                lines.Add(RoundsHeader + iterations.ToString(CultureInfo.InvariantCulture));
                AddBase64(lines, data);
                lines.Add(ProtectedEnd);
            }
        }
        else
        {
            rsa.ImportSubjectPublicKeyInfo(key, out _);
            lines.Add(PublicBegin);
            AddBase64(lines, key);
            lines.Add(PublicEnd);
        }
        lines.Add(string.Format(CultureInfo.InvariantCulture, Constants.KeyFooterSize, rsa.KeySize));
        lines.SaveToFile(keyFile, new UTF8Encoding(false));
    }

    /// <summary>
    /// Reads a key file and returns its key: PKCS#8 for a private key, SubjectPublicKeyInfo for
    /// a public one. Failures are CryptographicExceptions whose HResult is 100 (no password for a
    /// protected key), 102 (not a key file), 103 (wrong password) or 104 (damaged key).
    /// </summary>
    public static byte[]? LoadKey(string keyFile, string? password, out bool passwordUsed, out int? rounds)
    {
        var lines = new CobStringList();
        lines.LoadFromFile(keyFile, Encoding.UTF8);
        AnalyzeKey(lines, out bool isPrivate, out bool isEncrypted, out _);
        passwordUsed = isEncrypted;
        rounds = null;
        if (lines.Count == 0 || !lines[0].StartsWith("-----BEGIN BRILARA", StringComparison.Ordinal))
            throw KeyError(ErrorBadHeader);

        string end = isEncrypted ? ProtectedEnd : isPrivate ? PrivateEnd : PublicEnd;
        var body = new StringBuilder();
        for (int i = 1; i < lines.Count && lines[i] != end; i++)
        {
            if (lines[i].StartsWith(RoundsHeader, StringComparison.Ordinal))
                rounds = int.Parse(lines[i][RoundsHeader.Length..], CultureInfo.InvariantCulture);
            else
                body.Append(lines[i].Trim());
        }

        byte[] data;
        try
        {
            data = Convert.FromBase64String(body.ToString());
        }
        catch (FormatException)
        {
            throw KeyError(ErrorBadInput);
        }

        using RSA rsa = RSA.Create();
        if (isEncrypted)
        {
            if (string.IsNullOrEmpty(password))
                throw KeyError(ErrorEmptyPassword);
            try
            {
                rsa.ImportEncryptedPkcs8PrivateKey(password, data, out _);
            }
            catch (CryptographicException)
            {
                throw KeyError(ErrorBadPassword);
            }
            return rsa.ExportPkcs8PrivateKey();
        }

        try
        {
            if (isPrivate)
                rsa.ImportPkcs8PrivateKey(data, out _);
            else
                rsa.ImportSubjectPublicKeyInfo(data, out _);
        }
        catch (CryptographicException)
        {
            throw KeyError(ErrorBadInput);
        }
        return data;
    }

    /// <summary>
    /// Tells from the lines of a key file whether it holds a private key, whether that key is
    /// protected by a password, and the key size its last line gives.
    /// </summary>
    public static void AnalyzeKey(CobStringList keyLines, out bool isPrivate, out bool isEncrypted, out int? keySize)
    {
        string first = keyLines.Count > 0 ? keyLines[0] : string.Empty;
        isEncrypted = first == ProtectedBegin;
        isPrivate = isEncrypted || first == PrivateBegin;
        keySize = null;
        string footer = Constants.KeyFooterSizeH;
        for (int i = keyLines.Count - 1; i >= 0; i--)
        {
            if (keyLines[i].StartsWith(footer, StringComparison.Ordinal))
            {
                if (int.TryParse(keyLines[i][footer.Length..].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int size))
                    keySize = size;
                break;
            }
        }
    }

    private static CryptographicException KeyError(int code) => new() { HResult = code };

    private static void AddBase64(CobStringList lines, byte[] data)
    {
        string text = Convert.ToBase64String(data);
        for (int i = 0; i < text.Length; i += 64)
            lines.Add(text.Substring(i, Math.Min(64, text.Length - i)));
    }

    #endregion
}
