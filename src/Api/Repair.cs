using Installer.Client.Core.Internal;
using Installer.Models;

namespace Installer.Client.Core.Api;

public static class Repair {
    /// <summary>
    /// Verify that files of this installation are exactly what they are supposed to be<br/>
    /// Note: that modded files of installed mods will likely be considered invalid
    /// </summary>
    /// <param name="inst">the installation to verify</param>
    /// <param name="progress">progress to track completion</param>
    /// <returns>true on success</returns>
    public static async Task<bool> Execute(Installation inst, IProgress<ProgressData> progress)
    {
        try {
            if (!IntConfig.Load())
                return false;

            ApiClient.Connection conn = Utilities.WebApi.GetConnection();
            Installer.Models.Responses.ProductResponse prod = (await ApiClient.ApiProduct.GetProduct(inst.ProductId, conn)).Value;
            Installer.Models.Responses.ChannelResponse chan = (await ApiClient.ApiChannel.GetChannel(inst.ChannelId, conn)).Value;
            Installer.Models.Responses.ProductVersionResponse      vers = (await ApiClient.ApiVersion.GetVersion(inst.VersionId, conn)).Value;

            // Null parts are checked after fetching, unlike update and uninstall, so a missing
            // server entity fails cleanly and releases the lock.
            if (prod == null || chan == null || vers == null)
            {
                IntConfig.Unlock();
                return false;
            }

            bool success = await IntRepair.ExecuteRepair(inst, new MetaData(prod, vers, chan), progress);

            // Saving also releases the lock taken by Load.
            IntConfig.Save(true);

            return success;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            IntConfig.Unlock();
            throw;
        }
    }
}
