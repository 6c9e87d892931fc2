/*
 * Stored project holding an optional unique id and its devices; From sets both, taking a definite
 * id.
 */
using FunctionalProgramming;

namespace ProjectTree.DAL.StoreModels;

internal class ProjectStoreModel
{
    public Guid? ProjectUniqueId { get; init; }

    public FList<DeviceStoreModel> Devices { get; init; }
    
    internal static ProjectStoreModel From(Guid projectUniqueId, FList<DeviceStoreModel> devices) => new()
    {
        ProjectUniqueId = projectUniqueId,
        Devices = devices
    };
}
