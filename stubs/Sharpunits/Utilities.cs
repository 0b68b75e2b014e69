// Stand-in for the outside Sharpunits library (no registry serves it): file hashes (SHA-256) and the machine's id.

using System.Security.Cryptography;
using System.Text;

namespace Sharpunits.Utilities;

public static class Hashing
{
    /// <summary>
    /// The file's SHA-256 as lower-case hex.
    /// </summary>
    public static string HashFromFile(string path)
    {
        using var stream = System.IO.File.OpenRead(path);
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }
}

public static class Machine
{
    /// <summary>
    /// Derived from the machine's name, so it stays the same on one machine.
    /// </summary>
    public static string GetMachineId() => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));
}
