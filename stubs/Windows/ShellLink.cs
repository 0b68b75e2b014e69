// Stand-in for the Windows shell's ShellLink COM class on other systems, compiled into the library
// there: Save writes the link's target and description, and its icon when one is set, a line each,
// into the .lnk file.

using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Installer.Client.Core.Utilities
{
    internal static partial class Windows
    {
        internal class ShellLink : IShellLink, IPersistFile
        {
            private string _target = "";
            private string _description = "";
            private string? _icon;

            public void SetPath(string pszFile) => _target = pszFile;

            public void SetDescription(string pszName) => _description = pszName;

            /// <summary>
            /// iIcon is dropped here, whereas the shell's ShellLink keeps the icon's index
            /// alongside its path.
            /// </summary>
            public void SetIconLocation(string pszIconPath, int iIcon) => _icon = pszIconPath;

            /// <summary>
            /// fRemember is ignored here, whereas under IPersistFile a true value makes the saved
            /// file the object's current file.
            /// </summary>
            public void Save(string pszFileName, bool fRemember)
                => System.IO.File.WriteAllLines(pszFileName, _icon == null ? new[] { _target, _description } : new[] { _target, _description, _icon });

            // The library calls none of the members below.
            public void GetPath(StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags) => throw new NotSupportedException();
            public void GetIDList(out IntPtr ppidl) => throw new NotSupportedException();
            public void SetIDList(IntPtr pidl) => throw new NotSupportedException();
            public void GetDescription(StringBuilder pszName, int cchMaxName) => throw new NotSupportedException();
            public void GetWorkingDirectory(StringBuilder pszDir, int cchMaxPath) => throw new NotSupportedException();
            public void SetWorkingDirectory(string pszDir) => throw new NotSupportedException();
            public void GetArguments(StringBuilder pszArgs, int cchMaxPath) => throw new NotSupportedException();
            public void SetArguments(string pszArgs) => throw new NotSupportedException();
            public void GetHotkey(out short pwHotkey) => throw new NotSupportedException();
            public void SetHotkey(short wHotkey) => throw new NotSupportedException();
            public void GetShowCmd(out int piShowCmd) => throw new NotSupportedException();
            public void SetShowCmd(int iShowCmd) => throw new NotSupportedException();
            public void GetIconLocation(StringBuilder pszIconPath, int cchIconPath, out int piIcon) => throw new NotSupportedException();
            public void SetRelativePath(string pszPathRel, int dwReserved) => throw new NotSupportedException();
            public void Resolve(IntPtr hwnd, int fFlags) => throw new NotSupportedException();
            public void GetClassID(out Guid pClassID) => throw new NotSupportedException();
            public int IsDirty() => throw new NotSupportedException();
            public void Load(string pszFileName, int dwMode) => throw new NotSupportedException();
            public void SaveCompleted(string pszFileName) => throw new NotSupportedException();
            public void GetCurFile(out string ppszFileName) => throw new NotSupportedException();
        }
    }
}
