/*
 * Converts connectors, visual connectors and calculation strategies between the domain model and
 * the store model, in both directions. Each conversion switches on the runtime subtype and builds
 * the matching counterpart from its properties. From goes store to domain through constructors,
 * and To goes domain to store through object initializers. Var connectors carry a calculation
 * strategy, so the connector conversions call the private strategy overloads for that nested
 * value. A subtype with no matching arm reaches the discard arm and throws
 * InvalidOperationException, so a new subtype needs an arm in each direction it is converted.
 */
namespace ProjectTree.DAL;

internal static class ConnectorTranslator
{
    /// <summary>
    /// The domain constructors take the stored fields positionally, so the argument order in each
    /// arm must match its constructor. For var connectors, the stored strategy is first rebuilt
    /// through the private strategy overload.
    /// </summary>
    internal static Application.Domain.DeviceTarget.BaseConnector From(
        StoreModels.DeviceTarget.Connectors.BaseConnectorStoreModel storeModel)
    {
        // A null store model matches no type pattern, so it reaches the discard arm and throws
        // InvalidOperationException, not NullReferenceException.
        return storeModel switch
        {
            StoreModels.DeviceTarget.Connectors.FixConnectorStoreModel fc =>
                new Application.Domain.DeviceTarget.FixConnector(fc.ConnectorId, fc.ConnectedByDefaultComponentId),
            StoreModels.DeviceTarget.Connectors.VarConnectorStoreModel vc =>
                new Application.Domain.DeviceTarget.VarConnector(vc.ConnectorId, vc.ConnectedByDefaultComponentId,
                    vc.AllowEmpty, vc.ConnectionsGroup, From(vc.CalculationStrategy), vc.DisplayName),
            StoreModels.DeviceTarget.Connectors.SlotConnectorStoreModel sc =>
                new Application.Domain.DeviceTarget.SlotConnector(sc.ConnectorId, sc.ConnectedByDefaultComponentId,
                    sc.AllowEmpty, sc.ConnectionsGroup, sc.DisplayName),
            _ => throw new InvalidOperationException(),
        };
    }

    /// <summary>
    /// Builds store models with object initializers. The var arm passes the domain Option strategy
    /// through the private To, so an absent strategy is stored as a null CalculationStrategy.
    /// </summary>
    internal static StoreModels.DeviceTarget.Connectors.BaseConnectorStoreModel To(
        Application.Domain.DeviceTarget.BaseConnector connector)
    {
        return connector switch
        {
            Application.Domain.DeviceTarget.FixConnector fixConnector =>
                new StoreModels.DeviceTarget.Connectors.FixConnectorStoreModel
                {
                    ConnectorId = fixConnector.ConnectorId,
                    ConnectedByDefaultComponentId = fixConnector.ConnectedByDefaultComponentId,
                },
            Application.Domain.DeviceTarget.VarConnector varConnector =>
                new StoreModels.DeviceTarget.Connectors.VarConnectorStoreModel
                {
                    ConnectorId = varConnector.ConnectorId,
                    ConnectedByDefaultComponentId = varConnector.ConnectedByDefaultComponentId,
                    AllowEmpty = varConnector.AllowEmpty,
                    ConnectionsGroup = varConnector.ConnectionsGroup,
                    CalculationStrategy = To(varConnector.CalculationStrategy),
                },
            Application.Domain.DeviceTarget.SlotConnector slotConnector =>
                new StoreModels.DeviceTarget.Connectors.SlotConnectorStoreModel
                {
                    ConnectorId = slotConnector.ConnectorId,
                    ConnectedByDefaultComponentId = slotConnector.ConnectedByDefaultComponentId,
                    AllowEmpty = slotConnector.AllowEmpty,
                    ConnectionsGroup = slotConnector.ConnectionsGroup,
                },
            _ => throw new InvalidOperationException(),
        };
    }

    /// <summary>
    /// Each store subtype maps to its own domain type and passes the single identifier it carries.
    /// The plain visual connector is the only one that also passes a group id and its list of
    /// connector ids.
    /// </summary>
    internal static Application.Domain.DeviceTarget.BaseVisualConnector From(
        StoreModels.DeviceTarget.VisualConnectors.BaseVisualConnectorStoreModel storeModel)
    {
        return storeModel switch
        {
            StoreModels.DeviceTarget.VisualConnectors.VisualConnectorStoreModel dc =>
                new Application.Domain.DeviceTarget.VisualConnector(dc.GroupUniqueId, dc.ConnectorIDs),
            StoreModels.DeviceTarget.VisualConnectors.PouVisualConnectorStoreModel pd =>
                new Application.Domain.DeviceTarget.PouVisualConnector(pd.ConnectorId),
            StoreModels.DeviceTarget.VisualConnectors.TaskManagerVisualConnectorStoreModel tmsm =>
                new Application.Domain.DeviceTarget.TaskManagerVisualConnector(tmsm.TaskConnectorId),
            StoreModels.DeviceTarget.VisualConnectors.DeviceVisualConnectorStoreModel dsm =>
                new Application.Domain.DeviceTarget.DeviceVisualConnector(dsm.DeviceConnectorId),
            StoreModels.DeviceTarget.VisualConnectors.CommunicationVisualConnectorStoreModel csm =>
                new Application.Domain.DeviceTarget.CommunicationVisualConnector(csm.ConnectorId),
            _ => throw new InvalidOperationException(),
        };
    }

    /// <summary>
    /// Matches on the domain subtype and copies its identifier into the store model's initializer.
    /// For a group visual connector, the ConnectorIds value is assigned directly to ConnectorIDs
    /// and is not rebuilt here.
    /// </summary>
    internal static StoreModels.DeviceTarget.VisualConnectors.BaseVisualConnectorStoreModel To(
        Application.Domain.DeviceTarget.BaseVisualConnector snapshot)
    {
        return snapshot switch
        {
            Application.Domain.DeviceTarget.PouVisualConnector pouConnector =>
                new StoreModels.DeviceTarget.VisualConnectors.PouVisualConnectorStoreModel
                    {ConnectorId = pouConnector.ConnectorId},
            Application.Domain.DeviceTarget.VisualConnector visualConnector =>
                new StoreModels.DeviceTarget.VisualConnectors.VisualConnectorStoreModel
                {
                    GroupUniqueId = visualConnector.GroupUniqueId, ConnectorIDs = visualConnector.ConnectorIds
                },
            Application.Domain.DeviceTarget.TaskManagerVisualConnector taskManagerConnector =>
                new StoreModels.DeviceTarget.VisualConnectors.TaskManagerVisualConnectorStoreModel
                    {TaskConnectorId = taskManagerConnector.TaskConnectorId},
            Application.Domain.DeviceTarget.CommunicationVisualConnector comVisualConnector =>
                new StoreModels.DeviceTarget.VisualConnectors.CommunicationVisualConnectorStoreModel
                    {ConnectorId = comVisualConnector.ConnectorId},
            _ => throw new InvalidOperationException(),
        };
    }

    /// <summary>
    /// A count strategy keeps only MaxCount, while a size strategy also keeps IoStrategy. A null
    /// stored strategy matches no type pattern and throws through the discard arm.
    /// </summary>
    private static Application.Domain.DeviceTarget.BaseCalculationStrategy From(
        StoreModels.DeviceTarget.Connectors.BaseCalculationStrategyStoreModel storeModel)
    {
        return storeModel switch
        {
            StoreModels.DeviceTarget.Connectors.CountCalculationStrategyStoreModel cs =>
                new Application.Domain.DeviceTarget.CountCalculationStrategy(cs.MaxCount),
            StoreModels.DeviceTarget.Connectors.SizeCalculationStrategyStoreModel sc =>
                new Application.Domain.DeviceTarget.SizeCalculationStrategy(sc.MaxCount, sc.IoStrategy),
            _ => throw new InvalidOperationException(),
        };
    }

    /// <summary>
    /// Match runs the first function when a strategy is present and the second when it is absent.
    /// For example, a present CountCalculationStrategy with MaxCount 4 becomes a
    /// CountCalculationStrategyStoreModel with MaxCount 4, and an absent strategy becomes null,
    /// which is why the return type is nullable.
    /// </summary>
    private static StoreModels.DeviceTarget.Connectors.BaseCalculationStrategyStoreModel? To(
        FunctionalProgramming.Option<Application.Domain.DeviceTarget.BaseCalculationStrategy> calculationStrategy)
    {
        return calculationStrategy.Match(
            strategy => strategy switch
            {
                Application.Domain.DeviceTarget.CountCalculationStrategy cs => new StoreModels.DeviceTarget.Connectors
                    .CountCalculationStrategyStoreModel {MaxCount = cs.MaxCount},
                Application.Domain.DeviceTarget.SizeCalculationStrategy ss => new StoreModels.DeviceTarget.Connectors
                    .SizeCalculationStrategyStoreModel {MaxCount = ss.MaxCount, IoStrategy = ss.IoStrategy},
                _ => throw new InvalidOperationException(),
            },
            () => null);
    }
}
