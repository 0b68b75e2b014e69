using Sharpunits.IO;

namespace Installer.Client.Core.Utilities;

internal static class Cleanup
{
    /// <summary>
    /// Deletes the *.tmp files that a locked file was renamed to; one still locked stays.
    /// </summary>
    internal static void CleanTempFiles(Installation inst)
    {
        foreach (var file in Directory.GetFiles(inst.Location, "*.tmp", true))
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
            {
                Logging.LogDebug("Temporary file \"" + file + "\" is still locked");
            }
        }
    }
}
