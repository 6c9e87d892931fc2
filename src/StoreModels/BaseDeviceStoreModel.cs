/*
 * Abstract stored device; DeviceConverter picks the concrete model from Type.
 */
namespace ProjectTree.DAL.StoreModels;

public abstract class BaseDeviceStoreModel : IDiscriminator
{
    public abstract string Type { get; }
}
