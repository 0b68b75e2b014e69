using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;

namespace Installer.Client.Core.Api;
/// <summary>
/// Install entry point; holds the config lock for the whole install and releases it through
/// Save(true) or Unlock.
/// </summary>
public static class Install {
    /// <summary>
    /// Check if an installation of a version of a product using a channel is possible
    /// </summary>
    /// <param name="prod">The specified product</param>
    /// <param name="versId">GUID of the version</param>
    /// <param name="chanId">GUID of the channel</param>
    /// <returns><see cref="CheckResult"/>.Code whether installation is possible and if not why</returns>
    public static CheckResult PreCheck(ProductResponse prod, Guid versId, Guid chanId)
    {
        if (!IntConfig.LoadAndUnlock())
            return new CheckResult{Code = CheckResultCode.Failed};

        return IntInstall.PreCheck(prod, versId, chanId);
    }

    /// <summary>
    /// Execute an installation
    /// </summary>
    /// <param name="prod">The product to install</param>
    /// <param name="vers">The version to install</param>
    /// <param name="chan">The channel to install from</param>
    /// <param name="opts">The installation options</param>
    /// <param name="makeDefault">Set this as default installation of the product</param>
    /// <param name="progress">progress to track completion</param>
    /// <returns>true on success</returns>
    public static async Task<bool> Execute(ProductResponse prod, ProductVersionResponse vers, ChannelResponse chan, InstallationOptions opts, bool makeDefault,
                                    IProgress<ProgressData> progress)
    {
        try
        {
            if (!IntConfig.Load())
                return false;

            CheckResultCode code = IntInstall.PreCheck(prod, vers.ProductVersionId, chan.ChannelId).Code;

            // ProductsMissing is still allowed to proceed; every other non-fine code aborts and
            // releases the lock.
            if (code != CheckResultCode.ItsAllFine && code != CheckResultCode.ProductsMissing)
            {
                IntConfig.Unlock();
                return false;
            }

            MetaData meta = new MetaData(prod, vers, chan);

            Installation? inst = IntInstall.Create(meta, opts, makeDefault);

            if (inst == null)
            {
                IntConfig.Unlock();
                return false;
            }

            // The installation is recorded and saved even if the install fails, so repair or
            // uninstall can find it later.
            bool result = await IntInstall.ExecuteInstall(inst, meta , progress);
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
