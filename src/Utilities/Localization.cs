using System.Resources;

namespace Installer.Client.Core.Utilities;

/// <summary>
/// Texts from the string resource Resources/Strings.resx that ships in the library.
/// </summary>
internal static class Localization
{
    private static readonly ResourceManager _resources = new("Installer.Client.Core.Resources.Strings", typeof(Localization).Assembly);

    /// <summary>
    /// The text for the key; the key itself when the resource has none.
    /// </summary>
    internal static string GetString(string key) => _resources.GetString(key) ?? key;

    internal static string GetString(string key, params object[] args) => string.Format(GetString(key), args);
}
