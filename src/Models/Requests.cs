/*
 * The body that an update check posts to the server, naming the channel, the current version and
 * the machine.
 */
namespace Installer.Models.Requests;

public class GetUpdateRequest
{
    public Guid ChannelId { get; set; }
    public Guid CurrentVersionId { get; set; }
    public Guid? LicenseId { get; set; }
    public string MachineId { get; set; } = "";
    public bool FromUpdater { get; set; }
    public bool Scheduled { get; set; }
}
