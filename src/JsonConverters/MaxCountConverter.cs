/*
 * Reads a maximum count given either as a JSON number or as the string "infinity" in any letter
 * case, and maps infinity to null. Writing throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace ProjectTree.DAL.JsonConverters;

[UsedImplicitly]
internal class MaxCountConverter : JsonConverter<int?>
{
    public override int? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // Both "Infinity" and "INFINITY" give null. Every other token, other strings included,
        // goes to the int read below.
        if (reader.TokenType == JsonTokenType.String && string.Equals(reader.GetString(), "infinity", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        
        return JsonSerializer.Deserialize<int>(ref reader, options);
    }

    public override void Write(Utf8JsonWriter writer, int? value, JsonSerializerOptions options)
    {
        throw new InvalidOperationException();
    }
}
