namespace Installer.Client.Core;

/// <summary>
/// The outcome of a pre-check: its code, the installation it concerns, the required products still
/// missing and the processes in the way.
/// </summary>
public class CheckResult
{
    public CheckResultCode Code { get; set; }
    public Guid? InstallationId { get; set; }
    public List<Guid> RequiredProducts { get; set; } = new();
    public List<int> Processes { get; set; } = new();
}

public static class CheckResultCodeExtensions
{
    /// <summary>
    /// Readable words for a code, for the log and for users.
    /// </summary>
    public static string UserFriendlyString(this CheckResultCode code) => code switch
    {
        CheckResultCode.ItsAllFine => "everything is fine",
        CheckResultCode.CombinationInstalled => "this version is already installed from this channel",
        CheckResultCode.ExecuteAsUpdate => "another version is installed from this channel and will be updated",
        CheckResultCode.Denied => "the operation is not allowed",
        CheckResultCode.Failed => "the check failed",
        CheckResultCode.RunningProcesses => "programs of this installation are running",
        CheckResultCode.ProductsMissing => "products that this one requires are not installed",
        CheckResultCode.IsDependency => "another installed product requires this one",
        _ => code.ToString(),
    };
}
