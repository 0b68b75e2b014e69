namespace Installer.Client.Core;

/// <summary>
/// Result codes for the pre-check methods; only ItsAllFine (and ProductsMissing for installs) let
/// an operation proceed.
/// </summary>
public enum CheckResultCode{
    ItsAllFine,
    
    /// <summary>
    /// The exact same combination is already installed
    /// </summary>
    CombinationInstalled,
    
    /// <summary>
    /// Functions that actually install products automatically update if the combination is already installed
    /// </summary>
    ExecuteAsUpdate,
    
    /// <summary>
    /// Operation denied by checking logic
    /// </summary>
    Denied,

    /// <summary>
    /// Operation failed due to server error
    /// </summary>
    Failed,

    /// <summary>
    /// The operation failed since this application has running process that must be kept on by this operation
    /// </summary>
    RunningProcesses,
    
    /// <summary>
    /// Before proceeding to install the program you still need to install products that this program depends on.
    /// </summary>
    ProductsMissing,

    IsDependency,
}
