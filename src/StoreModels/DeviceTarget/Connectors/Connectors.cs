/*
 * Declares two enums: one names connector kinds, the other names calculation strategy kinds.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

enum ConnectorDiscriminator {
    Fix, Slot, Var
}

enum CalculationStrategyDiscriminator {
    Size, Count
}
