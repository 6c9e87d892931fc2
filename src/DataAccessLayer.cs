using AgentModel.Contract;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using TargetParser;

namespace ProjectTree.DAL;

/// <summary>
/// The start of the DAL: creates its four agents with what the caller hands in and joins the target
/// serializer to the device target repository.
/// </summary>
public sealed class DataAccessLayer
{
    public DataAccessLayer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, ITargetParser parser,
        ICorrelationIdRegistry correlationIdRegistry)
    {
        DeviceTargetRepository = new DeviceTargetRepository(errorHandler, logAgent);
        TargetSerializer = new TargetSerializer(errorHandler, DeviceTargetRepository, parser, logAgent);
        ProjectRepository = new ProjectRepository(errorHandler, correlationIdRegistry);
        ProjectSerializer = new ProjectSerializer(errorHandler, logAgent);
    }

    /// <summary>Takes <c>Messages.ProjectRepository</c> messages and answers its questions.</summary>
    public IRepositoryAgent<Project> ProjectRepository { get; }

    /// <summary>Takes <c>Messages.ProjectSerializer</c> messages.</summary>
    public IAgent<object> ProjectSerializer { get; }

    /// <summary>Takes <c>Messages.DeviceTargetRepository</c> messages and answers its questions.</summary>
    public IRepositoryAgent<DeviceTarget> DeviceTargetRepository { get; }

    /// <summary>Takes <c>Messages.Loading.DeserializeDeviceTargetsFromPath</c>.</summary>
    public IAgent<object> TargetSerializer { get; }
}
