/*
 * Exposes the internal Utilities.Logging methods publicly. Each static method passes its argument
 * unchanged to the same-named method in Utilities.Logging and adds nothing of its own.
 */
namespace Installer.Client.Core.Api;

/// <summary>
/// Public access to Utilities.Logging
/// </summary>
public class Logging {
    public static void LogInfo(string message) => Utilities.Logging.LogInfo(message);
    
    public static void LogWarning(string message) => Utilities.Logging.LogWarning(message);
    
    public static void LogError(string message) => Utilities.Logging.LogError(message);
    
    public static void LogException(Exception ex) => Utilities.Logging.LogException(ex);
    
    public static void LogDebug(string message) => Utilities.Logging.LogDebug(message);
}
