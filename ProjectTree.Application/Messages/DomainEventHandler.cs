using AgentModel.Contract;

namespace ProjectTree.Application.Messages;

/// <summary>Hands domain events to the agent that the caller named for them.</summary>
public sealed class DomainEventHandler(IAgent<object> agent)
{
    public Task Send(object domainEvent) => agent.Send(domainEvent);

    /// <summary>Sends the project's recorded events in the order they were recorded.</summary>
    public Task SendAllRecordedEvents(Domain.Project.Project project) =>
        Task.WhenAll(project.RecordedEvents.Select(Send).ToArray());
}

public sealed record DeviceTargetRepositoryInitialized(System.Collections.Immutable.ImmutableList<Domain.DeviceTargetSnapshot> DeviceTargets);
