/*
 * Slot connector with a visu_id, an optional default component, a connections group, a display
 * name and an allow_empty flag; its discriminator is "Slot".
 */
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

public sealed class SlotConnectorStoreModel : BaseConnectorStoreModel
{
    [JsonPropertyName("visu_id")] public string? ConnectorId { get; init; }

    [JsonPropertyName("connected_by_default_component_id")]
    public string? ConnectedByDefaultComponentId { get; init; }

    [JsonPropertyName("connections_group")]
    public string? ConnectionsGroup { get; init; }

    /// <summary>
    /// When the key is absent from the JSON, this stays false.
    /// </summary>
    [JsonPropertyName("allow_empty")] public bool AllowEmpty { get; init; }

    [JsonPropertyName("display_name")]
    public string? DisplayName { get; init; }

    public override string Type => ConnectorDiscriminator.Slot.ToString();
}
