using Installer.Client.Core.Utilities;

namespace Installer.Client.Core.Api;
/// <summary>
/// Exposes localization lookup to outside callers.
/// </summary>
public static class Texts {
    /// <summary>
    /// Get localized text
    /// </summary>
    /// <param name="key">string that needs to be localized</param>
    /// <returns>localized string</returns>
    public static string Get(string key) { return Localization.GetString(key); }
}
