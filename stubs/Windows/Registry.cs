// Stand-in for the Windows registry on other systems, compiled into the library there: a key is a
// folder below %ProgramData%/Registry, a value a file "=name" in it holding the value as text.

using System.Globalization;
using System.IO;

namespace Microsoft.Win32;

internal static class Registry
{
    internal static readonly RegistryKey LocalMachine = new(Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramData%"), "Registry", "HKEY_LOCAL_MACHINE"));
}

internal sealed class RegistryKey : IDisposable
{
    private readonly string _folder;

    internal RegistryKey(string folder) => _folder = folder;

    public RegistryKey CreateSubKey(string name)
    {
        Directory.CreateDirectory(SubKey(name));
        return new RegistryKey(SubKey(name));
    }

    /// <summary>
    /// writable is ignored here, whereas Microsoft.Win32 returns a read-only key when it is false,
    /// and that key refuses writes.
    /// </summary>
    public RegistryKey? OpenSubKey(string name, bool writable) => Directory.Exists(SubKey(name)) ? new RegistryKey(SubKey(name)) : null;

    /// <summary>
    /// Values are stored as text, so GetValue returns a string here even for an int, which the real
    /// registry gives back as an int.
    /// </summary>
    public void SetValue(string name, object value) => File.WriteAllText(Value(name), Convert.ToString(value, CultureInfo.InvariantCulture));

    public object? GetValue(string name) => File.Exists(Value(name)) ? File.ReadAllText(Value(name)) : null;

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        if (throwOnMissingValue && !File.Exists(Value(name)))
            throw new ArgumentException("No value named " + name);

        File.Delete(Value(name));
    }

    public void DeleteSubKeyTree(string name, bool throwOnMissingSubKey)
    {
        if (Directory.Exists(SubKey(name)))
            Directory.Delete(SubKey(name), true);
        else if (throwOnMissingSubKey)
            throw new ArgumentException("No subkey named " + name);
    }

    public void Dispose()
    {
    }

    private string SubKey(string name) => Path.Combine(name.Split('\\', StringSplitOptions.RemoveEmptyEntries).Prepend(_folder).ToArray());

    private string Value(string name) => Path.Combine(_folder, "=" + name);
}
