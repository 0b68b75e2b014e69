// Stand-in for the update server: answers the library's API client from a catalogue folder.
// catalogue.json lists products, channels and versions (each product's versions oldest first); each
// version's files lie in a folder of its own. Hashes, sizes, Deleted entries, compares, current
// versions, update checks and archives are computed from that folder; log calls are recorded.

using System.IO.Compression;
using System.Text.Json;
using Installer.Models;
using Installer.Models.Requests;
using Installer.Models.Responses;
using Sharpunits.Utilities;

namespace UpdateServer;

public class Catalogue
{
    public List<ProductResponse> Products { get; set; } = new();
    public List<ChannelResponse> Channels { get; set; } = new();
    public List<CatalogueVersion> Versions { get; set; } = new();
}

public class CatalogueVersion : ProductVersionResponse
{
    public Guid ProductId { get; set; }
    public List<Guid> Channels { get; set; } = new();
    public string Folder { get; set; } = "";

    /// <summary>
    /// Whether the version is offered whole, as a zip archive.
    /// </summary>
    public bool Archive { get; set; }
}

public sealed class CatalogueServer
{
    private readonly string _root;
    private readonly Catalogue _catalogue;

    private CatalogueServer(string root, WebApplication app)
    {
        _root = root;
        _catalogue = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(Path.Combine(root, "catalogue.json")), JsonSerializerOptions.Web)!;
        App = app;
    }

    public WebApplication App { get; }

    /// <summary>
    /// The log calls received, "installation {…}" or "update {…}".
    /// </summary>
    public List<string> Log { get; } = new();

    public static CatalogueServer Start(string url, string catalogueFolder)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        var server = new CatalogueServer(Path.GetFullPath(catalogueFolder), builder.Build());
        server.Map(server.App);
        server.App.Start();
        return server;
    }

    private void Map(WebApplication app)
    {
        app.MapGet("/products", () => _catalogue.Products);
        app.MapGet("/products/{id:guid}", (Guid id) => Found(_catalogue.Products.Find(x => x.ProductId == id)));
        app.MapGet("/products/{id:guid}/channels/{channelId:guid}/current", (Guid id, Guid channelId) => Found(Current(id, channelId)));
        app.MapGet("/channels", () => _catalogue.Channels);
        app.MapGet("/channels/{id:guid}", (Guid id) => Found(_catalogue.Channels.Find(x => x.ChannelId == id)));
        app.MapGet("/versions", (bool installable) => _catalogue.Versions.Where(x => x.Installable || !installable));
        app.MapGet("/versions/{id:guid}", (Guid id) => Found(Version(id)));
        app.MapGet("/versions/{id:guid}/files", (Guid id) => Version(id) is { } version ? Results.Ok(Compare(Previous(version), version, true)) : Results.NotFound());
        app.MapGet("/versions/{id:guid}/compare/{target:guid}", (Guid id, Guid target) =>
            Version(id) is { } source && Version(target) is { } version ? Results.Ok(Compare(source, version, false)) : Results.NotFound());
        app.MapGet("/versions/{id:guid}/archive", (Guid id) => Version(id) is { Archive: true } version ? Results.File(Zip(version), "application/zip") : Results.NotFound());
        app.MapGet("/versions/{id:guid}/download", (Guid id, string directory, string name) =>
            Version(id) is { } version && Path.Combine(Folder(version), directory, name) is var path && File.Exists(path)
                ? Results.File(path, "application/octet-stream")
                : Results.NotFound());
        app.MapPost("/log/{kind}", async (string kind, HttpRequest request) =>
        {
            var entry = kind + " " + await new StreamReader(request.Body).ReadToEndAsync();
            lock (Log)
                Log.Add(entry);
            app.Logger.LogInformation("Log call: {Entry}", entry);
            return Results.Ok();
        });
        app.MapPost("/update/check", (GetUpdateRequest request) =>
        {
            var current = Version(request.CurrentVersionId);
            if (current == null)
                return Results.NotFound();

            var newest = Current(current.ProductId, request.ChannelId);
            var newer = newest != null && _catalogue.Versions.IndexOf(newest) > _catalogue.Versions.IndexOf(current);
            return Results.Ok(new GetUpdateResponse { NewVersion = newer, AvailableVersion = newer ? newest!.ProductVersionId : current.ProductVersionId });
        });
    }

    private static IResult Found(object? value) => value == null ? Results.NotFound() : Results.Ok(value);

    private CatalogueVersion? Version(Guid id) => _catalogue.Versions.Find(x => x.ProductVersionId == id);

    /// <summary>
    /// The newest installable version of the product on the channel.
    /// </summary>
    private CatalogueVersion? Current(Guid productId, Guid channelId)
        => _catalogue.Versions.LastOrDefault(x => x.ProductId == productId && x.Channels.Contains(channelId) && x.Installable);

    /// <summary>
    /// The version of the same product listed before this one on one of its channels.
    /// </summary>
    private CatalogueVersion? Previous(CatalogueVersion version)
        => _catalogue.Versions.TakeWhile(x => x != version).LastOrDefault(x => x.ProductId == version.ProductId && x.Channels.Intersect(version.Channels).Any());

    private string Folder(CatalogueVersion version) => Path.Combine(_root, version.Folder);

    private Dictionary<string, FileResponse> Files(CatalogueVersion? version)
    {
        if (version == null)
            return new Dictionary<string, FileResponse>();

        return Directory.GetFiles(Folder(version), "*", SearchOption.AllDirectories).Select(path => new FileResponse
        {
            Directory = Path.GetRelativePath(Folder(version), Path.GetDirectoryName(path)!) is var folder && folder == "." ? "" : folder.Replace('\\', '/'),
            Name = Path.GetFileName(path),
            Hash = Hashing.HashFromFile(path),
            Size = new FileInfo(path).Length,
        }).ToDictionary(x => x.Directory + "/" + x.Name);
    }

    /// <summary>
    /// Target's files, each marked Added, Changed or Unchanged against source, and source's files
    /// that target lacks marked Deleted (size 0). Unchanged files only withUnchanged.
    /// </summary>
    private List<FileResponse> Compare(CatalogueVersion? source, CatalogueVersion target, bool withUnchanged)
    {
        var before = Files(source);
        var after = Files(target);
        foreach (var (key, file) in after)
            file.State = !before.TryGetValue(key, out var old) ? FileState.Added : old.Hash != file.Hash ? FileState.Changed : FileState.Unchanged;

        var deleted = before.Where(x => !after.ContainsKey(x.Key)).Select(x => new FileResponse { Directory = x.Value.Directory, Name = x.Value.Name, Hash = x.Value.Hash, State = FileState.Deleted });
        return after.Values.Where(x => withUnchanged || x.State != FileState.Unchanged).Concat(deleted).ToList();
    }

    private byte[] Zip(CatalogueVersion version)
    {
        using var stream = new MemoryStream();
        ZipFile.CreateFromDirectory(Folder(version), stream);
        return stream.ToArray();
    }
}
