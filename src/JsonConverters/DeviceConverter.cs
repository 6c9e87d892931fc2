/*
 * Reads a device record as the model named by its "Type" field, falling back to DeviceStoreModel
 * when the field is absent. Devices are written using their runtime type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using JetBrains.Annotations;
using ProjectTree.DAL.StoreModels;

namespace ProjectTree.DAL.JsonConverters;

[UsedImplicitly]
internal sealed class DeviceConverter : JsonConverter<BaseDeviceStoreModel>
{
    /// <summary>
    /// The lookup ignores case, so "altadevice" also maps to DeviceStoreModel. The table has one
    /// entry, so any other value makes Read throw JsonException.
    /// </summary>
    private readonly Dictionary<string, Type> _deviceTypes = new (StringComparer.OrdinalIgnoreCase)
    {
        [DeviceTypes.AltaDevice] = typeof(DeviceStoreModel)
    };
    
    
    public override BaseDeviceStoreModel Read(
        ref Utf8JsonReader reader, 
        Type typeToConvert, 
        JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        using var document = JsonDocument.ParseValue(ref reader);
        // Here the key is "Type" with a capital T, matched case-sensitively. A missing key gives
        // DeviceStoreModel, and a present but unmapped value throws JsonException.
        var targetType = document.RootElement.TryGetProperty(nameof(BaseDeviceStoreModel.Type), out var element)
            ? _deviceTypes.GetValueOrDefault(element.GetString()!) ?? throw new JsonException()
            : typeof(DeviceStoreModel);
            
        return (BaseDeviceStoreModel) JsonSerializer.Deserialize(document.RootElement.GetRawText(), targetType, options)!;
    }

    public override void Write(Utf8JsonWriter writer, BaseDeviceStoreModel value, JsonSerializerOptions options)
    {
        // Casting to object makes the serializer use the runtime type, so the subtype's properties
        // are written and this base-type converter is not called again.
        JsonSerializer.Serialize(writer, (object)value, options);
    }
}
