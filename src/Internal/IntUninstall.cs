/*
 * Checks whether an installation can be uninstalled, then removes it: its files and folder,
 * registry entry, file associations, shortcuts and config record.
 */
using Installer.Client.Core.Utilities;
using Installer.Models;

namespace Installer.Client.Core.Internal;

internal static class IntUninstall
{
    /// <summary>
    /// Running processes are checked first and returned at once. IsDependency is set only when this
    /// is the last installation of its product and some installation lists that product as a
    /// dependency, so with two side-by-side installations one can still go.
    /// </summary>
    public static async Task<CheckResult> CheckPreUninstall(Installation inst)
    {
        var result = new CheckResult { Code = CheckResultCode.ItsAllFine, InstallationId = null };
        var procs = LocalEnvironment.HasRunningProcesses(inst);
        if (procs.Any())
        {
            result.Code = CheckResultCode.RunningProcesses;
            result.Processes = procs;
            return result;
        }

        var installations = IntConfig.GetInstallations();
        if (installations == null)
        {
            result.Code = CheckResultCode.Failed;
            return result;
        }

        if (installations.Count(x => x.ProductId == inst.ProductId) == 1 &&
            installations.Any(x => x.Dependencies.Contains(inst.ProductId)))
        {
            result.Code = CheckResultCode.IsDependency;
        }

        return result;
    }

    internal static bool UninstallProduct(Installation inst)
    {
        //Delete all remaining files and subfolders
        var files = Sharpunits.IO.Directory.GetFiles(inst.Location, "*", true);
        // A file that cannot be deleted is moved to temp instead, so it does not stay in the
        // folder deleted below.
        foreach (var file in files)
        {
            try { Sharpunits.IO.File.Delete(file); }
            catch (Exception) { FileSystem.MoveFileToTemp(file); }
        }
        Sharpunits.IO.Directory.Delete(inst.Location, true);

        // The shared root folder is removed only when nothing else remains in it.
        if (Sharpunits.IO.Directory.IsEmpty(FileSystem.ObleroRoot()))
            Sharpunits.IO.Directory.Delete(FileSystem.ObleroRoot(), false);

        RegUtil.RemoveRegistration(inst.InstallationId);
        Windows.RemoveFileExtensions(inst, true);
        Windows.RemoveShortcuts(inst);

        // This runs before removal, so inst itself is left out of the list: the new default must be
        // an installation that stays.
        var others = IntConfig.GetInstallations().Where(x => x.ProductId == inst.ProductId && x.InstallationId != inst.InstallationId).ToList();
        if (others.Count >= 1) IntConfig.SetDefault(others[0]);

        return IntConfig.RemoveInstallation(inst.InstallationId);
    }
}
