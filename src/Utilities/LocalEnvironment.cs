using System.ComponentModel;
using System.Diagnostics;
using Sharpunits.IO;

namespace Installer.Client.Core.Utilities;

internal static class LocalEnvironment
{
    /// <summary>
    /// The ids of the running processes whose executable lies in the installation's folder.
    /// </summary>
    internal static List<int> HasRunningProcesses(Installation inst)
    {
        var ids = new List<int>();
        foreach (var proc in Process.GetProcesses())
        {
            using (proc)
            {
                try
                {
                    var file = proc.MainModule?.FileName;
                    if (file != null && Path.EqualOrChild(file, inst.Location))
                        ids.Add(proc.Id);
                }
                catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
                {
                    // Processes of other users, and those that ended meanwhile, cannot be read.
                }
            }
        }

        return ids;
    }
}
