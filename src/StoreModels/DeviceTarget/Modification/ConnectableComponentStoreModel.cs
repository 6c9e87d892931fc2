/*
 * Lists the component ids that may be attached to one connector.
 */
using System.Collections.Immutable;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.Modification;

public class ConnectableComponentStoreModel
{
    public required string ConnectorId { get; init; }

    public required ImmutableArray<string> ComponentIds { get; init; }
}
