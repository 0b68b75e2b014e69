/*
 * Downloads a version's files into a per-version staging folder under the system temp directory,
 * then moves them into the installation, and also inspects an existing installation to decide
 * which files must be fetched again. DownloadFiles first tries one zip archive of the whole
 * version and falls back to per-file downloads, each checked against its expected hash, only when
 * that fails. InstallFiles must follow DownloadFiles on the same staging root, since it moves
 * files out of that folder and then deletes it. For a repair, ProcessExisting runs first and its
 * list feeds both. One static semaphore serializes directory creation and progress counters across
 * the parallel loops.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;
using Polly;
using Sharpunits.IO;
using FileState = Installer.Models.FileState;

namespace Installer.Client.Core.Internal;

internal static class Download
{
    /// <summary>
    /// Initial count one makes this a mutex shared by every parallel loop in the class; it guards
    /// directory creation and the shared size and file counters, and each WaitAsync here is paired
    /// with a Release.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1);

    /// <summary>
    /// Returns true when the archive path succeeds or when every non-deleted file ends up present
    /// with the right hash. One file failing does not stop the others; it only makes the result
    /// false. When files is null the whole version is wanted, so the archive is tried first and the
    /// server file list is fetched only if that fails.
    /// </summary>
    internal static async Task<bool> DownloadFiles(Installation inst, IProgress<ProgressData> progress, List<FileResponse>? files = null, string? root = null)
    {
        root ??= GetPreDownloadPath(inst.VersionId);

        // The staging folder is wiped and recreated on each call, so nothing left from an earlier
        // run is reused.
        if (Directory.Exists(root)) Directory.Delete(root, true);
        Directory.Create(root);
        if (files == null)
        {
            if (await DownloadVersionArchive(inst.VersionId, root, progress)) return true;
            var fileResponse = await ApiVersion.GetAllFiles(inst.VersionId, WebApi.GetConnection());
            files = fileResponse.Value;
        }

        var totalSize = SizeInMB(files.Sum(x => x.Size));
        long currentSize = 0;
        var progressText = Localization.GetString("downloading_files");
        var result = true;

        var exceptions = new System.Collections.Concurrent.ConcurrentQueue<Exception>();
        // MBSize holds the last megabyte value reported, so progress is raised only when the
        // truncated count changes: going from 3.2 to 3.9 MB reports nothing, and reaching 4.0 MB
        // reports 4.
        var MBSize = 0;
        await Parallel.ForEachAsync(files.Where(x => x.State != FileState.Deleted), new ParallelOptions { MaxDegreeOfParallelism = 10 },
            async (x, _) =>
        {
            try
            {
                // CombineUnderRoot throws for a path that escapes root; the catch below turns that
                // into a failed file instead of a write outside the staging folder.
                var filePath = CombineUnderRoot(root, x.Directory, x.Name);
                await _semaphore.WaitAsync(CancellationToken.None);
                try
                {
                    Directory.Create(Sharpunits.IO.File.GetDirectory(filePath));
                }
                finally
                {
                    _semaphore.Release();
                }
                // A file already present with the right hash counts as done and skips both the
                // download and the progress update; one with a wrong hash is removed first.
                if (Sharpunits.IO.File.Exists(filePath))
                {
                    if (Sharpunits.Utilities.Hashing.HashFromFile(filePath) != x.Hash) Sharpunits.IO.File.Delete(filePath);
                    else return;
                }

                if (await DownloadFile(inst.VersionId, x, filePath))
                {
                    // The size counter and MBSize are shared by up to ten workers, so the update
                    // and the comparison happen under the semaphore.
                    await _semaphore.WaitAsync(CancellationToken.None);
                    currentSize += x.Size;
                    if (SizeInMB(currentSize) != MBSize)
                    {
                        MBSize = SizeInMB(currentSize);
                        progress.Report(new ProgressData(SizeInMB(currentSize), totalSize, string.Format(progressText, $"{SizeInMB(currentSize)} / {totalSize} MB")));
                    }
                    _semaphore.Release();
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
                exceptions.Enqueue(ex);
            }
        });

        // Failures are gathered and logged once, as a single aggregate, after all workers finish.
        if (!exceptions.IsEmpty) Logging.LogException(new AggregateException(exceptions));

        return result;
    }

    /// <summary>
    /// Moves each non-deleted file from the staging root to its final path and never overwrites a
    /// file already at the target; that case only logs a warning and still counts as success. A
    /// missing staged file or any exception marks that file as failed, but the loop continues. The
    /// staging root is deleted at the end whatever the outcome, so a retry needs a fresh download.
    /// </summary>
    internal static async Task<bool> InstallFiles(Installation inst, MetaData meta, List<FileResponse> files, IProgress<ProgressData> progress, string? root = null)
    {
        var result = true;
        var newFiles = files.Where(x => x.State != FileState.Deleted).ToList();

        root ??= GetPreDownloadPath(inst.VersionId);

        var fileCount = newFiles.Count;
        var fileProgress = 0;
        var progressText = Localization.GetString("moving_files");

        foreach (var file in newFiles)
        {
            var fileResult = true;
            var target = FileSystem.BuildFilePath(inst, meta, file);

            Logging.LogDebug("Moving downloaded file: \"" + target + "\"");

            try
            {
                var from = CombineUnderRoot(root, file.Directory, file.Name);
                Directory.Create(Sharpunits.IO.File.GetDirectory(target));
                if (!Sharpunits.IO.File.Exists(from))
                {
                    Logging.LogWarning("Downloaded file: " + from + " missing from disk");
                    fileResult = false;
                }
                else if (!Sharpunits.IO.File.Exists(target))
                {
                    Sharpunits.IO.File.Move(from, target);
                    FileSystem.SetPermissions(target);
                    // Only files actually moved advance the count, so skipped or failed files
                    // leave the bar short of fileCount.
                    progress.Report(new ProgressData(++fileProgress, fileCount, progressText));
                }
                else
                    Logging.LogWarning("File: \"" + file.Name + "\" already exists, skipping installation.");
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                fileResult = false;
            }

            if (fileResult) continue;

            Logging.LogError("File: \"" + file.Name + "\" has not been installed, updated or repaired");
            result = false;
        }

        Directory.Delete(root, true);
        return result;
    }

    /// <summary>
    /// Returns false both when the server has no archive and when extraction fails; either way
    /// DownloadFiles falls back to single files. The archive sits beside the staging folder, at the
    /// same path plus ".zip", so wiping that folder does not touch it, and the finally removes the
    /// archive in every case.
    /// </summary>
    internal static async Task<bool> DownloadVersionArchive(Guid versionId, string extractPath, IProgress<ProgressData> progress)
    {
        var conn = WebApi.GetConnection();
        var path = GetArchivePath(versionId);
        const string template = "{0} MB / {1} MB";

        var archiveProgress = new Progress<ProgressData>(x =>
        {
            x.Text = Localization.GetString("downloading_files", string.Format(template, x.Value, x.Maximum));
            progress.Report(x);
        });

        Logging.LogDebug("Attempting archive download");
        if (!await ApiVersion.DownloadVersionAsync(versionId, path, conn, archiveProgress))
        {
            Logging.LogDebug("Archive not available, downloading individual files");
            return false;
        }

        try
        {
            progress.Report(new ProgressData(0, 1, Localization.GetString("unpacking_archive")));
            using var archive = new System.IO.Compression.ZipArchive(Sharpunits.IO.File.OpenRead(path));
            // Overwrite is true, so entries replace same-named files already in extractPath.
            archive.ExtractToDirectory(extractPath, true);
            Logging.LogDebug("Archive extracted");
            return true;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return false;
        }
        finally
        {
            if (Sharpunits.IO.File.Exists(path)) Sharpunits.IO.File.Delete(path);
        }
    }

    internal static string GetArchivePath(Guid versionId) => GetPreDownloadPath(versionId) + ".zip";
    /// <summary>
    /// One folder per version id, so two operations on the same version share, and wipe, the same
    /// staging folder.
    /// </summary>
    internal static string GetPreDownloadPath(Guid versionId) => Path.Combine(System.IO.Path.GetTempPath(), "Oblero Systems", "downloads", $"{versionId}");

    /// <summary>
    /// Moves the installation folder when the location derived from meta differs from the stored
    /// one, then saves the new location in the config. A failed attempt reports locked files and is
    /// retried up to five more times, sleeping 250 ms times the retry number (250, 500, 750, 1000
    /// and 1250 ms, 3.75 s in all) before returning false.
    /// </summary>
    internal static bool MoveInstallation(Installation inst, MetaData meta, IProgress<ProgressData> progress)
    {
        var policy = Policy.HandleResult<bool>(x => !x).Retry(5, (_, count) => { Thread.Sleep(250 * count); });
        return policy.Execute(() =>
        {
            try
            {
                var newInstallPath = FileSystem.BuildInstallDir(meta);
                if (newInstallPath == inst.Location) return true;
                Logging.LogDebug($"Moving installation from \"{inst.Location}\" to \"{newInstallPath}\"");
                progress.Report(new ProgressData(0, 0, Localization.GetString("moving_directory")));
                Directory.Move(inst.Location, newInstallPath);
                inst.Location = newInstallPath;
                IntConfig.SetInstallation(inst);
                IntConfig.Save(false);
                return true;
            }
            catch (Exception ex)
            {
                progress.Report(new ProgressData(0, 0, Localization.GetString("locked_files")));
                Logging.LogException(ex);
                return false;
            }
        });
    }

    /// <summary>
    /// Brings the disk in line with the file list before a repair: files marked deleted are
    /// removed, and missing or outdated files are collected for download. The bool is false when
    /// some file could not be deleted, moved or checked. The list comes from a ConcurrentBag, so
    /// its order is not that of files.
    /// </summary>
    internal static async Task<(bool, List<FileResponse> requiredFiles)> ProcessExisting(Installation inst, MetaData meta, List<FileResponse> files,
        IProgress<ProgressData> progress)
    {
        Logging.LogDebug("Processing current state of the files on disk");

        var result = new System.Collections.Concurrent.ConcurrentBag<FileResponse>();
        var success = true;
        var counter = 0;
        var max = files.Count;
        var text = Localization.GetString("process_existing_files");
        Cleanup.CleanTempFiles(inst);
        await Parallel.ForEachAsync(files, new ParallelOptions { MaxDegreeOfParallelism = 4 }, async (file, _) =>
        {
            var path = FileSystem.BuildFilePath(inst, meta, file);

            try
            {
                if (file.State == FileState.Deleted)
                {
                    if (!DeleteFile(path)) success = false;
                }
                else
                {
                    if (!CheckFile(path, result, file)) success = false;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                // A file whose check threw is queued for download anyway.
                result.Add(file);
                success = false;
            }
            await _semaphore.WaitAsync(CancellationToken.None);
            progress.Report(new ProgressData(++counter, max, text));
            _semaphore.Release();
        });

        if (!success) Logging.LogWarning("Could not handle all files while processing current state");

        return ( success, result.ToList() );
    }

    /// <summary>
    /// Queues file when it is missing or its hash differs; an outdated file is first deleted or
    /// renamed, so the later move in InstallFiles finds the target free instead of skipping it.
    /// Returns false only when that removal fails, and the file is queued either way.
    /// </summary>
    private static bool CheckFile(string path, System.Collections.Concurrent.ConcurrentBag<FileResponse> result, FileResponse file)
    {
        var success = true;
        if (!Sharpunits.IO.File.Exists(path))
        {
            Logging.LogDebug("File \"" + path + "\" is missing, adding to download list");
            result.Add(file);
        }
        else if (TryHashFromFile(path) != file.Hash)
        {
            Logging.LogDebug("File \"" + path + "\" is outdated, adding to download list");
            if (!DeleteOrMoveFile(path))
            {
                Logging.LogDebug("Outdated file \"" + path + "\" could not be deleted or removed");
                success = false;
            }
            result.Add(file);
        }

        return success;
    }

    /// <summary>
    /// Returns true when the file is already gone. If the delete throws, it falls back to
    /// FileSystem.MoveFileToTemp and returns false only when that fails too.
    /// </summary>
    private static bool DeleteFile(string path)
    {
        Logging.LogDebug("Deleting: " + path);
        if (!Sharpunits.IO.File.Exists(path)) return true;

        var success = true;
        try
        {
            Sharpunits.IO.File.Delete(path);
        }
        catch
        {
            Logging.LogDebug("Delete not successful, attempting to move to Windows temp directory");
            if (!FileSystem.MoveFileToTemp(path))
            {
                Logging.LogWarning("Could not delete or move file: " + path);
                success = false;
            }
        }

        return success;
    }

    /// <summary>
    /// Swallows read errors, such as from a locked file, so one file cannot abort the parallel
    /// scan; the fallback value then goes into CheckFile's comparison.
    /// </summary>
    private static string TryHashFromFile(string path)
    {
        try
        {
            return Sharpunits.Utilities.Hashing.HashFromFile(path);
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// If the delete throws, the file is renamed beside itself, so "app.dll" becomes "app.dll.tmp",
    /// after first removing any earlier file of that name. False means the original path is still
    /// occupied.
    /// </summary>
    private static bool DeleteOrMoveFile(string file)
    {
        try
        {
            Sharpunits.IO.File.Delete(file);
        }
        catch
        {
            Logging.LogDebug("Delete not successful, attempting to rename to .tmp");
            var newFile = file + ".tmp";
            try
            {
                Sharpunits.IO.File.Delete(newFile);
                Sharpunits.IO.File.Move(file, newFile);
            }
            catch
            {
                if (Sharpunits.IO.File.Exists(newFile))
                    Logging.LogWarning("Temporary file " + newFile + " already exists and cannot be deleted.");
                else
                    Logging.LogWarning("Could not delete or move file: " + file);

                return false;
            }
        }

        return true;
    }

    private static async Task<bool> DownloadFile(Guid versId, FileResponse file, string path)
    {
        var conn = WebApi.GetConnection();

        // Up to six attempts in all. Before each retry a partial or wrong file is deleted; when the
        // last attempt fails too, its hash is logged.
        var result = await Policy.HandleResult<(bool, string)>(x => !x.Item1)
            .RetryAsync(5, (_, _) =>
            {
                if (Sharpunits.IO.File.Exists(path)) Sharpunits.IO.File.Delete(path);
            }).ExecuteAsync(async () =>
            {
                await ApiVersion.DownloadFileAsync(versId, file, path, conn);
                // A missing file gives a null hash, which fails the check and later selects the
                // "did not exist" message in LogDownloadError.
                var hash = Sharpunits.IO.File.Exists(path) ? Sharpunits.Utilities.Hashing.HashFromFile(path) : null;
                return (hash == file.Hash, hash)!;
            });

        if (!result.Item1) LogDownloadError(file, result.Item2);
        return result.Item1;
    }

    /// <summary>
    /// Integer division truncates, so anything under one full MB counts as zero.
    /// </summary>
    private static int SizeInMB(long sizeInBytes) => (int)(sizeInBytes / ApiVersion.BytesPerMB);

    /// <summary>
    /// GetFullPath collapses segments such as ".." before the check, so a directory of "..\.." is
    /// caught and throws. The trailing separator on the prefix keeps a sibling such as "downloads2"
    /// from matching a root of "downloads". The comparison ignores case.
    /// </summary>
    private static string CombineUnderRoot(string root, string directory, string name)
    {
        var basePath = System.IO.Path.GetFullPath(root);
        var fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, directory, name));
        var prefix = System.IO.Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + System.IO.Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            throw new System.IO.IOException("File path \"" + fullPath + "\" is outside of \"" + basePath + "\"");
        return fullPath;
    }

    private static void LogDownloadError(FileResponse file, string? actualHash = null)
    {
        var msg = $"Could not download file {file.Name} with expected hash: {file.Hash}, ";
        if (actualHash != null) Logging.LogError(msg + " received hash: " + actualHash);
        else Logging.LogError(msg + " file did not exist after attempt.");
    }
}
