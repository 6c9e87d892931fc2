/*
 * Immutable records that describe the project's device tree. Each component carries its id, an
 * optional target component id and its files. Components that have ports expose what those ports
 * connect as their children, and GetUniqueIds uses the children to walk the whole tree. A port may
 * be a var port holding a list, a slot port holding at most one component, or null when it has not
 * been made; each kind is flattened to a plain sequence of connected components.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using UniformResourceName;

namespace ProjectTree.Application.Domain;

/// <summary>The plugin that holds or edits a component, and the name it shows.</summary>
public sealed record ComponentContent(Urn PluginUrn, string DisplayName);

/// <summary>The files of a component.</summary>
public sealed record ComponentFileNames(FList<FileName> Names)
{
    /// <summary>
    /// Each name is made absolute against the current directory and then made relative to path. For
    /// example, path "/p" and the name "/p/Programs/Main.st" give "Programs/Main.st", while the
    /// name "/q/a.st" gives "../q/a.st".
    /// </summary>
    public FList<string> GetRelativeFileNames(string path) =>
        Names.Select(name => Path.GetRelativePath(path, Path.GetFullPath(name.Value)));
}

/// <summary>A component of the project's device tree.</summary>
public abstract record NewProjectComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames)
{
    /// <summary>
    /// The default is empty, so a leaf component adds only its own id. GetUniqueIds yields in
    /// pre-order: a parent's id comes first, then each child's subtree in the order the children
    /// are listed.
    /// </summary>
    protected virtual IEnumerable<NewProjectComponentSnapshot> Children => [];

    /// <summary>The ids of this component and of every component below it.</summary>
    public IEnumerable<Guid> GetUniqueIds() => Children.SelectMany(child => child.GetUniqueIds()).Prepend(UniqueId);
}

/// <summary>
/// The common base of the port kinds, so the owning component can read what is connected without
/// knowing which kind of port it has.
/// </summary>
public abstract record PortSnapshot
{
    /// <summary>
    /// The components attached to this port, in order; the sequence is empty when nothing is
    /// attached.
    /// </summary>
    public abstract IEnumerable<NewProjectComponentSnapshot> Connected { get; }
}

/// <summary>
/// A port holding any number of connected components; an empty list is allowed.
/// </summary>
public sealed record VarPortSnapshot<TComponent, TSnapshot>(FList<TSnapshot> ConnectedComponents) : PortSnapshot
    where TSnapshot : NewProjectComponentSnapshot
{
    /// <summary>
    /// The list is returned as it is, so the children keep the order of ConnectedComponents.
    /// </summary>
    public override IEnumerable<NewProjectComponentSnapshot> Connected => ConnectedComponents;
}

/// <summary>
/// A port holding at most one component; null means the slot is empty.
/// </summary>
public sealed record SlotPortSnapshot<TComponent, TSnapshot>(TSnapshot? ConnectedComponent) : PortSnapshot
    where TSnapshot : NewProjectComponentSnapshot
{
    /// <summary>
    /// An empty slot yields no element rather than a null entry, so tree walks never meet a null
    /// child.
    /// </summary>
    public override IEnumerable<NewProjectComponentSnapshot> Connected => ConnectedComponent is null ? [] : [ConnectedComponent];
}

/// <summary>A port of a component; a port not made yet is null.</summary>
public sealed record ProjectComponentPortSnapshot(PortSnapshot? Port)
{
    /// <summary>
    /// A port that has not been made yet (null) also yields an empty sequence, so the owner simply
    /// has no children instead of failing.
    /// </summary>
    public IEnumerable<NewProjectComponentSnapshot> Connected => Port?.Connected ?? [];
}

/// <summary>
/// Its children are whatever its port connects.
/// </summary>
public sealed record CommunicationsComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ProjectComponentPortSnapshot Port) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames)
{
    /// <summary>
    /// This override, and the matching ones below, are what let GetUniqueIds reach components hung
    /// under a port.
    /// </summary>
    protected override IEnumerable<NewProjectComponentSnapshot> Children => Port.Connected;
}

public sealed record ModbusSlaveComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent EditorInfo, ProjectComponentPortSnapshot Port) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames)
{
    protected override IEnumerable<NewProjectComponentSnapshot> Children => Port.Connected;
}

public sealed record ModbusMasterComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content, ProjectComponentPortSnapshot Port) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames)
{
    protected override IEnumerable<NewProjectComponentSnapshot> Children => Port.Connected;
}

/// <summary>
/// A leaf: it has no port, so it keeps the empty Children and adds only its own id. The same holds
/// for the interface, task, program, function and function block records below.
/// </summary>
public sealed record ModbusSlaveDeviceComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);

public sealed record TcpServerInterfaceSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent EditorInfo) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);

public sealed record UartInterfaceSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent EditorInfo) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);

/// <summary>
/// The task manager hangs its tasks off TaskPort.
/// </summary>
public sealed record TaskManagerComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content, ProjectComponentPortSnapshot TaskPort) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames)
{
    protected override IEnumerable<NewProjectComponentSnapshot> Children => TaskPort.Connected;
}

public sealed record TaskComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);

/// <summary>
/// The POU component connects programs, functions and function blocks through PouPort.
/// </summary>
public sealed record PouComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ProjectComponentPortSnapshot PouPort) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames)
{
    protected override IEnumerable<NewProjectComponentSnapshot> Children => PouPort.Connected;
}

public sealed record ProgramComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent EditorInfo) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);

public sealed record FunctionComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);

public sealed record FunctionBlockComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);

/// <summary>The device's connection settings, edited by the <see cref="ConnectionSettingsComponent"/> plugin.</summary>
public sealed record ConnectionSettingsComponentSnapshot(Guid UniqueId, string? TargetComponentId, ComponentFileNames FileNames,
    ComponentContent Content) : NewProjectComponentSnapshot(UniqueId, TargetComponentId, FileNames);
