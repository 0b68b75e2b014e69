using Installer.Client.Core.Internal;
using Installer.Models.Responses;
using Installer.Client.Core.Utilities;

namespace Installer.Client.Core.Api;

/// <summary>
/// PreCheck reads config without holding the lock; RemoveInstall holds it until Save or Unlock.
/// </summary>
public static class Uninstall {
    /// <summary>
    /// Check if the specified installation can be uninstalled
    /// </summary>
    /// <param name="instId">GUID of the installation</param>
    /// <returns><see cref="CheckResult"/>.Code whether uninstallation is possible and if not why</returns>
    public static async Task<CheckResult> PreCheck(Guid instId)
    {
        if (!IntConfig.LoadAndUnlock())
            return new CheckResult {Code = CheckResultCode.Failed};
        
        Installation? inst = IntConfig.GetInstallation(instId);
        
        if(inst == null)
            return new CheckResult {Code = CheckResultCode.Failed};
        
        return await IntUninstall.CheckPreUninstall(inst);
    }

    /// <summary>
    /// Uninstall an installation and remove install data
    /// </summary>
    /// <param name="instId">GUID of the installation</param>
    /// <returns>true on success</returns>
    public static bool RemoveInstall(Guid instId)
    {
        if (!IntConfig.Load())
            return false;
        
        // Saves only on success; a failed uninstall leaves the record and releases the lock.
        Installation inst = IntConfig.GetInstallation(instId);
        
        if (inst == null) {
            IntConfig.Unlock();
            return false;
        }

        bool success = IntUninstall.UninstallProduct(inst);

        if (success)
            success = IntConfig.Save(true);
        else IntConfig.Unlock();

        return success;
    }
}
