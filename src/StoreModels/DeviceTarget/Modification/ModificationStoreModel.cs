/*
 * One target modification: its name, its description, the components already connected and the
 * components that can be connected, all required.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.Modification;

public sealed class ModificationStoreModel
{
    /// <summary>
    /// The JSON keys are ModificationName and ModificationDescription, not Name and Description.
    /// </summary>
    [JsonPropertyName("ModificationName")]
    public required string Name { get; init; }

    [JsonPropertyName("ModificationDescription")]
    public required string Description { get; init; }

    public required ImmutableArray<ConnectedComponentStoreModel> ConnectedComponents { get; init; }

    public required ImmutableArray<ConnectableComponentStoreModel> ConnectableComponents { get; init; }

}
