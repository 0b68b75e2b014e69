#pragma warning disable CA1416

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Installer.Client.Core.Internal;
using Installer.Models;
using Installer.Models.Responses;
using Microsoft.Win32;
using Sharpunits.IO;

namespace Installer.Client.Core.Utilities
{
    internal static partial class Windows
    {
        internal static void UpdateLocals(Installation inst, MetaData meta)
        {
            // Runs only when the installation already has shortcuts, so one installed with none
            // selected gets none for the new version either.
            if (inst.Options.Shortcuts.Any())
            {
                // Removal uses the old expanded paths, so it must happen before the entries are
                // updated and re-expanded.
                RemoveShortcuts(inst);

                foreach (ShortcutResponse shrt in meta.Version.Shortcuts)
                {
                    // Matched on the raw Path and Target: a match keeps its LocalShortcut object
                    // and takes the new definition, anything else is added. Entries the version no
                    // longer defines stay in the list without re-expansion and are recreated with
                    // their previous values.
                    var s = inst.Options.Shortcuts.FirstOrDefault(x => x.Original.Path == shrt.Path && x.Original.Target == shrt.Target);

                    if (s != null)
                    {
                        s.Original = shrt;
                    }
                    else
                    {
                        s = new LocalShortcut { Original = shrt, };

                        inst.Options.Shortcuts.Add(s);
                    }

                    ExpandShortcut(inst, meta, s);
                }

                CreateShortcuts(inst);
            }

            // Same remove, merge and recreate for file extensions, keyed by Extension and Verb.
            if (inst.Options.Extensions.Any())
            {
                RemoveFileExtensions(inst);

                foreach (FileExtensionResponse ext in meta.Version.FileExtensions)
                {
                    var e = inst.Options.Extensions.FirstOrDefault(x => x.Original.Extension == ext.Extension && x.Original.Verb == ext.Verb);

                    if (e != null)
                    {
                        e.Original = ext;
                    }
                    else
                    {
                        e = new LocalFileExtension { Original = ext, };

                        inst.Options.Extensions.Add(e);
                    }

                    ExpandExtension(inst, meta, e);
                }

                // Whether the registration is made as default depends on this installation being
                // the product's default in the in-memory configuration.
                CreateFileExtensions(inst, IntConfig.IsDefault(inst));
            }

            // Runs on every refresh, even with no shortcuts or extensions.
            RegisterEnvironmentVariables(inst, meta);
        }

        internal static void RegisterEnvironmentVariables(Installation inst, MetaData meta)
        {
            // Product name, with "-" and the channel name appended only when the channel appends
            // its name and the product allows side-by-side installs: Tool on channel Beta gives
            // Tool-Beta, whose machine-level value is the install location.
            var envVar = meta.Product.Name + ((meta.Channel.AppendNameToVersion && meta.Product.AllowSidebySide) ? "-" + meta.Channel.Name : "");
            Environment.SetEnvironmentVariable(envVar, inst.Location, EnvironmentVariableTarget.Machine);
        }

        internal static void ExpandExtension(Installation inst, MetaData meta, LocalFileExtension ext)
        {
            ext.Command = Variables.ExpandString(ext.Original.Command, inst, meta);
            // Null results fall back: no icon becomes an empty string and no description becomes
            // the product name, while Command and MenuText may stay null.
            ext.IconPath = Variables.ExpandString(ext.Original.IconPath, inst, meta) ?? "";
            ext.MenuText = Variables.ExpandString(ext.Original.MenuText, inst, meta);
            ext.Description = Variables.ExpandString(ext.Original.Description, inst, meta) ?? meta.Product.Name;
        }

        internal static void CreateFileExtensions(Installation inst, bool isDefault)
        {
            foreach (var ext in inst.Options.Extensions)
                RegUtil.RegisterExtension(inst, ext, isDefault);
        }

        internal static void RemoveFileExtensions(Installation inst, bool complete = false)
        {
            foreach (var ext in inst.Options.Extensions)
            {
                RegUtil.RemoveExtension(inst, ext, complete);
            }
        }

        internal static void ExpandShortcut(Installation inst, MetaData meta, LocalShortcut shrt)
        {
            // A null source field leaves the local value as it was rather than clearing it.
            if (shrt.Original.Path != null)
                shrt.Path = Variables.ExpandString(shrt.Original.Path, inst, meta);

            if (shrt.Original.Target != null)
                shrt.Target = Variables.ExpandString(shrt.Original.Target, inst, meta);

            if (shrt.Original.IconPath != null)
                shrt.IconPath = Variables.ExpandString(shrt.Original.IconPath, inst, meta);

            if (shrt.Original.Name != null)
                shrt.Name = Variables.ExpandString(shrt.Original.Name, inst, meta);
        }

        internal static void CreateShortcuts(Installation inst)
        {
            foreach (var shrt in inst.Options.Shortcuts)
                CreateShortcut(shrt);
        }

        internal static void RemoveShortcuts(Installation inst)
        {
            foreach (var shrt in inst.Options.Shortcuts)
                RemoveShortcut(shrt);
        }

        /// <summary>
        /// Skipped when Path or Name is missing. Name doubles as the link's description, the Path
        /// folder is created first, and the link is written through the same COM object's
        /// IPersistFile interface.
        /// </summary>
        internal static void CreateShortcut(LocalShortcut shrt)
        {

            var path = BuildShortcutPath(shrt);

            if (path == null) { return; }

            IShellLink link = (IShellLink)new ShellLink();

            link.SetDescription(shrt.Name);
            link.SetPath(shrt.Target);
            if (shrt.IconPath != null)
                link.SetIconLocation(shrt.IconPath, 0);

            Sharpunits.IO.Directory.Create(shrt.Path);

            IPersistFile file = (IPersistFile)link;
            file.Save(path, false);
        }

        internal static void RemoveShortcut(LocalShortcut shrt)
        {
            var path = BuildShortcutPath(shrt);

            if (path == null) { return; }

            if (File.Exists(path))
                File.Delete(path);

            // After the .lnk is deleted, its folder is removed only if empty and without
            // recursion, so a folder still holding other entries stays.
            if (Directory.IsEmpty(shrt.Path))
                Directory.Delete(shrt.Path, false);
        }

        private static string BuildShortcutPath(LocalShortcut shrt)
        {
            if (shrt.Path == null || shrt.Name == null) { return null; }
            // Path ...\Programs\Tool with Name Tool gives ...\Programs\Tool\Tool.lnk.
            return Path.Combine(shrt.Path, shrt.Name + ".lnk");
        }

        /// <summary>
        /// Builds the uninstall registration record. size is divided by 1024 with integer division,
        /// so 5,242,880 gives 5120, and Convert.ToUInt32 throws OverflowException if the quotient
        /// is negative or above uint.MaxValue. Side-by-side products get a space and the stable
        /// version string after the name, the string being empty when the version does not parse.
        /// The uninstall command is the installer path, "uninstall" and the installation id.
        /// </summary>
        internal static WindowsRegistration BuildWinReg(Installation inst, MetaData meta, long size)
        {
            Installer.Utilities.SemanticVersioning.TryParse(meta.Version.ProductVersionNumber, out VersionNumber? versionNumber);

            return new WindowsRegistration
            {
                InstallationId = inst.InstallationId,
                DisplayIcon = Variables.ExpandString(meta.Version.IconPath, inst, meta) ?? meta.Version.IconPath,
                DisplayName = meta.Product.AllowSidebySide ? meta.Product.Name + " " + versionNumber?.ToStableString() : meta.Product.Name,
                DisplayVersion = meta.Version.ProductVersionNumber,
                EstimatedSize = Convert.ToUInt32(size / 1024),
                InstallDate = DateTime.Now,
                FullVersion = meta.Version.ProductVersionNumber,
                Version = versionNumber,
                InstallLocation = inst.Location,
                UninstallString = $"{IntClient.InstallerPath()} uninstall {inst.InstallationId}",
                Publisher = "Oblero Systems"
            };
        }

        /// <summary>
        /// COM methods are called by position in the interface's vtable, so their order and
        /// signatures must stay exactly as declared; string parameters are marshalled as UTF-16.
        /// </summary>
        [ComImport]
        //引入COM中Shell Link的GUID
        [Guid("000214F9-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellLink
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)]string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)]string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)]string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszIconPath, int cchIconPath, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)]string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)]string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)]string pszFile);
        }
    }
}
