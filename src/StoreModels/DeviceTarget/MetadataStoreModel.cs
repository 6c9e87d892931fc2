/*
 * Identifying metadata of a device target: unique id, display name, producer and version, all
 * required.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget;

internal sealed class MetadataStoreModel
{
    public required string UniqueId { get; init; }

    public required string DisplayName { get; init; }
    
    public required string Producer { get; init; }
    
    public required string Version { get; init; }
}
