namespace Installer.Models;

/// <summary>
/// The values of an installation's entry in the uninstall list of Windows.
/// </summary>
public class WindowsRegistration
{
    public Guid InstallationId { get; set; }
    public string? DisplayIcon { get; set; }
    public string DisplayName { get; set; } = "";
    public string DisplayVersion { get; set; } = "";
    public uint EstimatedSize { get; set; }
    public DateTime InstallDate { get; set; }
    public string FullVersion { get; set; } = "";
    public VersionNumber? Version { get; set; }
    public string InstallLocation { get; set; } = "";
    public string UninstallString { get; set; } = "";
    public string Publisher { get; set; } = "";
}
