/*
 * Parses version strings of the form major.minor.patch into a VersionNumber.
 */
using System.Text.RegularExpressions;
using Installer.Models;

namespace Installer.Utilities;

public static class SemanticVersioning
{
    /// <summary>
    /// Exactly three numeric parts are required, so "1.2" fails. A pre-release or build suffix is
    /// matched but dropped: "1.2.3-beta.1+7" gives 1.2.3.
    /// </summary>
    private static readonly Regex _pattern = new(@"^(\d+)\.(\d+)\.(\d+)(-[0-9A-Za-z.-]+)?(\+[0-9A-Za-z.-]+)?$");

    /// <summary>
    /// Parses "1.2.3" and "1.2.3-beta.1"; false, with null, on anything else.
    /// </summary>
    public static bool TryParse(string text, out VersionNumber? version)
    {
        // A null text is matched as an empty string, so it fails instead of throwing.
        var match = _pattern.Match(text ?? "");
        version = match.Success
            ? new VersionNumber(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value))
            : null;

        return match.Success;
    }
}
