using FunctionalProgramming;
using ProjectTree.Application.Domain.DevicesTree.Custom;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Domain;

/// <summary>The open project: its id, its metadata, its device and the target root component ids.</summary>
public sealed record ProjectSnapshot(Guid UniqueId, MetaData MetaData, Option<DeviceComponentSnapshot> Device,
    FList<string> TargetRootComponentIds);
