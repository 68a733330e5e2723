using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestApplication(typeof(Brilara.Tests.TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Brilara.Tests;

/// <summary>
/// The headless application the view tests run in, with the settings roots in a folder of the
/// test's own.
/// </summary>
public class TestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        // The icons the DiskProfiler's views name, and the lifetime the dialog manager looks in
        // for the active window.
        Resources.MergedDictionaries.Add(new ResourceInclude(new Uri("avares://Brilara.DiskProfiler/")) { Source = new Uri("avares://Brilara.DiskProfiler/Icons.axaml") });
    }

    public override void RegisterServices()
    {
        // The lifetime tracks the open windows, as it does once a program has started it.
        var lifetime = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        typeof(ClassicDesktopStyleApplicationLifetime).GetMethod("SubscribeGlobalEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(lifetime, null);
        ApplicationLifetime = lifetime;
        base.RegisterServices();
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    [ModuleInitializer]
    internal static void UseTemporarySettings()
    {
        string root = Path.Combine(Path.GetTempPath(), "brilara-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "roaming"));
        // East of UTC, where local dates near DateTime.MinValue can't be turned into UTC.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
    }

    /// <summary>
    /// Runs the dispatcher until the owner shows a dialog of the given type, and returns it.
    /// </summary>
    public static T WaitForDialog<T>(Func<IEnumerable<Avalonia.Controls.Window>> windows, Task? command = null) where T : Avalonia.Controls.Window
    {
        for (int i = 0; i < 500; i++)
        {
            if (command is { IsFaulted: true })
                command.GetAwaiter().GetResult();
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            if (windows().OfType<T>().FirstOrDefault(w => w.IsVisible) is T dialog)
                return dialog;
            Thread.Sleep(10);
        }
        throw new TimeoutException(typeof(T).Name + " was not shown; windows: " + string.Join(", ", windows().Select(w => w.GetType().Name + (w.IsActive ? " (active)" : ""))) + "; command " + command?.Status);
    }

    /// <summary>
    /// A new empty folder under the temporary folder.
    /// </summary>
    public static string NewFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), "brilara-tests-" + Environment.ProcessId, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
