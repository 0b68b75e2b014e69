/*
 * Manages the installer's own entry as a product: it resolves its executable paths, looks it up
 * among the configured installations, and installs, checks, updates or removes it. Install,
 * CheckUpdate and Update each use the shared API connection, fetch data through the API clients
 * and return false at the first call that does not succeed, so a false result does not say which
 * step failed. Installation records come from IntConfig, which reloads the configuration from disk
 * unless the caller already holds its lock. Install saves the configuration and Update replaces
 * the record before handing off to IntInstall or IntUpdate for the file work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Client.ApiClient;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Installer.Models.Requests;
using Sharpunits.IO;
using Sharpunits.Utilities;

namespace Installer.Client.Core.Internal
{
    internal static class IntClient
    {
        /// <summary>
        /// Product id under which the installer itself is registered; configuration lookups and the
        /// product queries here are keyed by it.
        /// </summary>
        internal static readonly Guid InstallerProductId = new Guid("49ba6c42-4911-4c00-ad73-a5070c6b0b7d");

        private const string InstallerVar = "OBLERO_INSTALLER_PATH";
        private const string UpdaterVar = "OBLERO_UPDATER_PATH";

        internal static string InstallerPath()
        {
            var envVar = Environment.GetEnvironmentVariable(InstallerVar);

            // The variable is read from the process environment but written at machine scope, and
            // a machine-scope write does not change the running process's environment block, so
            // within one process each call that found it unset rebuilds the default and writes it
            // again.
            if (envVar == null)
            {
                envVar = Path.Combine(FileSystem.ObleroRoot(), @"Oblero Installer\oblero-installer.exe");
                Environment.SetEnvironmentVariable(InstallerVar, envVar, EnvironmentVariableTarget.Machine);
            }

            return envVar;
        }

        /// <summary>
        /// Same lookup-or-default as InstallerPath, for the updater executable in the same folder.
        /// </summary>
        internal static string CheckUpdatePath()
        {
            var envVar = Environment.GetEnvironmentVariable(UpdaterVar);

            if (envVar == null)
            {
                envVar = Path.Combine(FileSystem.ObleroRoot(), @"Oblero Installer\oblero-updater.exe");
                Environment.SetEnvironmentVariable(UpdaterVar, envVar, EnvironmentVariableTarget.Machine);
            }

            return envVar;
        }

        internal static Installation GetInstallation()
        {
            // Null when the configuration cannot be loaded or holds no entry for the installer;
            // with several entries the first in list order is returned.
            return IntConfig.GetInstallations()?.FirstOrDefault(x => x.ProductId == InstallerProductId);
        }

        internal static bool IsInstalled()
        {
            // True only for exactly one matching entry; a null list compares as null rather than
            // 1, so an unloadable configuration and duplicate entries both give false.
            return IntConfig.GetInstallations()?.Count(x => x.ProductId == InstallerProductId) == 1;
        }

        internal static async Task<bool> Install(IProgress<ProgressData> progress)
        {
            var conn = WebApi.GetConnection();

            var getProd = await ApiProduct.GetProduct(InstallerProductId, conn);
            if (getProd.Code != ResultType.Success) { return false; }
            var prod = getProd.Value;

            // DefaultChannelId is nullable, and .Value throws InvalidOperationException when the
            // product has no default channel.
            var getVers = await ApiProduct.GetCurrent(InstallerProductId, prod.DefaultChannelId.Value , conn);
            if (getVers.Code != ResultType.Success) { return false; }
            var vers = getVers.Value;

            var getChan = await ApiChannel.GetChannel(prod.DefaultChannelId.Value , conn);
            if (getChan.Code != ResultType.Success) { return false; }
            var chan = getChan.Value;

            var shortcuts = new List<LocalShortcut>();
            // Every shortcut the version defines is selected, with only Original set here;
            // ExpandShortcut is what derives the local path, target, icon and name from it.
            vers.Shortcuts.ForEach(x => shortcuts.Add(new LocalShortcut { Original = x, }));

            // Fixed choices for the installer itself: automatic checks on, automatic updates and
            // pre-download off, no context-menu items or file extensions.
            var opts = new InstallationOptions
            {
                AutoCheck = true,
                AutoUpdate = false,
                PreDownload = false,
                ContextMenuItems = new(),
                Extensions = new(),
                Shortcuts = shortcuts,
            };

            var meta = new MetaData(prod, vers, chan);

            var inst = IntInstall.Create(meta, opts, true);

            // A null from IntInstall.Create ends the install before anything is saved.
            if (inst == null) { return false; }

            // Passing false means Save does not release the config lock after writing.
            IntConfig.Save(false);

            return await IntInstall.ExecuteInstall(inst, meta, progress);
        }

        /// <summary>
        /// Finds the record matched to InstallerPath(), then asks the update API whether a newer
        /// version exists on that record's channel, passing fromUpdater and scheduled through
        /// unchanged. False covers both "no new version" and any failure.
        /// </summary>
        internal static async Task<bool> CheckUpdate(bool fromUpdater, bool scheduled)
        {
            var conn = WebApi.GetConnection();

            var inst = IntConfig.MatchInstallation(InstallerPath(), InstallerProductId);

            if (inst == null) { return false; }

            var getProd = await ApiProduct.GetProduct(InstallerProductId, conn);
            if (getProd.Code != ResultType.Success) { return false; }
            var prod = getProd.Value;

            var req = new GetUpdateRequest
            {
                ChannelId = inst.ChannelId,
                CurrentVersionId = inst.VersionId,
                FromUpdater = fromUpdater,
                MachineId = Machine.GetMachineId(),
                Scheduled = scheduled,
            };

            var check = await ApiUpdate.CheckUpdate(req, conn);
            if (check.Code != ResultType.Success) { return false; }

            return check.Value.NewVersion;
        }

        /// <summary>
        /// Moves the matched record to the newest version on its own channel, not the product's
        /// default channel, and hands both the old and new version descriptions to IntUpdate.
        /// </summary>
        internal static async Task<bool> Update(IProgress<ProgressData> progress)
        {
            var conn = WebApi.GetConnection();

            var inst = IntConfig.MatchInstallation(InstallerPath(), InstallerProductId);

            if (inst == null) { return false; }

            var getProd = await ApiProduct.GetProduct(InstallerProductId, conn);
            if (getProd.Code != ResultType.Success) { return false; }

            var getVers = await ApiProduct.GetCurrent(InstallerProductId, inst.ChannelId, conn);
            if (getVers.Code != ResultType.Success) { return false; }
            var vers = getVers.Value;

            // getVers is reused to fetch the currently installed version by the id still stored in
            // the record, which must happen before the record is overwritten below.
            getVers = await ApiVersion.GetVersion(inst.VersionId, conn);
            if (getVers.Code != ResultType.Success) { return false; }
            var oldVers = getVers.Value;

            // Only the in-memory configuration changes here; SetInstallation swaps the record by
            // id and nothing in this method writes it to disk.
            inst.VersionId = vers.ProductVersionId;
            inst.Version = vers.ProductVersionNumber;
            IntConfig.SetInstallation(inst);

            return await IntUpdate.ExecuteUpdate(inst, oldVers, vers, progress);
        }

        internal static async Task<bool> Uninstall()
        {
            var insts = IntConfig.GetInstallations();
            if (insts == null) { return false; }

            // The first configured installer entry is removed; an unloadable configuration and a
            // missing entry both give false.
            var inst = insts.FirstOrDefault(x => x.ProductId == InstallerProductId);
            if (inst == null) { return false; }

            return IntUninstall.UninstallProduct(inst);
        }
    }
}
