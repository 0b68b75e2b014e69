using Sharpunits.IO;

namespace Installer.Client.Core.Internal;

/// <summary>
/// A lock on a file: a lock file beside it that names the process holding it. A lock whose
/// process has ended keeps nobody out.
/// </summary>
internal static class Semaphore
{
    private static string LockPath(string file) => file + ".lock";

    internal static bool IsLocked(string file) => File.Exists(LockPath(file)) && !IsStale(file);

    private static bool IsStale(string file)
    {
        try
        {
            if (!int.TryParse(File.ReadAllText(LockPath(file)), out var id))
                return false;
            using var process = System.Diagnostics.Process.GetProcessById(id);
            return process.HasExited;
        }
        catch (ArgumentException)
        {
            // No process runs under that id.
            return true;
        }
        catch (System.IO.IOException)
        {
            return false;
        }
    }

    internal static bool OwnsLock(string file)
    {
        try
        {
            return File.ReadAllText(LockPath(file)) == Environment.ProcessId.ToString();
        }
        catch (System.IO.IOException)
        {
            return false;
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
            if (!IsStale(file))
                return OwnsLock(file);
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
