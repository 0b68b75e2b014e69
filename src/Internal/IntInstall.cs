/*
 * Checks whether a product version may be installed, creates and saves its installation record,
 * and runs the install itself. ExecuteInstall creates the folder, fetches the file list, downloads
 * into staging and moves the files into place. It then sets up file extensions, shortcuts,
 * environment variables and registry entries, and finally runs setup programs from the "{post}"
 * folder.
 */
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Responses;
using Sharpunits.IO;

namespace Installer.Client.Core.Internal;

internal static class IntInstall
{
    /// <summary>
    /// Starts from a copy of the product's required products and strikes out each product already
    /// installed, so what remains is missing. The same product on the same channel gives installed
    /// or update; the same product on another channel gives denied unless side by side is allowed.
    /// A later matching installation overwrites an earlier code. ProductsMissing is chosen only
    /// when no other code was: if the product requires A and B and only A is installed, B remains
    /// and the result is ProductsMissing.
    /// </summary>
    public static CheckResult PreCheck(ProductResponse prod, Guid versId, Guid chanId)
    {
        var result = new CheckResult
        {
            Code = CheckResultCode.ItsAllFine,
            InstallationId = null,
            RequiredProducts = prod.RequiredProducts.ToList()
        };

        foreach (var curr in IntConfig._loadedConfig.Installations)
        {
            // The result holds a copy, so prod.RequiredProducts stays whole for the record's
            // Dependencies.
            result.RequiredProducts.Remove(curr.ProductId);
            if (curr.ProductId == prod.ProductId && curr.ChannelId == chanId)
            {
                result.InstallationId = curr.InstallationId;
                if (curr.VersionId == versId)
                    result.Code = CheckResultCode.CombinationInstalled;
                else result.Code = CheckResultCode.ExecuteAsUpdate;
            }
            else if (curr.ProductId == prod.ProductId && !prod.AllowSidebySide)
            {
                result.InstallationId = curr.InstallationId;
                result.Code = CheckResultCode.Denied;
            }
        }

        if (result.Code == CheckResultCode.ItsAllFine && result.RequiredProducts.Count > 0)
            result.Code = CheckResultCode.ProductsMissing;
        Logging.LogInfo("Installation pre-check resulted in " + result.Code.UserFriendlyString());
        return result;
    }

    /// <summary>
    /// Adds the new installation to the config, marks it default in both config and registry when
    /// asked, and returns null when saving the config fails.
    /// </summary>
    public static Installation? Create(MetaData meta, InstallationOptions opts, bool makeDefault)
    {
        var inst = new Installation
        {
            ProductId = meta.Product.ProductId,
            VersionId = meta.Version.ProductVersionId,
            ChannelId = meta.Channel.ChannelId,
            Name = meta.Product.Name,
            Version = meta.Version.ProductVersionNumber,
            InstallationId = Guid.NewGuid(),
            IsDefault = makeDefault,
            Location = FileSystem.BuildInstallDir(meta),
            Options = opts
        };

        inst.Dependencies.AddRange(meta.Product.RequiredProducts);

        if (makeDefault)
        {
            IntConfig.SetDefault(inst);
            RegUtil.WriteDefaultInst(inst);
        }

        IntConfig.AddInstallation(inst);
        return IntConfig.Save(false) ? inst : null;
    }

    internal static async Task<bool> ExecuteInstall(Installation inst, MetaData meta, IProgress<ProgressData> progress, string? preDownloadPath = null)
    {
        Logging.StartAction("install " + meta.Product.Name + " " + meta.Version.ProductVersionNumber);
        progress.Report(new ProgressData(0, 0, Localization.GetString("create_directory")));
        FileSystem.InitializeDirectories();

        //Create installation directory
        if (!Directory.Exists(inst.Location)) Directory.Create(inst.Location);
        // Still absent after the create means the folder could not be made.
        if (!Directory.Exists(inst.Location)) return false;

        progress.Report(new ProgressData(0, 0, Localization.GetString("preparing_download")));
        var fileResult = await ApiVersion.GetAllFiles(meta.Version.ProductVersionId, WebApi.GetConnection());
        if (fileResult.Code != ResultType.Success) { Logging.EndAction(); return false; }

        await ApiVersion.LogInstallation(inst.VersionId, inst.ChannelId, Sharpunits.Utilities.Machine.GetMachineId(), WebApi.GetConnection());
        var success = await Download.DownloadFiles(inst, progress);
        // The && skips InstallFiles when downloading failed; the steps below still run either way,
        // and success only decides the return value.
        success = success && await Download.InstallFiles(inst, meta, fileResult.Value, progress, preDownloadPath);

        foreach (var ext in inst.Options.Extensions)
            Windows.ExpandExtension(inst, meta, ext);
        Windows.CreateFileExtensions(inst, IntConfig.IsDefault(inst));

        foreach (var shrt in inst.Options.Shortcuts)
            Windows.ExpandShortcut(inst, meta, shrt);
        Windows.CreateShortcuts(inst);

        Windows.RegisterEnvironmentVariables(inst, meta);
        RegUtil.WriteRegistration(Windows.BuildWinReg(inst, meta, fileResult.Value.Sum(x => x.Size)));
        await ExecutePost(FileSystem.BuildInstallDir(meta), progress);
        Logging.EndAction();
        return success;

    }

    /// <summary>
    /// Runs each file in the "{post}" subfolder, top level only, in name order, so "01.msi" runs
    /// before "02.exe". Files ending in ".exe" start directly and ".msi" files go through msiexec
    /// quietly without a restart; other extensions are ignored. The extension test is
    /// case-sensitive, and each program finishes before the next one starts.
    /// </summary>
    private static async Task ExecutePost(string installDirectory, IProgress<ProgressData> progress)
    {
        var directory = Path.Combine(installDirectory, "{post}");
        var postFiles = Directory.GetFiles(directory, "*", false);
        if (!postFiles.Any()) return;

        postFiles = postFiles.OrderBy(Sharpunits.IO.File.GetName).ToList();
        progress.Report(new ProgressData(0, 1, Localization.GetString("running_external")));
        foreach (var file in postFiles)
        {
            var extension = Sharpunits.IO.File.GetExtension(file);
            if (extension == ".exe")
            {
                var proc = System.Diagnostics.Process.Start(file);
                await proc!.WaitForExitAsync();
            }
            else if (extension == ".msi")
            {
                var proc = System.Diagnostics.Process.Start("msiexec", "/i \"" + file + "\" /q /norestart");
                await proc!.WaitForExitAsync();
            }
        }
    }
}
