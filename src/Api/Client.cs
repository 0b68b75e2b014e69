using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;
using Installer.Models;
using System.Runtime.ExceptionServices;
using Installer.Client.ApiClient;
using Installer.Models.Responses;

namespace Installer.Client.Core.Api;

public static class Client {
    /// <summary>
    /// Get if installer is installed
    /// </summary>
    /// <returns>true if installer is installed</returns>
    public static bool GetInstallStatus() { return IntClient.IsInstalled(); }

    /// <summary>
    /// Get the Installation data for the update client
    /// </summary>
    /// <returns><see cref="Installation"/></returns>
    public static Installation? GetInstallation() { return IntClient.GetInstallation(); }

    /// <summary>
    /// Get the path for the update client
    /// </summary>
    /// <returns>path as string</returns>
    public static string GetPath() { return IntClient.InstallerPath(); }

    /// <summary>
    /// Get the product information of the update client
    /// </summary>
    public static async Task<ProductResponse?> GetProduct()
    {
        var get = await ApiClient.ApiProduct.GetProduct(IntClient.InstallerProductId, WebApi.GetConnection());
        if (get.Code != ResultType.Success)
            return null;

        return get.Value;
    }

    /// <summary>
    /// Get the current version for the installed update client
    /// </summary>
    /// <returns><see cref="ProductVersionResponse"/>?</returns>
    public static async Task<ProductVersionResponse?> GetCurrentVersion()
    {
        Guid? id = IntClient.GetInstallation()?.VersionId;
        if (id is null)
            return null;
        
        var get = await ApiClient.ApiVersion.GetVersion((Guid)id, WebApi.GetConnection());
        if (get.Code != ResultType.Success)
            return null;
        
        return get.Value;
    }

    /// <summary>
    /// Get the latest version of the update client
    /// </summary>
    /// <returns><see cref="ProductVersionResponse"/>?</returns>
    public static async Task<ProductVersionResponse?> GetLatestVersion()
    {
        ProductResponse? prod = await GetProduct();
        if (prod is null)
            return null;

        // Assumes the installer product always has a default channel; a null DefaultChannelId
        // throws here.
        var getVers = await ApiClient.ApiProduct.GetCurrent(IntClient.InstallerProductId, prod.DefaultChannelId!.Value, WebApi.GetConnection());
        if (getVers.Code != ResultType.Success)
            return null;

        return getVers.Value;
    }

    /// <summary>
    /// Ensure the latest version of the Update client is installed<br/>
    /// (will install or update where required)
    /// </summary>
    /// <param name="progress">progress to track completion</param>
    /// <returns>true on success</returns>
    public static async Task<bool> EnsureStatus(byte[] runtimesetup,IProgress<ProgressData> progress)
    {
        // Installs the desktop runtime first when it is missing, because the client needs it
        // before anything else can run.
        bool result = false;
        if(!NetRuntime.NetCoreInstalled("WindowsDesktop.App 6")) {
            NetRuntime.InstallRuntime(runtimesetup);
        }
        // Errors from install or update are swallowed here; they are already logged by those
        // methods, and the repair below still runs.
        try {
            if (!GetInstallStatus())
                result = await Install(progress);
            else if (await HasUpdate(false, false))
                result = await Update(progress);
            else
                result = true;
        }
        catch {
        }

        // Any existing client installation is repaired afterwards, and the repair result replaces
        // the install or update result.
        Installation? obleroInstaller = GetInstallation();
        if (obleroInstaller != null)
            result = await Repair.Execute(obleroInstaller, progress);
        return result;
    }

    /// <summary>
    /// Install the latest version of the update client
    /// </summary>
    /// <param name="progress">progress to track completion</param>
    /// <returns>true on success</returns>
    public static async Task<bool> Install(IProgress<ProgressData> progress)
    {
        try
        {
            if (!IntConfig.Load())
                return false;

            bool success = await IntClient.Install(progress);

            // The config is saved even when the install fails, so a partial installation record is
            // kept.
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

    /// <summary>
    /// Check if an update is available
    /// </summary>
    /// <returns>true if an update is available</returns>
    public static async Task<bool> HasUpdate(bool fromUpdater, bool scheduled)
    {
        try
        {
            // A read-only check, so the config is loaded without holding the lock.
            if (!IntConfig.LoadAndUnlock())
                return false;

            return await IntClient.CheckUpdate(fromUpdater, scheduled);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            throw;
        }
    }

    /// <summary>
    /// Update the update client
    /// </summary>
    /// <param name="progress">progress to track completion</param>
    /// <returns>true on success</returns>
    public static async Task<bool> Update(IProgress<ProgressData> progress)
    {
        try
        {
            if (!IntConfig.Load())
                return false;

            bool success = await IntClient.Update(progress);

            // An update only counts as successful if the config save also succeeds. A failed one
            // releases the lock without saving.
            if (!success)
                IntConfig.Unlock();

            return success && IntConfig.Save(true);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            IntConfig.Unlock();
            throw;
        }
    }

    /// <summary>
    /// Uninstall the update client
    /// </summary>
    public static async Task<bool> Uninstall()
    {
        if (!IntConfig.Load())
            return false;

        // On failure the lock is released without saving, leaving the recorded state untouched.
        bool result = await IntClient.Uninstall();

        if (result)
            result    = IntConfig.Save(true);
        else IntConfig.Unlock();

        return result;
    }
}
