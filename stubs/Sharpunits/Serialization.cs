// Stand-in for the outside Sharpunits library (no registry serves it): its JSON calls, over System.Text.Json.

using System.Text.Json;

namespace Sharpunits.Serialization;

public static class Json
{
    private static readonly JsonSerializerOptions _options = new() { WriteIndented = true };

    public static string Serialize(object value) => JsonSerializer.Serialize(value, value.GetType(), _options);

    public static T? Deserialize<T>(string text) => JsonSerializer.Deserialize<T>(text, _options);
}
