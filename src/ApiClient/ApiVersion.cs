using System.IO;
using Installer.Models.Responses;

namespace Installer.Client.ApiClient;

public static class ApiVersion
{
    internal const int BytesPerMB = 1000000;

    public static Task<ApiResult<ProductVersionResponse>> GetVersion(Guid id, Connection conn)
        => ApiRequest.Get<ProductVersionResponse>(conn, $"versions/{id}");

    /// <summary>
    /// All versions, or with installableOnly the installable ones alone.
    /// </summary>
    public static Task<ApiResult<List<ProductVersionResponse>>> GetAllVersions(Connection conn, bool installableOnly)
        => ApiRequest.Get<List<ProductVersionResponse>>(conn, $"versions?installable={installableOnly}");

    /// <summary>
    /// The version's files; the files it removed come as entries marked Deleted.
    /// </summary>
    public static Task<ApiResult<List<FileResponse>>> GetAllFiles(Guid versionId, Connection conn)
        => ApiRequest.Get<List<FileResponse>>(conn, $"versions/{versionId}/files");

    /// <summary>
    /// The files that differ between the two versions, each with its state.
    /// </summary>
    public static Task<ApiResult<List<FileResponse>>> Compare(Guid sourceId, Guid targetId, Connection conn)
        => ApiRequest.Get<List<FileResponse>>(conn, $"versions/{sourceId}/compare/{targetId}");

    /// <summary>
    /// Saves the version's zip archive at path, reporting whole megabytes; false when the server
    /// offers no archive.
    /// </summary>
    public static async Task<bool> DownloadVersionAsync(Guid versionId, string path, Connection conn, IProgress<ProgressData> progress)
    {
        using var response = await ApiRequest.Send(conn, HttpMethod.Get, $"versions/{versionId}/archive");
        if (response == null)
            return false;

        var maximum = (int)((response.Content.Headers.ContentLength ?? 0) / BytesPerMB);
        await using var source = await response.Content.ReadAsStreamAsync();
        await using var target = File.Create(path);
        var buffer = new byte[81920];
        long total = 0;
        var reported = -1;
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read));
            total += read;
            if (total / BytesPerMB == reported)
                continue;

            reported = (int)(total / BytesPerMB);
            progress.Report(new ProgressData(reported, maximum, ""));
        }

        return true;
    }

    /// <summary>
    /// Saves the bytes of one file of the version at path.
    /// </summary>
    public static async Task<bool> DownloadFileAsync(Guid versionId, FileResponse file, string path, Connection conn)
    {
        var query = $"directory={Uri.EscapeDataString(file.Directory)}&name={Uri.EscapeDataString(file.Name)}";
        using var response = await ApiRequest.Send(conn, HttpMethod.Get, $"versions/{versionId}/download?{query}");
        if (response == null)
            return false;

        await using var target = File.Create(path);
        await response.Content.CopyToAsync(target);
        return true;
    }

    public static async Task<bool> LogInstallation(Guid versionId, Guid channelId, string machineId, Connection conn)
    {
        using var response = await ApiRequest.Send(conn, HttpMethod.Post, "log/installation", new { versionId, channelId, machineId });
        return response != null;
    }

    public static async Task<bool> LogUpdate(Guid oldVersionId, Guid newVersionId, Guid channelId, string machineId, Connection conn)
    {
        using var response = await ApiRequest.Send(conn, HttpMethod.Post, "log/update", new { oldVersionId, newVersionId, channelId, machineId });
        return response != null;
    }
}
