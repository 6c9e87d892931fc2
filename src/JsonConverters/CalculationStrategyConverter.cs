/*
 * Reads a calculation strategy from JSON by looking at its lowercase "type" field, then
 * deserializes the whole object again as the concrete store model that value selects. Writing
 * through this converter throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using JetBrains.Annotations;
using ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

namespace ProjectTree.DAL.JsonConverters;

[UsedImplicitly]
internal sealed class CalculationStrategyConverter : JsonConverter<BaseCalculationStrategyStoreModel>
{
    public override BaseCalculationStrategyStoreModel Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        using var document = JsonDocument.ParseValue(ref reader);
        // TryGetProperty matches case-sensitively, so the key must be exactly "type"; a payload
        // keyed "Type" is rejected with JsonException.
        if (!document.RootElement.TryGetProperty(
                nameof(BaseCalculationStrategyStoreModel.Type).ToLowerInvariant(),
                out var typeDiscriminatorElement))
        {
            throw new JsonException();
        }

        // The parse ignores case, so "count" and "COUNT" both give Count. An unknown name makes
        // Enum.Parse throw ArgumentException rather than JsonException, and a numeric string whose
        // value has no arm falls into the throwing default.
        var targetType = Enum.Parse<CalculationStrategyDiscriminator>(typeDiscriminatorElement.GetString()!, true)
        switch
        {
            CalculationStrategyDiscriminator.Size => typeof(SizeCalculationStrategyStoreModel),
            CalculationStrategyDiscriminator.Count => typeof(CountCalculationStrategyStoreModel),
            _ => throw new JsonException()
        };
    
        // A JsonConverter<T> claims only T itself, so deserializing the raw text as the concrete
        // subtype does not re-enter this converter.
        return (BaseCalculationStrategyStoreModel) JsonSerializer.Deserialize(document.RootElement.GetRawText(), targetType, options)!;
    }

    public override void Write(Utf8JsonWriter writer, BaseCalculationStrategyStoreModel value, JsonSerializerOptions options)
    {
        throw new InvalidOperationException();
    }
}
