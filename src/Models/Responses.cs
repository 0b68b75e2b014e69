/*
 * Shapes of the JSON the update server returns for products, versions, channels, files, shortcuts,
 * file types and update checks, as read by ApiRequest.Read. A property the JSON omits keeps its
 * initializer, so such strings and lists come back empty rather than null.
 */
namespace Installer.Models.Responses;

public class ProductResponse
{
    public Guid ProductId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Null when the product has no default channel.
    /// </summary>
    public Guid? DefaultChannelId { get; set; }
    public List<Guid> RequiredProducts { get; set; } = new();
    public bool AllowSidebySide { get; set; }
}

public class ProductVersionResponse
{
    public Guid ProductVersionId { get; set; }
    public string ProductVersionNumber { get; set; } = "";
    public string? IconPath { get; set; }
    public bool Installable { get; set; }
    public List<ShortcutResponse> Shortcuts { get; set; } = new();
    public List<FileExtensionResponse> FileExtensions { get; set; } = new();
}

public class ChannelResponse
{
    public Guid ChannelId { get; set; }
    public string Name { get; set; } = "";
    public bool AppendNameToVersion { get; set; }
}

/// <summary>
/// A file of a version; Directory is relative to the installation folder.
/// </summary>
public class FileResponse
{
    /// <summary>
    /// May hold variables; FileSystem.BuildFilePath expands them and then joins the result between
    /// the installation folder and Name.
    /// </summary>
    public string Directory { get; set; } = "";
    public string Name { get; set; } = "";
    public string Hash { get; set; } = "";
    public long Size { get; set; }
    /// <summary>
    /// Marks the file as Unchanged, Added, Changed or Deleted relative to the version it is
    /// compared with.
    /// </summary>
    public FileState State { get; set; }
}

public class ShortcutResponse
{
    public string? Path { get; set; }
    public string? Target { get; set; }
    public string? IconPath { get; set; }
    public string? Name { get; set; }
}

public class FileExtensionResponse
{
    public string Extension { get; set; } = "";
    public string Verb { get; set; } = "";
    public string? Command { get; set; }
    public string? IconPath { get; set; }
    public string? MenuText { get; set; }
    public string? Description { get; set; }
}

public class GetUpdateResponse
{
    public bool NewVersion { get; set; }
    /// <summary>
    /// The id of the version to move to; Program reads it only when NewVersion is true.
    /// </summary>
    public Guid AvailableVersion { get; set; }
}
