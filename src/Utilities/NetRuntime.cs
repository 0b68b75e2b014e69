using System.ComponentModel;
using System.Diagnostics;
using Sharpunits.IO;

namespace Installer.Client.Core.Utilities;

/// <summary>
/// The .NET runtimes that the update client needs.
/// </summary>
internal static class NetRuntime
{
    /// <summary>
    /// True when `dotnet --list-runtimes` lists a runtime whose line holds name; false when it does
    /// not or there is no dotnet.
    /// </summary>
    internal static bool NetCoreInstalled(string name)
    {
        try
        {
            using var proc = Process.Start(new ProcessStartInfo("dotnet", "--list-runtimes") { RedirectStandardOutput = true })!;
            var runtimes = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            return runtimes.Split('\n').Any(line => line.Contains(name));
        }
        catch (Win32Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Runs the runtime installer that the caller passed, quietly, and waits for it.
    /// </summary>
    internal static void InstallRuntime(byte[] setup)
    {
        var file = Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".exe");
        System.IO.File.WriteAllBytes(file, setup);
        using var proc = Process.Start(file, "/install /quiet /norestart");
        proc.WaitForExit();
    }
}
