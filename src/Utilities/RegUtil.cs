#pragma warning disable CA1416

using Microsoft.Win32;

namespace Installer.Client.Core.Utilities;

/// <summary>
/// An installation's entries in the registry: its uninstall entry, the default installation of its
/// product and its file types.
/// </summary>
internal static class RegUtil
{
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
    private const string DefaultsKey = @"SOFTWARE\Oblero Systems\Defaults";
    private const string ClassesKey = @"SOFTWARE\Classes\";

    internal static void WriteRegistration(WindowsRegistration reg)
    {
        using var key = Registry.LocalMachine.CreateSubKey(UninstallKey + reg.InstallationId.ToString("B"));
        key.SetValue("DisplayIcon", reg.DisplayIcon ?? "");
        key.SetValue("DisplayName", reg.DisplayName);
        key.SetValue("DisplayVersion", reg.DisplayVersion);
        key.SetValue("EstimatedSize", (int)reg.EstimatedSize);
        key.SetValue("InstallDate", reg.InstallDate.ToString("yyyyMMdd"));
        key.SetValue("FullVersion", reg.FullVersion);
        key.SetValue("Version", reg.Version?.ToStableString() ?? "");
        key.SetValue("InstallLocation", reg.InstallLocation);
        key.SetValue("UninstallString", reg.UninstallString);
        key.SetValue("Publisher", reg.Publisher);
    }

    /// <summary>
    /// Rewrites the values of the entry after an update or repair.
    /// </summary>
    internal static void UpdateRegistration(WindowsRegistration reg) => WriteRegistration(reg);

    internal static void RemoveRegistration(Guid installationId)
        => Registry.LocalMachine.DeleteSubKeyTree(UninstallKey + installationId.ToString("B"), false);

    /// <summary>
    /// Records which installation is the default of its product.
    /// </summary>
    internal static void WriteDefaultInst(Installation inst) => SetValue(DefaultsKey, inst.ProductId.ToString(), inst.InstallationId.ToString());

    /// <summary>
    /// The file type's entry for this installation under a ProgID of its own, made the extension's
    /// default handler when isDefault.
    /// </summary>
    internal static void RegisterExtension(Installation inst, LocalFileExtension ext, bool isDefault)
    {
        var progId = ProgId(inst, ext);
        var verb = ClassesKey + progId + @"\shell\" + ext.Original.Verb;

        SetValue(ClassesKey + progId, "", ext.Description ?? "");
        SetValue(ClassesKey + progId + @"\DefaultIcon", "", ext.IconPath ?? "");
        SetValue(verb, "", ext.MenuText ?? "");
        SetValue(verb + @"\command", "", ext.Command ?? "");
        SetValue(ClassesKey + ext.Original.Extension + @"\OpenWithProgids", progId, "");
        if (isDefault)
            SetValue(ClassesKey + ext.Original.Extension, "", progId);
    }

    /// <summary>
    /// Removes the verb; with complete the whole entry, and the extension's link to it.
    /// </summary>
    internal static void RemoveExtension(Installation inst, LocalFileExtension ext, bool complete)
    {
        var progId = ProgId(inst, ext);
        Registry.LocalMachine.DeleteSubKeyTree(ClassesKey + progId + @"\shell\" + ext.Original.Verb, false);
        if (!complete)
            return;

        Registry.LocalMachine.DeleteSubKeyTree(ClassesKey + progId, false);
        using var extKey = Registry.LocalMachine.OpenSubKey(ClassesKey + ext.Original.Extension, true);
        using var progIds = extKey?.OpenSubKey("OpenWithProgids", true);
        progIds?.DeleteValue(progId, false);
        if (extKey?.GetValue("") as string == progId)
            extKey.DeleteValue("", false);
    }

    private static string ProgId(Installation inst, LocalFileExtension ext) => "Oblero" + ext.Original.Extension + "." + inst.InstallationId.ToString("N");

    private static void SetValue(string keyPath, string name, object value)
    {
        using var key = Registry.LocalMachine.CreateSubKey(keyPath);
        key.SetValue(name, value);
    }
}
