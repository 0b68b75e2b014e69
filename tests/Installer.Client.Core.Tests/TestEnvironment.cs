using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Client.Core.Tests;

/// <summary>
/// Points ProgramFiles, ProgramData and APPDATA at folders of the tests' own before the library is
/// first touched: it reads those paths once. The library keeps static state, so tests run one after another.
/// </summary>
internal static class TestEnvironment
{
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"));

    internal static string ProgramData => Path.Combine(Root, "ProgramData");

    [ModuleInitializer]
    internal static void Initialize()
    {
        foreach (var variable in new[] { "ProgramFiles", "ProgramData", "APPDATA" })
        {
            Directory.CreateDirectory(Path.Combine(Root, variable));
            Environment.SetEnvironmentVariable(variable, Path.Combine(Root, variable));
        }
    }
}
