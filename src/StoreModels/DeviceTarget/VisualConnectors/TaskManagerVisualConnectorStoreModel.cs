/*
 * Task manager visual connector holding one required task connector id; Type is "TaskManager".
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

public sealed class TaskManagerVisualConnectorStoreModel : BaseVisualConnectorStoreModel
{
    public required string TaskConnectorId { get; init; }

    public override string Type => VisualConnectorDiscriminator.TaskManager.ToString();
}
