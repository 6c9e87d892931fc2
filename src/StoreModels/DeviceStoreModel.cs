/*
 * Stored form of one device in a project: its target identity, root component, programs, optional
 * task manager, communications and connection settings. From assembles an instance from parts
 * already converted to store models. Type fixes the discriminator that DeviceConverter maps back
 * to this class.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.DevicesTree.Custom;

namespace ProjectTree.DAL.StoreModels;

public class DeviceStoreModel : BaseDeviceStoreModel
{
    public string? TargetUniqueId { get; init; }
    
    public string? ModificationName { get; init; } 
    
    public string? TargetVersion { get; init; }

    public ComponentStoreModel Component { get; init; }

    public FList<PouComponentStoreModel> Programs { get; init; }

    public ComponentStoreModel? TaskManager { get; init; }

    public FList<ComponentStoreModel> Communications { get; init; }

    public ComponentStoreModel ConnectionSettings { get; init; }

    /// <summary>
    /// This is AltaDevice, the key that DeviceConverter's table maps back to this class, so a
    /// written record reads back as DeviceStoreModel.
    /// </summary>
    public override string Type => DeviceTypes.AltaDevice;

    /// <summary>
    /// The arguments are assigned as given, without checks.
    /// </summary>
    internal static DeviceStoreModel From(ComponentStoreModel deviceComponent, string? targetUniqueId, 
        string? targetVersion, string? modificationName, FList<ComponentStoreModel> communications,
        ComponentStoreModel? taskManager, FList<PouComponentStoreModel> programs, ComponentStoreModel connectionSettings) =>
        new()
        {
            Component = deviceComponent,
            ModificationName = modificationName,
            Communications = communications,
            TaskManager = taskManager,
            Programs = programs,
            TargetUniqueId = targetUniqueId,
            TargetVersion = targetVersion,
            ConnectionSettings = connectionSettings
        };
}


internal class DeviceTypes
{
    internal const string AltaDevice = nameof(AltaDevice);
    internal const string ExtensionDevice = nameof(ExtensionDevice);
}
