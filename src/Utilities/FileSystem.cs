using Installer.Models.Responses;
using Sharpunits.IO;

namespace Installer.Client.Core.Utilities;

/// <summary>
/// The publisher's folders in %ProgramFiles%, %ProgramData% and %APPDATA%, and the paths of
/// installations below them.
/// </summary>
internal static class FileSystem
{
    private const string Publisher = "Oblero Systems";

    internal static string ObleroRoot() => Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramFiles%"), Publisher);

    internal static string ObleroData => Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramData%"), Publisher);

    internal static string UserData => Path.Combine(Environment.ExpandEnvironmentVariables("%APPDATA%"), Publisher);

    /// <summary>
    /// A channel that appends its name gets a folder of its own beside the others.
    /// </summary>
    internal static string BuildInstallDir(MetaData meta) => Path.Combine(ObleroRoot(), Variables.ExpandString("{prod_name}{channel}", meta));

    internal static string BuildFilePath(Installation inst, MetaData meta, FileResponse file)
        => Path.Combine(inst.Location, Variables.ExpandString(file.Directory, inst, meta), file.Name);

    internal static void InitializeDirectories()
    {
        Directory.Create(ObleroRoot());
        Directory.Create(ObleroData);
        Directory.Create(UserData);
    }

    /// <summary>
    /// Leaves an installed file writable, so that a later update or repair can replace or delete it.
    /// </summary>
    internal static void SetPermissions(string path)
        => System.IO.File.SetAttributes(path, System.IO.File.GetAttributes(path) & ~System.IO.FileAttributes.ReadOnly);

    /// <summary>
    /// Moves a file that cannot be deleted into the temp folder under a new name.
    /// </summary>
    internal static bool MoveFileToTemp(string path)
    {
        try
        {
            File.Move(path, Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".tmp"));
            return true;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return false;
        }
    }
}
