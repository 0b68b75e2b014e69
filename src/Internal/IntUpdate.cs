/*
 * Holds the update logic behind the public Update API. It asks the server whether a newer version
 * exists, checks whether an installation may move to a target version, and carries out that move.
 * CheckPreUpdate reads IntConfig._loadedConfig, so the config must already be loaded.
 * ExecuteUpdate moves the installation, refreshes local and registry data, and trims the file list
 * to what still needs fetching. It then downloads and installs those files, and each of these last
 * stages runs only if the one before it succeeded.
 */
using System.Runtime.CompilerServices;
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Client.Core.Utilities.Unpack;
using Installer.Models;
using Installer.Models.Responses;
using Sharpunits.Utilities;

namespace Installer.Client.Core.Internal;

internal static class IntUpdate
{
    internal static async Task<GetUpdateResponse?> CheckUpdate(Installation inst, bool updater, bool scheduled)
    {
        Connection conn = WebApi.GetConnection();
        var request = new Installer.Models.Requests.GetUpdateRequest {
            ChannelId = inst.ChannelId, LicenseId = null, CurrentVersionId = inst.VersionId, MachineId = Machine.GetMachineId(), FromUpdater = updater, Scheduled = scheduled
        };
        var getResult = await ApiUpdate.CheckUpdate(request, conn);
        
        // Any non-Success code becomes null, the same value the public CheckUpdate returns for an
        // unknown installation.
        if (getResult.Code != ResultType.Success)
            return null;

        return getResult.Value;
    }

    public static async Task<CheckResult> CheckPreUpdate(Installation inst, Guid newVersionId)
    {
        Connection conn = WebApi.GetConnection();
        CheckResult result = new CheckResult { Code = CheckResultCode.ItsAllFine, InstallationId = null };

        // Running processes are checked before any server call. A non-empty list returns
        // RunningProcesses with that list attached.
        List<int> procs = LocalEnvironment.HasRunningProcesses(inst);
        if (procs.Count > 0) {
            result.Code      = CheckResultCode.RunningProcesses;
            result.Processes = procs;
            return result;
        }

        ProductVersionResponse targetVers = (await ApiVersion.GetVersion(newVersionId, conn)).Value;
        // A version the server does not return fails like one that is not installable.
        if (targetVers == null || !targetVers.Installable) {
            result.Code = CheckResultCode.Failed;
            return result;
        }

        // Each matching installation overwrites Code and InstallationId, so when several match,
        // the last one in config order decides the result, unless one was denied: that one stands.
        foreach (Installation curr in IntConfig._loadedConfig.Installations) {
            if (result.Code == CheckResultCode.Denied)
                break;

            if (curr.InstallationId == inst.InstallationId)
                continue;

            // This is another installation of the same product on the same channel. Its id is
            // reported, and the result is Denied only if it already has the target version.
            if (curr.ProductId == inst.ProductId && curr.ChannelId == inst.ChannelId) {
                result.InstallationId = curr.InstallationId;
                if (curr.VersionId == newVersionId) result.Code = CheckResultCode.Denied;
                else result.Code                                = CheckResultCode.ItsAllFine;

                continue;
            }

            // This is the same product on a different channel, which is allowed only if either
            // channel has AppendNameToVersion set. For example, if both are false the result is
            // Denied, and the loop stops on its next pass.
            if (curr.ProductId == inst.ProductId) {
                result.InstallationId = curr.InstallationId;
                ChannelResponse currChan = (await ApiChannel.GetChannel(curr.ChannelId, conn)).Value;
                ChannelResponse instChan = (await ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
                if (currChan.AppendNameToVersion || instChan.AppendNameToVersion) result.Code = CheckResultCode.ItsAllFine;
                else result.Code                                                               = CheckResultCode.Denied;
            }
        }

        return result;
    }

    internal static async Task<bool> ExecuteUpdate(Installation inst, ProductVersionResponse oldV, ProductVersionResponse newV, IProgress<ProgressData> progress)
    {
        bool success = false;
        List<FileResponse> installList = new();

        FileSystem.InitializeDirectories();

        Connection             conn     = WebApi.GetConnection();
        ProductResponse        prod     = (await ApiProduct.GetProduct(inst.ProductId, conn)).Value;
        ChannelResponse     chan     = (await ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
        MetaData meta     = new MetaData(prod, newV, chan);
        // Every return below pairs this StartAction with a Logging.EndAction.
        Logging.StartAction($"update {prod.Name} from {oldV.ProductVersionNumber} to {newV.ProductVersionNumber}");

        await ApiVersion.LogUpdate(oldV.ProductVersionId, newV.ProductVersionId, inst.ChannelId, Machine.GetMachineId(), conn);

        progress.Report(new ProgressData(0, 0, Localization.GetString("preparing_download")));
        var fileResult = await ApiVersion.GetAllFiles(newV.ProductVersionId, conn);
        if (fileResult.Code != ResultType.Success) {
            Logging.EndAction();
            return false;
        }
        
        var diffResult = await ApiVersion.Compare(oldV.ProductVersionId, newV.ProductVersionId, conn);
        if (diffResult.Code == ResultType.Success) {
            // Files that the compare marks as Added go in first. A failed compare is tolerated and
            // leaves the list empty, so every file then comes from the full list.
            installList.AddRange(diffResult.Value.Where(x => x.State == FileState.Added));
        }

        // The later download and install steps depend on this result, but the local and registry
        // data below are refreshed either way.
        success = Download.MoveInstallation(inst, meta, progress);

        Windows.UpdateLocals(inst, meta);
        // The registration gets the summed size of all files in the new version, not just the
        // changed ones.
        RegUtil.UpdateRegistration(Windows.BuildWinReg(inst, meta, fileResult.Value.Sum(x => x.Size)));

        if (success) {
            // Files that the compare already listed are not added twice.
            installList.AddRange(fileResult.Value.Where(x => !installList.Any(y => y.Directory == x.Directory && y.Name == x.Name)));
            // ProcessExisting narrows the list to requiredFiles, and only those are downloaded and
            // installed.
            installList = (await Download.ProcessExisting(inst, meta, installList, progress)).requiredFiles;
        }

        if (success)
            success = await Download.DownloadFiles(inst, progress, installList);

        if (success)
            success = await Download.InstallFiles(inst, meta, installList, progress);
        
        Logging.EndAction();
        return success;
    }
}
