using System.Runtime.CompilerServices;

namespace Automator.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// Points the per-user folder (settings.json, the token) at a temporary one before any test runs.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryUserFolder() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempFolder());

    internal static string TempFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "automator-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
