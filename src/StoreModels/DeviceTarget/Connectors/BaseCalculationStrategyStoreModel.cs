/*
 * Abstract calculation strategy; CalculationStrategyConverter selects the subtype from its type.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

public abstract class BaseCalculationStrategyStoreModel : IDiscriminator
{
    public abstract string Type { get; }
}
