using Installer.Client.Core.Internal;
using Installer.Client.Core.Utilities;

namespace Installer.Client.Core.Api;

/// <summary>
/// Mutating calls Load (and lock) and then Save(true) or Unlock; read-only calls use LoadAndUnlock,
/// so the lock is not held between calls.
/// </summary>
public static class Config {
    /// <summary>
    /// Check if the config is locked
    /// </summary>
    /// <returns>true if the config is locked</returns>
    public static bool IsLocked() { return IntConfig.IsLocked(); }

    /// <summary>
    /// Get an installation matching the caller path and product
    /// </summary>
    /// <returns><see cref="Installation"/>?</returns>
    public static Installation? MatchInstallation(string callerPath, Guid productId) { return IntConfig.MatchInstallation(callerPath, productId); }
    
    /// <summary>
    /// Get all installations 
    /// </summary>
    /// <returns><see cref="List{Installation}" /></returns>
    public static List<Installation> GetInstallations() { return IntConfig.GetInstallations(); }

    /// <summary>
    /// Get a specified installation <br/>
    /// WARNING: FOR LEGACY
    /// </summary>
    /// <param name="instId">GUID of the installation</param>
    /// <returns><see cref="Installation"/>?</returns>
    public static Installation? GetInstallation(Guid instId) { return IntConfig.GetInstallation(instId); }

    /// <summary>
    /// Switch the channel of an installation
    /// </summary>
    /// <param name="instId">GUID of the installation</param>
    /// <param name="channel">new channel</param>
    /// <returns>true on success</returns>
    public static bool ChangeChannel(Guid instId, Guid channel)
    {
        // Only the record is changed; no files are moved for the new channel.
        if (!IntConfig.Load())
            return false;
        
        Installation? inst = IntConfig.GetInstallation(instId);

        if (inst == null) {
            IntConfig.Unlock();
            return false;
        }

        inst.ChannelId = channel;

        // Save runs only if SetInstallation succeeds, because && short-circuits.
        return IntConfig.SetInstallation(inst) && IntConfig.Save(true);
    }

    /// <summary>
    /// Set an installation as default
    /// </summary>
    /// <param name="inst">the Installation</param>
    /// <returns>true on success</returns>
    public static bool MakeDefault(Installation inst)
    {
        if(!IntConfig.Load())
            return false;
        
        // The default is written both to the config and to the registry before saving.
        IntConfig.SetDefault(inst);
        RegUtil.WriteDefaultInst(inst);
        
        return IntConfig.Save(true);
    }

    /// <summary>
    /// Check if an installation is the default
    /// </summary>
    /// <param name="inst">the Installation</param>
    /// <returns>true if this installation is the default</returns>
    public static bool IsDefault(Installation inst)
    {
        if (!IntConfig.LoadAndUnlock())
            return false;

        return IntConfig.IsDefault(inst);
    }
    
    /// <summary>
    /// Get the default installation matching a product
    /// </summary>
    /// <param name="productId">GUID of the product</param>
    /// <returns><see cref="Installation"/>?</returns>
    public static Installation? GetDefault(Guid productId)
    {
        if (!IntConfig.LoadAndUnlock())
            return null;

        return IntConfig.GetDefault(productId);
    }
    
    /// <summary>
    /// Unlock the config file
    /// </summary>
    public static void Unlock() { IntConfig.Unlock(); }
}
