/*
 * Abstract visual connector; VisualConnectorConverter picks the subtype from Type.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

public abstract class BaseVisualConnectorStoreModel : IDiscriminator
{
    public abstract string Type { get; }
}
