/*
 * Holds the list of installations and the per-product defaults in one static object, loaded from
 * and saved to a JSON file guarded by a file lock from Semaphore. Readers that already own the
 * lock use the in-memory copy as is; others trigger a load that takes the lock, reads the file and
 * releases it again. Add, Set, Remove and SetDefault change only memory until Save writes it,
 * keeping a backup copy and verifying the written text. Save refuses while someone else holds the
 * lock, so read-modify-write sequences take it with Load and keep it until Save releases it.
 */
using System;
using System.Collections.Generic;
using Installer.Client.Core.Utilities;
using Installer.Models;
using Sharpunits.IO;
using Sharpunits.Serialization;

namespace Installer.Client.Core.Internal
{
    internal static class IntConfig
    {
        private static readonly string _configFile = Path.Combine(FileSystem.ObleroData, "env.json");
        private static readonly string _backupFile = _configFile + ".bck";

        /// <summary>
        /// Shared mutable state for every method here; starts as a new Configuration, and Load
        /// leaves it untouched when the file does not exist.
        /// </summary>
        internal static Configuration _loadedConfig = new();

        internal static bool IsLocked() => Semaphore.IsLocked(_configFile);
        internal static bool Unlock() => Semaphore.UnlockFile(_configFile);
        internal static bool Lock() => Semaphore.LockFile(_configFile);

        /// <summary>
        /// Reads the file and drops the lock straight away; false only when the lock could not be
        /// taken, while a corrupt file surfaces as the exception from Load.
        /// </summary>
        internal static bool LoadAndUnlock()
        {
            if (Load())
                Unlock();
            else
                return false;

            return true;

        }

        internal static bool Load()
        {
            // Returns false without reading when the lock cannot be taken. The lock stays held on
            // success and is also kept when the file is missing; it is released when the file
            // cannot be read.
            if (!Lock()) { return false; }

            if (File.Exists(_configFile))
            {
                Configuration? global = null;
                // If deserialization throws or yields null, finally releases the lock before that
                // exception or the corruption exception below propagates, so a failed read does
                // not leave the file locked.
                try { global = Json.Deserialize<Configuration>(File.ReadAllText(_configFile)); }
                finally { if (global == null) Unlock(); }

                if (global == null)
                {
                    throw new Exception("Configuration file is corrupted!" );
                }

                // Replaces the whole in-memory configuration, discarding any unsaved changes.
                _loadedConfig = global;

                return true;
            }

            // Missing file counts as success, with the lock held and the current in-memory
            // configuration kept.
            return true;
        }

        /// <summary>
        /// release defaults to true; pass false to keep holding the lock after writing.
        /// </summary>
        internal static bool Save(bool release = true)
        {
            Directory.Create(File.GetDirectory(_configFile));

            // Only allow saving if the lock is correct.
            if (Semaphore.IsLocked(_configFile) && !Semaphore.OwnsLock(_configFile)) { return false; }

            // Any previous backup is removed before the current file is copied to it.
            if (File.Exists(_backupFile)) { File.Delete(_backupFile); }
            if (File.Exists(_configFile)) { File.Copy(_configFile, _backupFile); }

            var text = Json.Serialize(_loadedConfig);
            File.WriteAllText(_configFile, text);

            // The file is read back and compared with the serialized text: a match drops the
            // backup, a mismatch restores the previous file from it and reports false. In both
            // cases the lock is released only when release is true.
            if (File.ReadAllText(_configFile) == text)
            {
                File.Delete(_backupFile);

                if (release)
                    Unlock();

                return true;
            }
            else
            {
                File.Delete(_configFile);
                File.Move(_backupFile, _configFile);

                if (release)
                    Unlock();

                return false;
            }
        }

        internal static void AddInstallation(Installation inst)
        {
            // Appends without checking for an existing entry with the same InstallationId.
            _loadedConfig.Installations.Add(inst);
        }

        /// <summary>
        /// Replaces by id: the old entry is removed and the new one appended at the end, so list
        /// order changes; returns false and adds nothing when no entry has that id.
        /// </summary>
        internal static bool SetInstallation(Installation inst)
        {
            if (!RemoveInstallation(inst.InstallationId)) { return false; }
            AddInstallation(inst);
            return true;
        }

        internal static bool RemoveInstallation(Guid instId)
        {
            // Find yields null when nothing matches, and removing null from the list finds
            // nothing, so the result is false.
            return _loadedConfig.Installations.Remove(_loadedConfig.Installations.Find(x => x.InstallationId == instId));
        }

        /// <summary>
        /// Skips reloading when this process owns the lock, so changes made under the lock stay
        /// visible; otherwise reloads from disk, discarding unsaved changes, and returns null if
        /// the lock can't be taken.
        /// </summary>
        internal static Installation GetInstallation(Guid instId)
        {
            // Only allow if the lock is correct.
            if (!Semaphore.OwnsLock(_configFile) && !LoadAndUnlock()) { return null; }

            return _loadedConfig.Installations.Find(x => x.InstallationId == instId);
        }

        /// <summary>
        /// Same lock rule as GetInstallation; the returned list is the live in-memory list, so
        /// editing it edits the configuration.
        /// </summary>
        internal static List<Installation> GetInstallations()
        {
            // Only allow if the lock is correct.
            if (!Semaphore.OwnsLock(_configFile) && !LoadAndUnlock()) { return null; }

            return _loadedConfig.Installations;
        }

        /// <summary>
        /// Same lock rule; returns the first entry for the product whose Location exists as a
        /// directory and for which Path.EqualOrChild(path, Location) holds.
        /// </summary>
        internal static Installation MatchInstallation(string path, Guid productId)
        {
            // Only allow if the lock is correct.
            if (!Semaphore.OwnsLock(_configFile) && !LoadAndUnlock()) { return null; }

            return _loadedConfig.Installations.Find(x => x.ProductId == productId && Directory.Exists(x.Location) && Path.EqualOrChild(path, x.Location));
        }

        internal static Installation GetDefault(Guid productId)
        {
            // The Defaults map is read from memory before GetInstallation applies its lock rule;
            // an id with no matching entry gives null.
            if (_loadedConfig.Defaults.TryGetValue(productId, out Guid instId)) return GetInstallation(instId);
            else return null;
        }

        internal static bool IsDefault(Installation inst)
        {
            return _loadedConfig.Defaults.ContainsKey(inst.ProductId) && _loadedConfig.Defaults[inst.ProductId] == inst.InstallationId;
        }

        internal static void SetDefault(Installation inst)
        {
            // In memory only; one default per product, overwritten by each later call.
            if (_loadedConfig.Defaults.ContainsKey(inst.ProductId))
                _loadedConfig.Defaults[inst.ProductId] = inst.InstallationId;
            else
                _loadedConfig.Defaults.Add(inst.ProductId, inst.InstallationId);
        }
    }
}
