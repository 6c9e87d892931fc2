/*
 * Default visual connector holding a group id and the ids of the connectors in that group; its
 * Type is "Default", the value the converter maps to this class.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

public sealed class VisualConnectorStoreModel : BaseVisualConnectorStoreModel
{
    public required string GroupUniqueId { get; init; }

    public required IReadOnlyCollection<string> ConnectorIDs { get; init; }

    public override string Type => VisualConnectorDiscriminator.Default.ToString();
}
