/*
 * Public entry points for checking and applying updates to one configured installation.
 * CheckUpdate and CheckPreUpdate only look up the installation and delegate to IntUpdate.
 * UpdateProduct takes the config with IntConfig.Load, reruns the pre-check and fetches the
 * product, the channel and both versions. It then writes the new version onto the installation,
 * runs IntUpdate.ExecuteUpdate and saves. Every early exit after Load calls IntConfig.Unlock, and
 * exceptions are logged, unlocked and rethrown.
 */
using Installer.Client.Core.Internal;
using Installer.Models.Responses;
using Installer.Client.Core.Utilities;

namespace Installer.Client.Core.Api;
public static class Update {
    /// <summary>
    /// Check if an update is available for the specified installation
    /// </summary>
    /// <param name="instId">GUID of the installation</param>
    /// <returns><see cref="GetUpdateResponse"/>?</returns>
    public static async Task<GetUpdateResponse?> CheckUpdate(Guid instId, bool fromUpdater = true)
    {
        Installation inst = IntConfig.GetInstallation(instId);
        if (inst == null)
            return null;

        return await IntUpdate.CheckUpdate(inst, fromUpdater, false);
    }

    public static async Task<long> GetUpdateSize(Guid source, Guid target)
    {
        var compare = await ApiClient.ApiVersion.Compare(source, target, WebApi.GetConnection());
        if (compare.Code != ApiClient.ResultType.Success)
            return -1;
        
        // Only entries with a positive Size count. For example, sizes 100, 0 and 50 give 150. A
        // failed compare returns -1, which callers can tell apart from a zero-byte difference.
        return compare.Value.Where(x => x.Size > 0).Sum(x => x.Size);
    }

    public static async Task<CheckResult> CheckPreUpdate(Guid instId, GetUpdateResponse update)
    {
        if (!IntConfig.LoadAndUnlock())
            return new CheckResult {Code = CheckResultCode.Failed};
        
        Installation? inst = IntConfig.GetInstallation(instId);
        
        if(inst == null)
            return new CheckResult {Code = CheckResultCode.Failed};
        
        return await IntUpdate.CheckPreUpdate(inst, update.AvailableVersion);
    }
    
    /// <summary>
    /// Update the specified installation to a new version
    /// </summary>
    /// <param name="instId">GUID of the installation</param>
    /// <param name="newVId">GUID of the new version</param>
    /// <param name="progress">progress to track completion</param>
    /// <returns>true on success.</returns>
    public static async Task<bool> UpdateProduct(Guid instId, Guid newVId, IProgress<ProgressData> progress)
    {
        try
        {
            if (!IntConfig.Load())
                return false;

            ApiClient.Connection conn = WebApi.GetConnection();

            Installation? inst = IntConfig.GetInstallation(instId);

            if (inst == null) {
                IntConfig.Unlock();
                return false;
            }

            // Any code other than ItsAllFine aborts here, including RunningProcesses and Denied.
            if ((await IntUpdate.CheckPreUpdate(inst, newVId)).Code != CheckResultCode.ItsAllFine) {
                IntConfig.Unlock();
                return false;
            }

            ProductResponse? prod = (await ApiClient.ApiProduct.GetProduct(inst.ProductId, conn)).Value;
            ChannelResponse? chan = (await ApiClient.ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
            ProductVersionResponse? oldV = (await ApiClient.ApiVersion.GetVersion(inst.VersionId, conn)).Value;
            ProductVersionResponse? newV = (await ApiClient.ApiVersion.GetVersion(newVId, conn)).Value;

            if (prod == null || chan == null || oldV == null || newV == null) {
                IntConfig.Unlock();
                return false;
            }

            inst.VersionId = newVId;
            inst.Name      = prod.Name;
            inst.Version   = newV.ProductVersionNumber;

            // The new version fields are written with Save(false) before the long-running
            // ExecuteUpdate starts. The final Save(true) comes after SetInstallation.
            IntConfig.Save(false);
            bool result = await IntUpdate.ExecuteUpdate(inst, oldV, newV, progress);

            // The installation is stored and saved whatever ExecuteUpdate returns, so the config
            // holds newVId in both cases.
            IntConfig.SetInstallation(inst);
            IntConfig.Save(true);

            return result;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            IntConfig.Unlock();
            throw;
        }
    }
}
