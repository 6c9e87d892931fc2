/*
 * Device visual connector; the JSON key ConnectorId fills DeviceConnectorId, and Type is "Device".
 */
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

public sealed class DeviceVisualConnectorStoreModel : BaseVisualConnectorStoreModel
{
    [JsonPropertyName("ConnectorId")] public required string DeviceConnectorId { get; init; }

    public override string Type => VisualConnectorDiscriminator.Device.ToString();
}
