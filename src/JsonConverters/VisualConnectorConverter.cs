/*
 * Turns a JSON visual connector into one of five concrete models chosen by its "Type" field,
 * buffering the object in a JsonDocument and deserializing it again as the chosen type. An
 * unrecognized type name makes Read return null instead of throwing, while a missing field or an
 * unmapped value throws JsonException. Writing throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using JetBrains.Annotations;
using ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

namespace ProjectTree.DAL.JsonConverters;

[UsedImplicitly]
internal sealed class VisualConnectorConverter : JsonConverter<BaseVisualConnectorStoreModel>
{
    public override BaseVisualConnectorStoreModel? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        using var document = JsonDocument.ParseValue(ref reader);

        // The key "Type" is matched case-sensitively, as in DeviceConverter and unlike the
        // lowercase "type" of the connector converters.
        if (!document.RootElement.TryGetProperty(
                nameof(BaseVisualConnectorStoreModel.Type),
                out var typeDiscriminatorElement))
        {
            throw new JsonException();
        }

        // TryParse ignores case and returns false for a JSON null, so {"Type":"pous"} gives POUs,
        // while {"Type":"Unknown"} makes Read return null.
        if (!Enum.TryParse<VisualConnectorDiscriminator>(
                typeDiscriminatorElement.GetString(),
                true,
                out var type))
        {
            return null;
        }

        var targetType = type switch
        {
            VisualConnectorDiscriminator.Default => typeof(VisualConnectorStoreModel),
            VisualConnectorDiscriminator.POUs => typeof(PouVisualConnectorStoreModel),
            VisualConnectorDiscriminator.TaskManager => typeof(TaskManagerVisualConnectorStoreModel),
            VisualConnectorDiscriminator.Device => typeof(DeviceVisualConnectorStoreModel),
            VisualConnectorDiscriminator.Communications => typeof(CommunicationVisualConnectorStoreModel),
            _ => throw new JsonException()
        };

        return (BaseVisualConnectorStoreModel) JsonSerializer.Deserialize(document.RootElement.GetRawText(), targetType, options)!;
    }

    public override void Write(Utf8JsonWriter writer, BaseVisualConnectorStoreModel value, JsonSerializerOptions options)
    {
        throw new InvalidOperationException();
    }
}
