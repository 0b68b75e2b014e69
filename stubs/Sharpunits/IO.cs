// Stand-in for the outside Sharpunits library (no registry serves it): the IO members the library calls, over System.IO.

namespace Sharpunits.IO;

public static class File
{
    public static bool Exists(string path) => System.IO.File.Exists(path);

    public static void Delete(string path) => System.IO.File.Delete(path);

    public static void Copy(string source, string target) => System.IO.File.Copy(source, target);

    public static void Move(string source, string target) => System.IO.File.Move(source, target);

    public static System.IO.FileStream OpenRead(string path) => System.IO.File.OpenRead(path);

    public static string ReadAllText(string path) => System.IO.File.ReadAllText(path);

    public static void WriteAllText(string path, string text) => System.IO.File.WriteAllText(path, text);

    public static string GetDirectory(string path) => System.IO.Path.GetDirectoryName(path)!;

    public static string GetName(string path) => System.IO.Path.GetFileName(path);

    public static string GetExtension(string path) => System.IO.Path.GetExtension(path);
}

public static class Directory
{
    public static bool Exists(string path) => System.IO.Directory.Exists(path);

    /// <summary>
    /// Creates the folder with its parents; does nothing when it is there.
    /// </summary>
    public static void Create(string path) => System.IO.Directory.CreateDirectory(path);

    public static void Delete(string path, bool recursive) => System.IO.Directory.Delete(path, recursive);

    public static void Move(string source, string target) => System.IO.Directory.Move(source, target);

    /// <summary>
    /// A missing folder has no files.
    /// </summary>
    public static List<string> GetFiles(string path, string pattern, bool recursive)
    {
        if (!Exists(path))
            return new List<string>();

        return System.IO.Directory.GetFiles(path, pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
    }

    public static bool IsEmpty(string path) => Exists(path) && !System.IO.Directory.EnumerateFileSystemEntries(path).Any();
}

public static class Path
{
    public static string Combine(params string[] parts) => System.IO.Path.Combine(parts);

    /// <summary>
    /// True when path is folder itself or lies anywhere below it.
    /// </summary>
    public static bool EqualOrChild(string path, string folder)
    {
        var full = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(path));
        var root = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(folder));

        return full.Equals(root, StringComparison.OrdinalIgnoreCase)
            || full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
}
