/*
 * Repairs an installation in place. After moving it to the location its metadata expects and
 * refreshing local settings and registration, it compares the files on disk with the version's
 * list, then downloads and installs only those missing or outdated.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Internal;

internal static class IntRepair
{
    internal static async Task<bool> ExecuteRepair(Installation inst, MetaData meta, IProgress<ProgressData> progress)
    {
        Logging.StartAction("repair " + meta.Product.Name + " " + meta.Version.ProductVersionNumber);
        FileSystem.InitializeDirectories();
        if (!meta.Version.Installable) return false;

        //Create installation directory
        progress.Report(new ProgressData(0, 0, Localization.GetString("create_directory")));
        if (!Sharpunits.IO.Directory.Exists(inst.Location)) Sharpunits.IO.Directory.Create(inst.Location);
        if (!Sharpunits.IO.Directory.Exists(inst.Location)) return false;
        progress.Report(new ProgressData(0, 0, Localization.GetString("preparing_download")));
        var fileResult = await ApiVersion.GetAllFiles(meta.Version.ProductVersionId, WebApi.GetConnection());
        if (fileResult.Code != ResultType.Success) { Logging.EndAction(); return false; }

        var success = Download.MoveInstallation(inst, meta, progress);
        Windows.UpdateLocals(inst, meta);
        RegUtil.UpdateRegistration(Windows.BuildWinReg(inst, meta, fileResult.Value.Sum(x => x.Size)));
        // Only the list is used; the scan's own success flag does not affect the result.
        var (_, requiredFiles) = await Download.ProcessExisting(inst, meta, fileResult.Value, progress);

        // With &&, a failed move skips the download, and a failed download skips the install.
        success = success && await Download.DownloadFiles(inst, progress, requiredFiles);
        success = success && await Download.InstallFiles(inst, meta, requiredFiles, progress);
        Logging.EndAction();
        return success;
    }
}
