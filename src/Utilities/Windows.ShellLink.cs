using System.Runtime.InteropServices;

namespace Installer.Client.Core.Utilities
{
    internal static partial class Windows
    {
        /// <summary>
        /// The shell's ShellLink COM class; CreateShortcut uses it as IShellLink and IPersistFile.
        /// </summary>
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLink
        {
        }
    }
}
