using ProjectTree.Application.Domain.DeviceTarget;
using FunctionalProgramming;

namespace ProjectTree.Application.Domain;

/// <summary>The parts of a device target, as handed out of the repository.</summary>
public sealed record DeviceTargetSnapshot(Metadata Metadata, FList<Component> Components, string? FileName,
    FList<Group> Groups, FList<BaseVisualConnector> VisualConnectors, FList<Modification> Modifications,
    FileNamesForProjectWriting ProjectWritingFileNames, HotReloadFileName HotReloadFileName);
