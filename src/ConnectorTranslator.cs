/*
 * Converts device-target connectors, visual connectors and capacity calculation strategies between
 * their stored shapes and domain objects. Each method switches on the runtime subtype and copies
 * fields across. Any subtype without an arm throws InvalidOperationException. The connector
 * conversions call the private strategy conversions for variable connectors. A strategy that is
 * optional in the domain becomes a nullable field in storage.
 */
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;
using ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

namespace ProjectTree.DAL
{
    internal static class ConnectorTranslator
    {
        #region Internal

        /// <summary>
        /// Builds the domain connector for a stored one. Fixed connectors carry only their id and
        /// default component. Variable connectors also carry a calculation strategy, which goes
        /// through the private From below.
        /// </summary>
        internal static BaseConnector From(BaseConnectorStoreModel storeModel) =>
            storeModel switch
            {
                FixConnectorStoreModel fixConnectorStoreModel => new FixConnector(
                    fixConnectorStoreModel.ConnectorId,
                    fixConnectorStoreModel.ConnectedByDefaultComponentId),

                VarConnectorStoreModel varConnectorStoreModel => new VarConnector(
                    varConnectorStoreModel.ConnectorId,
                    varConnectorStoreModel.ConnectedByDefaultComponentId,
                    varConnectorStoreModel.AllowEmpty,
                    varConnectorStoreModel.ConnectionsGroup,
                    From(varConnectorStoreModel.CalculationStrategy),
                    varConnectorStoreModel.DisplayName),

                SlotConnectorStoreModel slotConnectorStoreModel => new SlotConnector(
                    slotConnectorStoreModel.ConnectorId,
                    slotConnectorStoreModel.ConnectedByDefaultComponentId,
                    slotConnectorStoreModel.AllowEmpty,
                    slotConnectorStoreModel.ConnectionsGroup,
                    slotConnectorStoreModel.DisplayName),

                _ => throw new InvalidOperationException(),

            };

        /// <summary>
        /// Builds the stored form by copying ids, the emptiness flag, the connections group and the
        /// display name for each subtype that has them. For variable connectors it also stores the strategy.
        /// </summary>
        internal static BaseConnectorStoreModel To(BaseConnector connector) =>
            connector switch
            {
                FixConnector fixConnector => new FixConnectorStoreModel
                {
                    ConnectorId = fixConnector.ConnectorId,
                    ConnectedByDefaultComponentId = fixConnector.ConnectedByDefaultComponentId,
                },

                VarConnector varConnector => new VarConnectorStoreModel
                {
                    ConnectorId = varConnector.ConnectorId,
                    ConnectedByDefaultComponentId = varConnector.ConnectedByDefaultComponentId,
                    AllowEmpty = varConnector.AllowEmpty,
                    ConnectionsGroup = varConnector.ConnectionsGroup,
                    CalculationStrategy = To(varConnector.CalculationStrategy),
                    DisplayName = varConnector.DisplayName,
                },

                SlotConnector slotConnector => new SlotConnectorStoreModel
                {
                    ConnectorId = slotConnector.ConnectorId,
                    ConnectedByDefaultComponentId = slotConnector.ConnectedByDefaultComponentId,
                    AllowEmpty = slotConnector.AllowEmpty,
                    ConnectionsGroup = slotConnector.ConnectionsGroup,
                    DisplayName = slotConnector.DisplayName,
                },

                _ => throw new InvalidOperationException(),
            };

        /// <summary>
        /// Maps each stored visual connector subtype to its domain counterpart. The general group
        /// connector keeps its group id and its list of connector ids, while the other kinds wrap a
        /// single connector id.
        /// </summary>
        internal static BaseVisualConnector From(BaseVisualConnectorStoreModel storeModel) =>
            storeModel switch
            {
                VisualConnectorStoreModel visualConnectorStoreModel => new VisualConnector(
                    visualConnectorStoreModel.GroupUniqueId,
                    visualConnectorStoreModel.ConnectorIDs),

                PouVisualConnectorStoreModel pouStoreModel => new PouVisualConnector(
                    pouStoreModel.ConnectorId),

                TaskManagerVisualConnectorStoreModel taskStoreModel => new TaskManagerVisualConnector(
                    taskStoreModel.TaskConnectorId),

                DeviceVisualConnectorStoreModel deviceStoreModel => new DeviceVisualConnector(
                    deviceStoreModel.DeviceConnectorId),

                CommunicationVisualConnectorStoreModel communicationStoreModel => new CommunicationVisualConnector(
                    communicationStoreModel.ConnectorId),

                _ => throw new InvalidOperationException(),
            };

        /// <summary>
        /// Arms are tried top to bottom and the first type match wins. A subtype therefore has to
        /// come before any base type it derives from, which is why the POU arm precedes the general
        /// VisualConnector arm.
        /// </summary>
        internal static BaseVisualConnectorStoreModel To(BaseVisualConnector snapshot) =>
            snapshot switch
            {
                PouVisualConnector pouSnapshot => new PouVisualConnectorStoreModel
                {
                    ConnectorId = pouSnapshot.ConnectorId,
                },

                VisualConnector connectorSnapshot => new VisualConnectorStoreModel
                {
                    GroupUniqueId = connectorSnapshot.GroupUniqueId,
                    ConnectorIDs = connectorSnapshot.ConnectorIds,
                },

                TaskManagerVisualConnector taskSnapshot => new TaskManagerVisualConnectorStoreModel
                {
                    TaskConnectorId = taskSnapshot.TaskConnectorId,
                },

                DeviceVisualConnector deviceSnapshot => new DeviceVisualConnectorStoreModel
                {
                    DeviceConnectorId = deviceSnapshot.DeviceConnectorId,
                },

                CommunicationVisualConnector communicationSnapshot => new CommunicationVisualConnectorStoreModel
                {
                    ConnectorId = communicationSnapshot.ConnectorId,
                },

                _ => throw new InvalidOperationException(),
            };

        #endregion

        #region Private

        /// <summary>
        /// Count strategies keep only a maximum count, while size strategies add an IO strategy
        /// value alongside it. A connector stored without a strategy (null) gets none.
        /// </summary>
        private static BaseCalculationStrategy? From(BaseCalculationStrategyStoreModel? storeModel) =>
            storeModel switch
            {
                null => null,

                CountCalculationStrategyStoreModel countCalculationStrategyStoreModel => new CountCalculationStrategy(
                    countCalculationStrategyStoreModel.MaxCount),

                SizeCalculationStrategyStoreModel sizeCalculationStrategyStoreModel => new SizeCalculationStrategy(
                    sizeCalculationStrategyStoreModel.MaxCount,
                    sizeCalculationStrategyStoreModel.IoStrategy),

                _ => throw new InvalidOperationException(),
            };

        /// <summary>
        /// Match runs the first function when a strategy is present and the second when it is
        /// absent. So None is stored as null, and a present strategy of an unknown subtype throws.
        /// </summary>
        private static BaseCalculationStrategyStoreModel? To(FunctionalProgramming.Option<BaseCalculationStrategy> calculationStrategy) =>
            calculationStrategy.Match<BaseCalculationStrategyStoreModel?>(
                strategy => strategy switch
                {
                    CountCalculationStrategy countCalculationStrategy => new CountCalculationStrategyStoreModel
                    {
                        MaxCount = countCalculationStrategy.MaxCount,
                    },

                    SizeCalculationStrategy sizeCalculationStrategy => new SizeCalculationStrategyStoreModel
                    {
                        MaxCount = sizeCalculationStrategy.MaxCount,
                        IoStrategy = sizeCalculationStrategy.IoStrategy,
                    },

                    _ => throw new InvalidOperationException(),
                },
                () => null);

        #endregion
    }
}
