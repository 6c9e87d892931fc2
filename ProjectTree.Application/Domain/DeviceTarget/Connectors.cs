/*
 * Records for a device target's connectors: fixed, variable-count and slot connectors, the
 * optional limiting strategy on var connectors, and the visual connectors used for display. Each
 * family shares an abstract base, so one list can hold any mix of variants.
 */
using FunctionalProgramming;

namespace ProjectTree.Application.Domain.DeviceTarget;

public abstract record BaseConnector;

public sealed record FixConnector(string? ConnectorId, string? ConnectedByDefaultComponentId) : BaseConnector;

/// <summary>
/// CalculationStrategy is an Option, so a var connector may have no strategy at all.
/// </summary>
public sealed record VarConnector(string? ConnectorId, string? ConnectedByDefaultComponentId, bool AllowEmpty,
    string? ConnectionsGroup, Option<BaseCalculationStrategy> CalculationStrategy, string? DisplayName) : BaseConnector;

public sealed record SlotConnector(string? ConnectorId, string? ConnectedByDefaultComponentId, bool AllowEmpty,
    string? ConnectionsGroup, string? DisplayName) : BaseConnector;

public abstract record BaseCalculationStrategy;

public sealed record CountCalculationStrategy(int MaxCount) : BaseCalculationStrategy;

public sealed record SizeCalculationStrategy(int MaxCount, string? IoStrategy) : BaseCalculationStrategy;

public abstract record BaseVisualConnector;

/// <summary>
/// This visual connector ties one group id to several connector ids; each of the other visual
/// connectors names exactly one connector.
/// </summary>
public sealed record VisualConnector(string GroupUniqueId, IReadOnlyCollection<string> ConnectorIds) : BaseVisualConnector;

public sealed record PouVisualConnector(string ConnectorId) : BaseVisualConnector;

public sealed record TaskManagerVisualConnector(string TaskConnectorId) : BaseVisualConnector;

public sealed record DeviceVisualConnector(string DeviceConnectorId) : BaseVisualConnector;

public sealed record CommunicationVisualConnector(string ConnectorId) : BaseVisualConnector;
