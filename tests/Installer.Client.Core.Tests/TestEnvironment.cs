using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Installer.Client.Core.Api;
using Installer.Models;
using UpdateServer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Client.Core.Tests;

/// <summary>
/// Points ProgramFiles, ProgramData, APPDATA and OBLERO_API_URL at the tests' own folders and server,
/// before the library is first touched: it reads them once. The library keeps static state, so
/// tests run one after another.
/// </summary>
internal static class TestEnvironment
{
    internal static readonly string Root = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"));

    internal static readonly string Catalogue = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/UpdateServer/sample"));

    internal static CatalogueServer Server = null!;

    internal static string ProgramFiles => Path.Combine(Root, "ProgramFiles");

    internal static string ProgramData => Path.Combine(Root, "ProgramData");

    [ModuleInitializer]
    internal static void Start()
    {
        Initialize();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Environment.SetEnvironmentVariable("OBLERO_API_URL", url);
        Server = CatalogueServer.Start(url, Catalogue);

        // The update client's settings: its program in its install folder, and the desktop runtime
        // that the dotnet stand-in reports.
        Environment.SetEnvironmentVariable("OBLERO_INSTALLER_PATH", Path.Combine(ProgramFiles, "Oblero Systems", "Update Client", "update-client"));
        Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Catalogue, "../..")) + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    private static void Initialize()
    {
        foreach (var variable in new[] { "ProgramFiles", "ProgramData", "APPDATA" })
        {
            Directory.CreateDirectory(Path.Combine(Root, variable));
            Environment.SetEnvironmentVariable(variable, Path.Combine(Root, variable));
        }

        Directory.CreateDirectory(Path.Combine(ProgramData, "Oblero Systems"));
    }

    /// <summary>
    /// No installations, files, shortcuts or registry entries.
    /// </summary>
    internal static void Reset()
    {
        // Shortcuts go to "%ProgramData%\Microsoft\…", a folder beside ProgramData where "\" is no separator.
        foreach (var folder in Directory.GetDirectories(Root))
            Directory.Delete(folder, true);

        Initialize();
        File.WriteAllText(Path.Combine(ProgramData, "Oblero Systems", "env.json"), "{}");
    }

    /// <summary>
    /// Installs a version as a caller does, with the version's shortcuts and file types.
    /// </summary>
    internal static async Task<Installation> Install(Guid productId, Guid versionId, Guid channelId, bool makeDefault = true)
    {
        var product = (await Api.Api.GetProduct(productId))!;
        var version = (await Api.Api.GetVersion(versionId))!;
        var options = new InstallationOptions
        {
            Shortcuts = version.Shortcuts.Select(x => new LocalShortcut { Original = x }).ToList(),
            Extensions = version.FileExtensions.Select(x => new LocalFileExtension { Original = x }).ToList(),
        };

        Assert.True(await Api.Install.Execute(product, version, (await Api.Api.GetChannel(channelId))!, options, makeDefault, new Progress<ProgressData>()));
        return Config.GetInstallations().Last();
    }

    /// <summary>
    /// The folder holds exactly the files of the catalogue's version folder, byte for byte.
    /// </summary>
    internal static void AssertSameFiles(string versionFolder, string installFolder)
    {
        var expected = Directory.GetFiles(Path.Combine(Catalogue, versionFolder), "*", SearchOption.AllDirectories);
        var actual = Directory.GetFiles(installFolder, "*", SearchOption.AllDirectories);
        Assert.Equal(expected.Select(x => Path.GetRelativePath(Path.Combine(Catalogue, versionFolder), x)).Order(), actual.Select(x => Path.GetRelativePath(installFolder, x)).Order());
        foreach (var file in expected)
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(installFolder, Path.GetRelativePath(Path.Combine(Catalogue, versionFolder), file))));
    }

    /// <summary>
    /// Starts a program whose executable lies in the folder: a copy of sleep.
    /// </summary>
    internal static System.Diagnostics.Process RunFrom(string folder)
    {
        var program = Path.Combine(folder, "sleeper");
        File.Copy("/bin/sleep", program);
        return System.Diagnostics.Process.Start(program, "60");
    }

    /// <summary>
    /// A value in the registry stand-in; key as in the registry, below HKEY_LOCAL_MACHINE.
    /// </summary>
    internal static string? RegistryValue(string key, string name)
    {
        var file = Path.Combine(new[] { ProgramData, "Registry", "HKEY_LOCAL_MACHINE" }.Concat(key.Split('\\')).Append("=" + name).ToArray());
        return File.Exists(file) ? File.ReadAllText(file) : null;
    }
}

/// <summary>
/// The ids of the sample catalogue (stubs/UpdateServer/sample).
/// </summary>
internal static class Sample
{
    internal static readonly Guid App = new("a0000000-0000-4000-8000-000000000001");
    internal static readonly Guid Runtime = new("a0000000-0000-4000-8000-000000000002");
    internal static readonly Guid Client = new("49ba6c42-4911-4c00-ad73-a5070c6b0b7d");
    internal static readonly Guid Stable = new("c0000000-0000-4000-8000-000000000001");
    internal static readonly Guid Beta = new("c0000000-0000-4000-8000-000000000002");
    internal static readonly Guid App100 = new("b0000000-0000-4000-8000-000000000100");
    internal static readonly Guid App110 = new("b0000000-0000-4000-8000-000000000110");
    internal static readonly Guid Runtime100 = new("b0000000-0000-4000-8000-000000000200");
    internal static readonly Guid Client100 = new("b0000000-0000-4000-8000-000000000300");
    internal static readonly Guid Client110 = new("b0000000-0000-4000-8000-000000000310");
}

/// <summary>
/// Each test starts from a machine with nothing installed.
/// </summary>
public abstract class ServerTest
{
    protected ServerTest() => TestEnvironment.Reset();
}
