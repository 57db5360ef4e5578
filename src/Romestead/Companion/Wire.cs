/*
 * Serializes values to JSON with web defaults (camelCase names) and public fields included, as
 * text or UTF-8 bytes.
 */
using System.Text.Json;

namespace Romestead.Companion;

internal static class Wire
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { IncludeFields = true };

    internal static string Text(object value) => JsonSerializer.Serialize(value, Options);

    internal static byte[] Bytes(object value) => JsonSerializer.SerializeToUtf8Bytes(value, Options);
}
