using FunctionalProgramming;

namespace ProjectTree.Application.BoundaryObjects;

/// <summary>A component read back from a project file, with the components below it.</summary>
public sealed record DeserializedProjectComponentData(string? TargetComponentId, FList<string> FileNames,
    string? EditorPluginName, FList<DeserializedProjectComponentData> Children);

public enum PouType
{
    Program,
    Function,
    FunctionBlock
}

public sealed record DeserializedPouComponentData(DeserializedProjectComponentData Component, PouType Type);

/// <summary>A device read back from a project file.</summary>
public sealed record DeserializedDeviceData(DeserializedProjectComponentData DeviceComponent, string? TargetUniqueId,
    string? TargetVersion, string? ModificationName, FList<DeserializedProjectComponentData> CommunicationsComponents,
    DeserializedProjectComponentData? TaskManagerComponent, FList<DeserializedPouComponentData> Programs,
    DeserializedProjectComponentData ConnectionSettings);
