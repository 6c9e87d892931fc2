/*
 * Visual connector for POUs, keyed by one required connector id.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

public sealed class PouVisualConnectorStoreModel : BaseVisualConnectorStoreModel
{
    public required string ConnectorId { get; init; }

    public override string Type => VisualConnectorDiscriminator.POUs.ToString();
}
