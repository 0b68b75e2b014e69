/*
 * Expands placeholder tokens, written as a name in braces, inside strings from version metadata,
 * and then expands Windows %VARIABLE% references. Each token is resolved by ExpandSingle; the
 * overloads without an Installation cannot resolve appdir or appfolder, which then stay in braces.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Installer.Models;
using Sharpunits.IO;

namespace Installer.Client.Core.Utilities
{
    internal static class Variables
    {
        internal static string ExpandString(string inpt, Installation inst, MetaData meta)
        {
            // Null in, null out, which callers rely on to apply their own fallbacks.
            if (inpt == null) { return null; }

            var res = inpt;

            // Lazy match of the shortest braced text of at least one character, so "{}" is left
            // alone and "{a}{b}" yields two matches. Matches come from the original input, so
            // replacement values are not rescanned, and Replace substitutes every occurrence of a
            // repeated token.
            var matches = Regex
                .Matches(inpt, @"(\{(.+?)\})")
                .Cast<Match>();

            foreach (var m in matches)
            {
                res = res.Replace(m.Groups[1].Value, ExpandSingle(m.Groups[2].Value, inst, meta));
            }

            // Runs after token expansion so the %ProgramData% produced by "startmenu" is resolved
            // too: "{startmenu}" for product Tool ends up as the ProgramData Start Menu path
            // ending in Programs\Tool.
            res = Environment.ExpandEnvironmentVariables(res);

            return res;
        }

        internal static string ExpandString(string inpt, MetaData meta)
        {
            if (inpt == null) { return null; }

            var res = inpt;

            var matches = Regex
                .Matches(inpt, @"(\{(.+?)\})");

            foreach (Match m in matches)
            {
                res = res.Replace(m.Groups[1].Value, ExpandSingle(m.Groups[2].Value, meta));
            }

            res = Environment.ExpandEnvironmentVariables(res);

            return res;
        }

        internal static string ExpandSingle(string inpt, Installation inst, MetaData meta)
        {
            return inpt switch
            {
                "appdir" or "appfolder" => inst.Location,
                _ => ExpandSingle(inpt, meta)
            };
        }

        internal static string ExpandSingle(string inpt, MetaData meta)
        {
            // Parsed on every call; when parsing fails versionNumber is null and vers_major and
            // vers_short_number expand to empty strings.
            Installer.Utilities.SemanticVersioning.TryParse(meta.Version.ProductVersionNumber, out VersionNumber? versionNumber);

            // Unknown names come back wrapped in braces, leaving the token unchanged. "channel"
            // gives " (Beta)" with a leading space or nothing, so "{prod_name}{channel}" gives
            // "Tool (Beta)".
            return inpt switch
            {
                "startmenu" => $"%ProgramData%\\Microsoft\\Windows\\Start Menu\\Programs\\{meta.Product.Name}",
                "arkeysdir" => FileSystem.ObleroRoot(),
                "arkeyshared" => Path.Combine(FileSystem.ObleroRoot(), "shared"),
                "arkeydata" => FileSystem.ObleroData,
                "arkeyuser" => FileSystem.UserData,
                "vers_number" => meta.Version.ProductVersionNumber,
                "vers_major" => versionNumber?.Major.ToString() ?? "",
                "vers_short_number" => versionNumber?.ToStableString() ?? "",
                "vers_id" => meta.Version.ProductVersionId.ToString(),
                "prod_name" => meta.Product.Name,
                "prod_id" => meta.Product.ProductId.ToString(),
                "channel" => meta.Channel.AppendNameToVersion ? $" ({meta.Channel.Name})" : "",
                _ => $"{{{inpt}}}",
            };
        }
    }
}
