using Sharpunits.IO;

namespace Installer.Client.Core.Internal;

/// <summary>
/// A lock on a file: a lock file beside it that names the process holding it. A lock whose
/// process has ended keeps nobody out.
/// </summary>
internal static class Semaphore
{
    private static string LockPath(string file) => file + ".lock";

    internal static bool IsLocked(string file) => File.Exists(LockPath(file)) && !HasEnded(Holder(file));

    internal static bool OwnsLock(string file) => Holder(file) == Environment.ProcessId.ToString();

    /// <summary>
    /// The text of the lock file, the id of the process holding it; null when it cannot be read.
    /// </summary>
    private static string? Holder(string file)
    {
        try
        {
            return File.ReadAllText(LockPath(file));
        }
        catch (System.IO.IOException)
        {
            return null;
        }
    }

    private static bool HasEnded(string? holder)
    {
        if (!int.TryParse(holder, out var id))
            return false;

        try
        {
            using var process = System.Diagnostics.Process.GetProcessById(id);
            return process.HasExited;
        }
        catch (ArgumentException)
        {
            // No process runs under that id.
            return true;
        }
    }

    /// <summary>
    /// Succeeds when no lock is there, this process holds it or its process has ended.
    /// </summary>
    internal static bool LockFile(string file)
    {
        Directory.Create(File.GetDirectory(file));
        try
        {
            // CreateNew fails when another process made the lock file first.
            using var stream = new System.IO.StreamWriter(new System.IO.FileStream(LockPath(file), System.IO.FileMode.CreateNew));
            stream.Write(Environment.ProcessId);
            return true;
        }
        catch (System.IO.IOException)
        {
            var holder = Holder(file);
            if (!HasEnded(holder))
                return holder == Environment.ProcessId.ToString();
        }

        File.Delete(LockPath(file));
        return LockFile(file);
    }

    /// <summary>
    /// Removes the lock when this process holds it.
    /// </summary>
    internal static bool UnlockFile(string file)
    {
        if (!OwnsLock(file))
            return false;

        File.Delete(LockPath(file));
        return true;
    }
}
