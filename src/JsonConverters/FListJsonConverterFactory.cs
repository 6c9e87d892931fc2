using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using FunctionalProgramming;
using JetBrains.Annotations;

namespace ProjectTree.DAL.JsonConverters;

/// <summary>
/// Reads a JSON array into an FList and writes an FList as an array; each element goes through the
/// options, so the element converters and property names apply.
/// </summary>
[UsedImplicitly]
internal sealed class FListJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert.IsGenericType && typeToConvert.GetGenericTypeDefinition() == typeof(FList<>);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(
            typeof(FListJsonConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()[0]))!;

    private sealed class FListJsonConverter<T> : JsonConverter<FList<T>>
    {
        public override FList<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            FList.CreateRange(JsonSerializer.Deserialize<T[]>(ref reader, options)!);

        public override void Write(Utf8JsonWriter writer, FList<T> value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize<IEnumerable<T>>(writer, value, options);
    }
}
