using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project;

/// <summary>The open project, rebuilt from a snapshot; updates may replace its metadata and record events.</summary>
public sealed class Project(ProjectSnapshot snapshot)
{
    private readonly List<object> _recordedEvents = [];

    public Guid UniqueId => snapshot.UniqueId;

    public MetaData MetaData { get; set; } = snapshot.MetaData;

    public IReadOnlyList<object> RecordedEvents => _recordedEvents;

    public void RecordEvent(object domainEvent) => _recordedEvents.Add(domainEvent);

    public ProjectSnapshot CreateSnapshot() => snapshot with { MetaData = MetaData };

    /// <summary>The ids of the components in the project's device tree.</summary>
    public IEnumerable<Guid> GetAllComponentUniqueIdentificators() =>
        snapshot.Device.Match(device => device.GetUniqueIds(), () => []);
}

public sealed record MetaData(FileName FileName, FList<string> DeviceTargetUIds, FList<string> DeviceTargetVersions);

/// <summary>A component of the project's device tree, the domain side of a component snapshot.</summary>
public abstract class NewProjectComponent;

public static class ConnectionSettingsComponent
{
    public static Urn PluginUrn { get; } = new("urn:plugin:connection-settings");
}
