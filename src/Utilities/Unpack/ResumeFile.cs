/*
 * Finishes an interrupted write: when a .part file sits beside the target, the old target is
 * deleted and the part file is renamed onto its name.
 */
using Sharpunits.IO;

namespace Installer.Client.Core.Utilities.Unpack;

internal static class ResumeFile
{
    /// <summary>
    /// Where &lt;installationPath&gt;/&lt;name&gt;.part exists, it replaces &lt;installationPath&gt;/&lt;name&gt;.
    /// </summary>
    internal static void Resume(string installationPath, string name)
    {
        var target = Path.Combine(installationPath, name);
        var part = target + ".part";
        if (!File.Exists(part))
            return;

        File.Delete(target);
        File.Move(part, target);
    }
}
