/*
 * Communications visual connector with one connector id; Type is the literal "Communications",
 * which matches the converter's enum name.
 */
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

public sealed class CommunicationVisualConnectorStoreModel : BaseVisualConnectorStoreModel
{
    [JsonPropertyName("ConnectorId")] public required string ConnectorId { get; init; }

    public override string Type => "Communications";
}
