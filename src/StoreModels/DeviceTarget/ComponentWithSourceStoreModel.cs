/*
 * Pairs a target component with its required source string.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget;

internal sealed class ComponentWithSourceStoreModel
{
    public required ComponentStoreModel Component { get; init; }
    
    public required string Source { get; init; }
}
