using Installer.Models.Responses;

namespace Installer.Models;

/// <summary>
/// One installed product as env.json records it.
/// </summary>
public class Installation
{
    public Guid InstallationId { get; set; }
    public Guid ProductId { get; set; }
    public Guid VersionId { get; set; }
    public Guid ChannelId { get; set; }
    public string Name { get; set; } = "";
    public string Version { get; set; } = "";
    public string Location { get; set; } = "";
    public bool IsDefault { get; set; }
    public InstallationOptions Options { get; set; } = new();

    /// <summary>
    /// The products this installation requires.
    /// </summary>
    public List<Guid> Dependencies { get; set; } = new();
}

public class InstallationOptions
{
    public bool AutoCheck { get; set; }
    public bool AutoUpdate { get; set; }
    public bool PreDownload { get; set; }
    public List<string> ContextMenuItems { get; set; } = new();
    public List<LocalFileExtension> Extensions { get; set; } = new();
    public List<LocalShortcut> Shortcuts { get; set; } = new();
}

/// <summary>
/// A shortcut of the version with its variables expanded for this installation.
/// </summary>
public class LocalShortcut
{
    public ShortcutResponse Original { get; set; } = new();
    public string? Path { get; set; }
    public string? Target { get; set; }
    public string? IconPath { get; set; }
    public string? Name { get; set; }
}

/// <summary>
/// A file type of the version with its variables expanded for this installation.
/// </summary>
public class LocalFileExtension
{
    public FileExtensionResponse Original { get; set; } = new();
    public string? Command { get; set; }
    public string? IconPath { get; set; }
    public string? MenuText { get; set; }
    public string? Description { get; set; }
}

/// <summary>
/// The content of env.json.
/// </summary>
public class Configuration
{
    public List<Installation> Installations { get; set; } = new();

    /// <summary>
    /// Product id to the id of its default installation.
    /// </summary>
    public Dictionary<Guid, Guid> Defaults { get; set; } = new();
}
