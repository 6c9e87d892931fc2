/*
 * The device is the root of the project's device tree. Its optional communications, task manager
 * and POU components, together with its required connection settings, form its children, so the
 * ids of every component below them are included when the project collects its component ids.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.DevicesTree.Custom;

/// <summary>The project's device, at the root of its device tree.</summary>
public sealed record DeviceComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content, Option<CommunicationsComponentSnapshot> CommunicationComponent,
    Option<TaskManagerComponentSnapshot> TaskManagerComponent, Option<PouComponentSnapshot> PouComponent,
    ConnectionSettingsComponentSnapshot ConnectionSettings) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames)
{
    /// <summary>
    /// Unwrap turns a missing option into null, and OfType drops the nulls. The children therefore
    /// come in the order communications, task manager, POU, connection settings, with absent ones
    /// skipped.
    /// </summary>
    protected override IEnumerable<NewProjectComponentSnapshot> Children =>
        new NewProjectComponentSnapshot?[]
        {
            CommunicationComponent.Unwrap(), TaskManagerComponent.Unwrap(), PouComponent.Unwrap(), ConnectionSettings
        }.OfType<NewProjectComponentSnapshot>();
}
