/*
 * Records which component is attached to which connector.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.Modification;

public sealed class ConnectedComponentStoreModel
{
    public required string ConnectorId { get; init; }

    public required string ComponentId { get; init; }
}
