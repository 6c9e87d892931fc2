/*
 * Chooses the concrete connector model for a JSON object from its lowercase "type" field (Fix,
 * Slot or Var, matched without regard to case) and deserializes the object again as that type. The
 * object is first buffered into a JsonDocument, because the discriminator may come after the other
 * properties. Writing throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using JetBrains.Annotations;
using ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

namespace ProjectTree.DAL.JsonConverters;

[UsedImplicitly]
internal sealed class ConnectorConverter : JsonConverter<BaseConnectorStoreModel>
{
    public override BaseConnectorStoreModel Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        using var document = JsonDocument.ParseValue(ref reader);
        
        // The key lookup is case-sensitive, so only "type" matches.
        if (!document.RootElement.TryGetProperty(
                nameof(BaseConnectorStoreModel.Type).ToLowerInvariant(),
                out var typeDiscriminatorElement))
        {
            throw new JsonException();
        }

        // For example, {"type":"slot","visu_id":"X1"} gives Slot and then SlotConnectorStoreModel.
        // An unknown name throws ArgumentException from Enum.Parse, and a "type" value that is not
        // a string makes GetString throw InvalidOperationException.
        var targetType = Enum.Parse<ConnectorDiscriminator>(typeDiscriminatorElement.GetString()!, true) 
            switch
            {
                ConnectorDiscriminator.Fix => typeof(FixConnectorStoreModel),
                ConnectorDiscriminator.Slot => typeof(SlotConnectorStoreModel),
                ConnectorDiscriminator.Var => typeof(VarConnectorStoreModel),
                _ => throw new JsonException()
            };
    
        // Deserializing as the concrete subtype bypasses this converter, which is bound to the
        // base type, so the call does not recurse.
        return 
            (BaseConnectorStoreModel) JsonSerializer.Deserialize(document.RootElement.GetRawText(), targetType, options)!;
    }

    public override void Write(Utf8JsonWriter writer, BaseConnectorStoreModel value, JsonSerializerOptions options)
    {
        throw new InvalidOperationException();
    }
}
