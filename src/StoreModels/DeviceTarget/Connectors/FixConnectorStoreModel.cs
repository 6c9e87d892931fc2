/*
 * Fixed connector with a visu_id and a default component id. The default id must be set at
 * initialization but may be null. Type is "Fix".
 */
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

public sealed class FixConnectorStoreModel : BaseConnectorStoreModel
{
    [JsonPropertyName("visu_id")] public string? ConnectorId { get; init; }
    
    [JsonPropertyName("connected_by_default_component_id")]
    public required string? ConnectedByDefaultComponentId { get; init; }
    
    public override string Type => ConnectorDiscriminator.Fix.ToString();
}
