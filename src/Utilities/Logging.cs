using Sharpunits.IO;

namespace Installer.Client.Core.Utilities;

/// <summary>
/// Timestamped lines appended to installer.log in FileSystem.ObleroData. StartAction and EndAction
/// mark where an install, update or repair begins and ends.
/// </summary>
internal static class Logging
{
    private static readonly object _lock = new();
    private static string _action = "";

    internal static void LogInfo(string message) => Write("INFO", message);

    internal static void LogWarning(string message) => Write("WARNING", message);

    internal static void LogError(string message) => Write("ERROR", message);

    internal static void LogDebug(string message) => Write("DEBUG", message);

    internal static void LogException(Exception ex) => Write("ERROR", ex.ToString());

    internal static void StartAction(string name)
    {
        _action = name;
        Write("INFO", "Start of " + name);
    }

    internal static void EndAction() => Write("INFO", "End of " + _action);

    private static void Write(string level, string message)
    {
        // Download's workers log at the same time.
        lock (_lock)
        {
            Directory.Create(FileSystem.ObleroData);
            System.IO.File.AppendAllText(Path.Combine(FileSystem.ObleroData, "installer.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
        }
    }
}
