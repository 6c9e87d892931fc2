using System.Collections.Immutable;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.DeviceTarget;

/// <summary>
/// A device target as loaded from its archive: its components, their groups, the visual
/// connectors, the modifications and the files written to the device.
/// </summary>
public sealed record DeviceTarget(Metadata Metadata, FList<Component> Components, string? FileName, FList<Group> Groups,
    FList<BaseVisualConnector> VisualConnectors, FList<Modification> Modifications,
    FileNamesForProjectWriting ProjectWritingFileNames, HotReloadFileName HotReloadFileName)
{
    public string UniqueId => Metadata.TargetUniqueId;

    public DeviceTargetSnapshot CreateSnapshot() => new(Metadata, Components, FileName, Groups, VisualConnectors,
        Modifications, ProjectWritingFileNames, HotReloadFileName);
}

public sealed record Metadata(string TargetUniqueId, string DisplayName, string Producer, string Version);

/// <summary>A component of a device target, with the JSON text it was read from.</summary>
public sealed record Component(string? Id, string? Name, IImmutableList<string>? Groups, string? DisplayName,
    string? Description, IImmutableList<BaseConnector> Connectors, string? EditorPluginName, string ContentSource);

public sealed record Group(string Name, IReadOnlySet<string> ComponentIds, IReadOnlySet<string> GroupNames);

/// <summary>A hardware variant: the component connected to each connector, and those that may be.</summary>
public sealed record Modification(string Name, string Description, ImmutableDictionary<string, string> ConnectedComponents,
    ImmutableDictionary<string, ImmutableArray<Component>> ConnectableComponents);

/// <summary>The files written to the device on a full load.</summary>
public sealed class FileNamesForProjectWriting(ImmutableArray<string> fileNames)
{
    public ImmutableArray<string> GetFileNames() => fileNames;
}

/// <summary>The one file written to the device on a hot reload.</summary>
public sealed class HotReloadFileName(string fileName)
{
    public FileName FileName { get; } = new(fileName);
}
