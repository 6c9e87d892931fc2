/*
 * Message records grouped by the agent that takes them: the project serializer, the device target
 * repository and target loading. The file also holds the registry interface for component ids.
 */
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages.ProjectSerializer
{
    /// <summary>
    /// OnSerialized is optional and defaults to null.
    /// </summary>
    public sealed record Serialize(ProjectSnapshot Project, Func<Task>? OnSerialized = null);

    /// <summary>
    /// DeserializeResult carries a Header of the same type, by which a result can be paired with
    /// the request it answers.
    /// </summary>
    public sealed record Deserialize(string FileName, IAgent<DeserializeResult> Sender, Guid Header);

    /// <summary>
    /// One entry in Devices is kept for each device read from the file.
    /// </summary>
    public sealed record DeserializeResult(Guid Header, Guid ProjectUniqueId, string FileName, FList<DeserializedDeviceData> Devices);
}

namespace ProjectTree.Application.Messages.DeviceTargetRepository
{
    /// <summary>
    /// Device targets are keyed by their target unique id string.
    /// </summary>
    public sealed record LoadDeviceTargetByUniqueId(string UniqueId);

    /// <summary>
    /// A component is looked up by its id within one target, so both ids are needed.
    /// </summary>
    public sealed record LoadComponentById(string TargetUniqueId, string ComponentId);

    public sealed record CreateTarget(Domain.DeviceTarget.DeviceTarget Aggregate);
}

namespace ProjectTree.Application.Messages.Loading
{
    public sealed record DeserializeDeviceTargetsFromPath(IEnumerable<string> DeviceTargetPaths, DomainEventHandler Handler);
}

namespace ProjectTree.Application.ApplicationLayer
{
    /// <summary>Keeps the ids of the open project's components; the program that hosts the DAL hands it in.</summary>
    public interface ICorrelationIdRegistry
    {
        void Reinitialize(IEnumerable<Guid> ids);
    }
}
