/*
 * Defines one shared constant: the relative path of an exit batch file.
 */
namespace Installer.Client.Core.Utilities;

internal static class Constants
{
    internal const string ExitBatch = "./exit.bat";
}
