/*
 * Abstract connector; ConnectorConverter picks Fix, Slot or Var from its type.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

public abstract class BaseConnectorStoreModel : IDiscriminator
{
    public abstract string Type { get; }
}
