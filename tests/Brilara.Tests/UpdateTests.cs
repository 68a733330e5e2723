/*
 * Runs each program's update checker against a local HttpListener that serves a version file. The
 * cases are a newer version, the program's own version, and an address where nothing listens.
 * FreePort picks the ports, and Serve answers every request with the same body until it is
 * disposed. Each checker is pointed at the server through an environment variable, which is
 * cleared in finally. The last test builds the Encryptor's main view model with automatic checks
 * on and records the thread its log updates arrive on.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Text;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;

namespace Brilara.Tests;

/// <summary>
/// Both update checkers against a server on the loopback address.
/// </summary>
public class UpdateTests
{
    private static int FreePort()
    {
        // Port 0 lets the system pick a free port. The port is read and the listener stopped, so
        // the port can then be served on, or, left unused, give an address that refuses
        // connections.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Serves the version file at the returned address until disposed.</summary>
    private static (HttpListener Server, string Url) Serve(string version)
    {
        int port = FreePort();
        var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // Every request, whatever its path, gets the same body: product, version, date, a blank
        // line, then lines of notes.
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                try
                {
                    var context = await server.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes($"Product\n{version}\n2026-11-30\n\nNotes line one\nNotes line two\n");
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }
        });
        return (server, $"http://127.0.0.1:{port}/Version.txt");
    }

    [Fact]
    public async Task DiskProfilerCheckerTellsNewerUpToDateAndFailure()
    {
        try
        {
            var (server, url) = Serve("9.9.9");
            using (server)
            {
                Environment.SetEnvironmentVariable("BRILARA_DISKPROFILER_UPDATE_URL", url);
                var newer = await DiskProfiler.UpdateChecker.CheckForUpdatesAsync();
                // The version, date and notes are read from the second, third and later lines of
                // the body.
                Assert.Equal((true, "9.9.9", new DateTime(2026, 11, 30)), (newer.Result, newer.CurrentVersion, newer.TimeStamp));
                Assert.Contains("Notes line two", newer.Description);
            }
            (server, url) = Serve(DiskProfiler.Constants.Version);
            using (server)
            {
                Environment.SetEnvironmentVariable("BRILARA_DISKPROFILER_UPDATE_URL", url);
                // Serving the program's own version gives Result false.
                Assert.False((await DiskProfiler.UpdateChecker.CheckForUpdatesAsync()).Result);
            }
            Environment.SetEnvironmentVariable("BRILARA_DISKPROFILER_UPDATE_URL", $"http://127.0.0.1:{FreePort()}/Version.txt");
            var failed = await DiskProfiler.UpdateChecker.CheckForUpdatesAsync();
            // With nothing listening, Result is null rather than false, and Error carries the
            // message.
            Assert.Null(failed.Result);
            Assert.False(string.IsNullOrEmpty(failed.Error));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRILARA_DISKPROFILER_UPDATE_URL", null);
        }
    }

    [Fact]
    public async Task EncryptorCheckerTellsNewerUpToDateAndFailure()
    {
        try
        {
            var (server, url) = Serve("2.0.0");
            using (server)
            {
                Environment.SetEnvironmentVariable("BRILARA_ENCRYPTOR_UPDATE_URL", url);
                var newer = await new Encryptor.Classes.UpdateChecker().CheckForUpdates();
                // Result says the check succeeded, and NewVersionFound says the served version is
                // newer; a successful check leaves a last-update record.
                Assert.Equal((true, true, "2.0.0", new DateTime(2026, 11, 30)), (newer.Result, newer.NewVersionFound, newer.Version, newer.TimeStamp));
                Assert.NotNull(Encryptor.Classes.UpdateFlag.GetLastUpdate());
            }
            (server, url) = Serve(Encryptor.AssemblyCore.ApplicationVersion);
            using (server)
            {
                Environment.SetEnvironmentVariable("BRILARA_ENCRYPTOR_UPDATE_URL", url);
                var same = await new Encryptor.Classes.UpdateChecker().CheckForUpdates();
                // With the same version, the check succeeds but finds nothing new.
                Assert.Equal((true, false), (same.Result, same.NewVersionFound));
            }
            Environment.SetEnvironmentVariable("BRILARA_ENCRYPTOR_UPDATE_URL", $"http://127.0.0.1:{FreePort()}/Version.txt");
            var failed = await new Encryptor.Classes.UpdateChecker().CheckForUpdates();
            // Unlike the DiskProfiler checker, a failure here reports Result false with
            // ErrorMessage set.
            Assert.False(failed.Result);
            Assert.False(string.IsNullOrEmpty(failed.ErrorMessage));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRILARA_ENCRYPTOR_UPDATE_URL", null);
        }
    }

    [AvaloniaFact]
    public async Task EncryptorWeeklyCheckAtStartLogsOnTheUiThread()
    {
        var settings = new Encryptor.Classes.Settings();
        settings.LoadFromFile();
        (settings.KeyStorage, settings.AutoCheckUpdates) = (TestApp.NewFolder(), true);
        settings.SaveToFile();
        // With the last-update record removed and automatic checks on, the new view model checks
        // at start; nothing listens at the address, so the check fails.
        File.Delete(Path.Combine(Encryptor.Classes.ElementalPaths.PathLocalSettings, Encryptor.AssemblyCore.ApplicationName + " Last Update.ini"));
        Environment.SetEnvironmentVariable("BRILARA_ENCRYPTOR_UPDATE_URL", $"http://127.0.0.1:{FreePort()}/Version.txt");
        try
        {
            using var vm = new Encryptor.ViewModels.MainWindowVM();
            var onUiThread = new ConcurrentQueue<bool>();
            // For each change of LogText, records whether it was raised on the UI thread.
            vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.LogText)) onUiThread.Enqueue(Dispatcher.UIThread.CheckAccess()); };
            // Pumps the dispatcher up to 1000 times, 10 ms apart, until two log changes have
            // arrived.
            for (int i = 0; i < 1000 && onUiThread.Count < 2; i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(10);
            }
            Assert.Equal([true, true], onUiThread);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRILARA_ENCRYPTOR_UPDATE_URL", null);
            // Automatic checks are turned off again, so later view models do not start one.
            settings.AutoCheckUpdates = false;
            settings.SaveToFile();
        }
    }
}
