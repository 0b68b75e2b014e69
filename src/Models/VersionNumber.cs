namespace Installer.Models;

/// <summary>
/// A parsed semantic version; see Installer.Utilities.SemanticVersioning.
/// </summary>
public class VersionNumber
{
    private readonly int _minor;
    private readonly int _patch;

    public VersionNumber(int major, int minor, int patch)
    {
        Major = major;
        _minor = minor;
        _patch = patch;
    }

    public int Major { get; }

    /// <summary>
    /// "major.minor.patch", without pre-release or build part.
    /// </summary>
    public string ToStableString() => $"{Major}.{_minor}.{_patch}";
}

/// <summary>
/// How a file of a version differs from the one before it.
/// </summary>
public enum FileState
{
    Unchanged,
    Added,
    Changed,
    Deleted,
}
