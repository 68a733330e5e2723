using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestApplication(typeof(Brilara.Tests.TestApp))]

namespace Brilara.Tests;

/// <summary>
/// The headless application the view tests run in, with the settings roots in a folder of the
/// test's own.
/// </summary>
public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [ModuleInitializer]
    internal static void UseTemporarySettings()
    {
        string root = Path.Combine(Path.GetTempPath(), "brilara-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "roaming"));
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
